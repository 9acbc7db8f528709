/*
 * Creates a desktop .lnk shortcut, only when one of that name is not already there, by running a
 * hidden PowerShell script that uses the WScript.Shell COM object. The call waits for PowerShell
 * to finish, and exceptions are logged rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using PDV_Launcher.Service.Shared;

namespace PDV_Launcher.Service
{
    public static class ShortcutService
    {
        public static void CreateShortcutIfNeeded(string shortcutName, string targetPath, string workingDirectory)
        {
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string shortcutPath = Path.Combine(desktopPath, shortcutName + ".lnk");

            // An existing shortcut of that name is left untouched, even if its target or working
            // folder differ from the values passed in.
            if (!File.Exists(shortcutPath))
            {
                // Each value sits inside a single-quoted PowerShell literal, where a quote has to
                // be written twice; Escape turns C:\A'B into C:\A''B and turns null into an empty
                // string.
                try
                {
                    // Escapa aspas simples para strings literais do PowerShell
                    static string Escape(string value) => (value ?? string.Empty).Replace("'", "''");

                    // Comando PowerShell para criar o atalho
                    string script = $@"
                        $ws = New-Object -ComObject WScript.Shell;
                        $s = $ws.CreateShortcut('{Escape(shortcutPath)}');
                        $s.TargetPath = '{Escape(targetPath)}';
                        $s.WorkingDirectory = '{Escape(workingDirectory)}';
                        $s.IconLocation = '{Escape(targetPath)},0';
                        $s.Description = 'Inicia o PDV GaldeLia';
                        $s.Save();
                    ";

                    var psi = new ProcessStartInfo
                    {
                        FileName = "powershell.exe",
                        Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"{script}\"",
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };

                    // WaitForExit blocks the caller until PowerShell ends, and the null check
                    // covers Process.Start returning no process.
                    using var process = Process.Start(psi);
                    process?.WaitForExit();
                }
                catch (Exception ex)
                {
                    LauncherLogger.Log($"AVISO: Falha ao criar atalho na área de trabalho: {ex.Message}");
                }
            }
        }
    }
}
