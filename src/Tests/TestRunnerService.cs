using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PDV_Launcher.Service;
using PDV_Launcher.Service.Shared;

namespace PDV_Launcher.Tests
{
    /// <summary>
    /// Self-check run by --test-mode: headless, without administrator rights and beside a running
    /// launcher, so it works only in a temporary folder of its own and never in the PDV folder.
    /// </summary>
    public static class TestRunnerService
    {
        public static async Task<bool> ExecutarBateriaDeTestes()
        {
            // Runs on the thread pool so the file work stays off the UI thread that called it.
            return await Task.Run(() =>
            {
                string pastaTemporaria = Path.Combine(Path.GetTempPath(), $"PDV_Launcher_Testes_{Guid.NewGuid():N}");
                Directory.CreateDirectory(pastaTemporaria);
                try
                {
                    // & (not &&) so every check runs and prints its line even after a failure.
                    return Verificar("Backup", () => TestarBackup(pastaTemporaria))
                         & Verificar("Versões", TestarVersoes)
                         & Verificar("Log", TestarLog);
                }
                finally
                {
                    try { Directory.Delete(pastaTemporaria, true); } catch { }
                }
            });
        }

        // Cada verificação devolve null quando passa, ou o motivo da falha.
        private static bool Verificar(string nome, Func<string?> verificacao)
        {
            string? motivo;
            try { motivo = verificacao(); }
            catch (Exception ex) { motivo = ex.Message; }

            Console.WriteLine(motivo == null ? $"✅ {nome}" : $"❌ {nome}: {motivo}");
            return motivo == null;
        }

        private static string? TestarBackup(string pastaPdv)
        {
            File.WriteAllText(Path.Combine(pastaPdv, "pdv_database.db"), "banco de teste");
            File.WriteAllText(Path.Combine(pastaPdv, "config.ini"), "[PDV]");
            string pastaBackups = Path.Combine(pastaPdv, "Backups");
            Directory.CreateDirectory(pastaBackups);

            // Cópias antigas além da retenção, cada uma um dia mais velha que a anterior.
            var copiasAntigas = new HashSet<string>();
            for (int dias = 1; dias <= 10; dias++)
            {
                DateTime data = DateTime.Now.AddDays(-dias);
                foreach (string nome in new[] { $"pdv_database_backup_{data:yyyy-MM-dd_HH-mm-ss}.db", $"config_backup_{data:yyyy-MM-dd_HH-mm-ss}.ini" })
                {
                    string caminho = Path.Combine(pastaBackups, nome);
                    File.WriteAllText(caminho, "cópia antiga");
                    File.SetLastWriteTime(caminho, data);
                    copiasAntigas.Add(nome);
                }
            }

            BackupService.ExecuteBackup(pastaPdv);

            var pasta = new DirectoryInfo(pastaBackups);
            string[] copiasBanco = pasta.GetFiles("pdv_database_backup_*.db").Select(f => f.Name).ToArray();
            string[] copiasConfig = pasta.GetFiles("config_backup_*.ini").Select(f => f.Name).ToArray();

            if (!copiasBanco.Any(c => !copiasAntigas.Contains(c))) return "a nova cópia do banco não foi criada";
            if (!copiasConfig.Any(c => !copiasAntigas.Contains(c))) return "a nova cópia do config.ini não foi criada";
            if (copiasBanco.Length != 7) return $"esperadas 7 cópias do banco, encontradas {copiasBanco.Length}";
            if (copiasConfig.Length != 2) return $"esperadas 2 cópias do config.ini, encontradas {copiasConfig.Length}";
            return null;
        }

        private static string? TestarVersoes()
        {
            if (VersionUtils.AreVersionsDifferent("1.2.3", " 1.2.3 ")) return "\"1.2.3\" e \" 1.2.3 \" foram consideradas diferentes";
            if (!VersionUtils.AreVersionsDifferent("1.2.3", "1.2.4")) return "\"1.2.3\" e \"1.2.4\" foram consideradas iguais";
            return null;
        }

        private static string? TestarLog()
        {
            string linha = $"[Testes] Verificação do log {Guid.NewGuid()}";
            LauncherLogger.Log(linha);
            return LauncherLogger.ReadLogContent().Contains(linha) ? null : "a linha registrada não foi encontrada no log";
        }
    }
}
