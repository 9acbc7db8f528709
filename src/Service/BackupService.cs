/*
 * Copies the PDV database and config.ini from the given folder into its Backups subfolder under
 * one shared timestamp, then prunes that subfolder so only the newest copies of each kind remain.
 * ExecuteBackup makes the copies and then calls CleanupOldBackups, which lists each kind by its
 * file-name pattern, sorts it newest first and deletes the rest. Neither method throws: failures
 * are written to the launcher log and the caller carries on.
 */
using System;
using System.IO;
using System.Linq;
using PDV_Launcher.Service.Shared;

namespace PDV_Launcher.Service
{
    public static class BackupService
    {
        //============================================================
        // CONFIGURAÇÃO DE RETENÇÃO DE BACKUPS
        //============================================================
        // Quantidade de backups do banco de dados para manter na pasta.
        private const int MaxDbBackupsToKeep = 7;
        // Quantidade de backups do config.ini.
        private const int MaxConfigBackupsToKeep = 2;

        //============================================================
        // EXECUTA BACKUP DE SEGURANÇA + ROTAÇÃO AUTOMÁTICA
        //============================================================
        public static void ExecuteBackup(string pdvDirectory)
        {
            // All three paths are relative to pdvDirectory, and a missing source file is simply
            // skipped, so a folder holding neither file still gets an empty Backups folder and a
            // cleanup pass.
            string dbFilePath = Path.Combine(pdvDirectory, "pdv_database.db");
            string configFilePath = Path.Combine(pdvDirectory, "config.ini");
            string backupFolderPath = Path.Combine(pdvDirectory, "Backups");

            // A single catch covers every step, so if the database copy fails, the config copy and
            // the cleanup are skipped as well.
            try
            {
                // Cria a pasta de Backups caso não exista
                Directory.CreateDirectory(backupFolderPath);

                // Timestamp padronizado
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");

                // Backup do banco de dados
                if (File.Exists(dbFilePath))
                {
                    // The timestamp only goes down to the second, so two runs in the same second
                    // produce the same name, and the overwrite flag lets the second copy replace
                    // the first.
                    string backupDbFileName = $"pdv_database_backup_{timestamp}.db";
                    File.Copy(dbFilePath, Path.Combine(backupFolderPath, backupDbFileName), true);
                }

                // Backup do config.ini
                if (File.Exists(configFilePath))
                {
                    string backupConfigFileName = $"config_backup_{timestamp}.ini";
                    File.Copy(configFilePath, Path.Combine(backupFolderPath, backupConfigFileName), true);
                }

                // Após criar os novos backups, limpamos os antigos
                CleanupOldBackups(backupFolderPath);
            }
            catch (Exception ex)
            {
                LauncherLogger.Log($"AVISO: Falha ao criar backup: {ex.Message}");
            }
        }

        //============================================================
        // ROTAÇÃO DE BACKUPS (APAGA OS MAIS ANTIGOS)
        //============================================================
        private static void CleanupOldBackups(string backupFolderPath)
        {
            // Cleanup has its own try, so a pruning error is logged under its own message and does
            // not reach the catch in ExecuteBackup.
            try
            {
                //------------------------------------------------------------
                // BANCO DE DADOS
                //------------------------------------------------------------
                var dbBackups = new DirectoryInfo(backupFolderPath)
                    .GetFiles("pdv_database_backup_*.db")
                    .OrderByDescending(f => f.LastWriteTime)
                    .ToList();

                // Files are ranked by LastWriteTime, newest first, and Skip keeps the first seven;
                // with nine backups on disk, Skip(7) yields the two oldest and both are deleted,
                // while seven or fewer leave everything in place.
                if (dbBackups.Count > MaxDbBackupsToKeep)
                {
                    // Remove o excesso (os mais antigos)
                    foreach (var oldFile in dbBackups.Skip(MaxDbBackupsToKeep))
                        oldFile.Delete();
                }

                //------------------------------------------------------------
                // CONFIG.INI
                //------------------------------------------------------------
                var configBackups = new DirectoryInfo(backupFolderPath)
                    .GetFiles("config_backup_*.ini")
                    .OrderByDescending(f => f.LastWriteTime)
                    .ToList();

                // The same rule applies with a limit of two, so with three config backups only the
                // oldest is deleted.
                if (configBackups.Count > MaxConfigBackupsToKeep)
                {
                    foreach (var oldFile in configBackups.Skip(MaxConfigBackupsToKeep))
                        oldFile.Delete();
                }
            }
            catch (Exception ex)
            {
                LauncherLogger.Log($"AVISO: Falha ao limpar backups antigos: {ex.Message}");
            }
        }
    }
}
