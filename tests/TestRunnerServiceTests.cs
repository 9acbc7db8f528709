/*
 * Runs the self-check battery with Console.Out captured, then expects success and a passing line
 * for each check.
 */
using Xunit;

namespace PDV_Launcher.Tests;

public class TestRunnerServiceTests
{
    [Fact]
    public async Task ExecutarBateriaDeTestes_PassaEImprimeUmaLinhaPorVerificacao()
    {
        var saida = new StringWriter();
        TextWriter saidaOriginal = Console.Out;
        Console.SetOut(saida);
        bool sucesso;
        try
        {
            sucesso = await TestRunnerService.ExecutarBateriaDeTestes();
        }
        finally
        {
            // Restored in finally so that later tests write to the real console.
            Console.SetOut(saidaOriginal);
        }

        // The captured output is the failure message, which shows which check failed and why.
        Assert.True(sucesso, saida.ToString());
        Assert.Contains("✅ Backup", saida.ToString());
        Assert.Contains("✅ Versões", saida.ToString());
        Assert.Contains("✅ Log", saida.ToString());
    }
}
