/*
 * Checks ExecuteBackup against a temporary PDV folder that holds a database, a config.ini and
 * eight aged copies of each in Backups. The test expects one new copy with a date-and-time name
 * and the oldest copies pruned.
 */
using PDV_Launcher.Service;
using Xunit;

// The tests share the launcher's log file, HOME and the console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDV_Launcher.Tests;

public class BackupServiceTests
{
    [Fact]
    public void ExecuteBackup_CopiaComDataEHoraEApagaAsCopiasMaisAntigasAlemDaRetencao()
    {
        string pastaPdv = Directory.CreateTempSubdirectory("pdv_backup_").FullName;
        File.WriteAllText(Path.Combine(pastaPdv, "pdv_database.db"), "vendas");
        File.WriteAllText(Path.Combine(pastaPdv, "config.ini"), "[PDV]");
        string pastaBackups = Directory.CreateDirectory(Path.Combine(pastaPdv, "Backups")).FullName;
        // Copy N is given a last-write time N days ago, so antigo1 is the newest. Every old name
        // contains "antigo", which is what sets the new copy apart.
        for (int dias = 1; dias <= 8; dias++)
        {
            foreach (string nome in new[] { $"pdv_database_backup_antigo{dias}.db", $"config_backup_antigo{dias}.ini" })
            {
                string caminho = Path.Combine(pastaBackups, nome);
                File.WriteAllText(caminho, "");
                File.SetLastWriteTime(caminho, DateTime.Now.AddDays(-dias));
            }
        }

        BackupService.ExecuteBackup(pastaPdv);

        var backups = new DirectoryInfo(pastaBackups);
        var copiasBanco = backups.GetFiles("pdv_database_backup_*.db").Select(f => f.Name).ToList();
        var copiasConfig = backups.GetFiles("config_backup_*.ini").Select(f => f.Name).ToList();

        // Assert.Single fails on zero or on several new copies, and otherwise returns the one
        // name.
        string novoBanco = Assert.Single(copiasBanco, n => !n.Contains("antigo"));
        Assert.Matches(@"^pdv_database_backup_\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}\.db$", novoBanco);
        // Comparing the content shows the new file is a real copy of the database.
        Assert.Equal("vendas", File.ReadAllText(Path.Combine(pastaBackups, novoBanco)));
        string novoConfig = Assert.Single(copiasConfig, n => !n.Contains("antigo"));
        Assert.Matches(@"^config_backup_\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}\.ini$", novoConfig);

        // The new copy and the six newest old ones stay; for config.ini, the new one and one old.
        Assert.Equal(Enumerable.Range(1, 6).Select(d => $"pdv_database_backup_antigo{d}.db").Append(novoBanco).Order(),
            copiasBanco.Order());
        // Of eight old config copies only antigo1, the most recent by last-write time, remains.
        // Both lists are sorted because GetFiles gives no guaranteed order.
        Assert.Equal(new[] { "config_backup_antigo1.ini", novoConfig }.Order(), copiasConfig.Order());
    }
}
