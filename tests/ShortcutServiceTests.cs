/*
 * Points HOME at a temporary folder holding a Desktop shortcut, then expects RemoverAtalhos to
 * delete it and to succeed again when nothing is left.
 */
using PDV_Launcher.Service.PDV;
using Xunit;

namespace PDV_Launcher.Tests;

public class ShortcutServiceTests
{
    [Fact]
    public void RemoverAtalhos_ApagaOAtalhoDaAreaDeTrabalhoESemAtalhoNaoFalha()
    {
        string? homeOriginal = Environment.GetEnvironmentVariable("HOME");
        string home = Directory.CreateTempSubdirectory("pdv_home_").FullName;
        string atalho = Path.Combine(Directory.CreateDirectory(Path.Combine(home, "Desktop")).FullName, App.NomeApp + ".lnk");
        File.WriteAllText(atalho, "");
        try
        {
            // The test expects the desktop to be resolved under HOME, which is why the shortcut
            // sits in home/Desktop.
            Environment.SetEnvironmentVariable("HOME", home);

            ShortcutService.RemoverAtalhos(App.NomeApp);
            Assert.False(File.Exists(atalho));

            // Nothing is left to delete, so this call passes only if it does not throw.
            ShortcutService.RemoverAtalhos(App.NomeApp);
        }
        finally
        {
            // HOME is shared by the whole test process, so it is restored even when an assertion
            // fails.
            Environment.SetEnvironmentVariable("HOME", homeOriginal);
        }
    }
}
