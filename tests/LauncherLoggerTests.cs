/*
 * Checks that ReadLogContent warns when no log file exists, and that a line passed to Log then
 * appears after the "] - " separator.
 */
using PDV_Launcher.Service.Shared;
using Xunit;

namespace PDV_Launcher.Tests;

public class LauncherLoggerTests
{
    [Fact]
    public void ReadLogContent_AvisaSemArquivoEDepoisDeLogContemALinha()
    {
        // File.Delete does not throw when the file is absent, so the test runs from any state.
        File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "laucher_log.txt"));
        Assert.Contains("ARQUIVO DE LOG NÃO ENCONTRADO", LauncherLogger.ReadLogContent());

        LauncherLogger.Log("[Teste] linha registrada");

        Assert.Contains("] - [Teste] linha registrada", LauncherLogger.ReadLogContent());
    }
}
