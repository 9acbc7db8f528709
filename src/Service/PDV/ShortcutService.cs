/*
 * Manages the launcher's presence in Windows for the current user: .lnk shortcuts on the desktop
 * and in the Start menu Programs folder, an entry under the per-user Uninstall registry key, and a
 * value under the per-user Run key. Shortcuts are written by a hidden powershell.exe that drives
 * the WScript.Shell COM object, with each interpolated value first escaped for single quotes.
 * Every public method catches and logs its own exceptions, so callers never see a failure.
 * Creation and removal share path rules: shortcut files are the name plus ".lnk" in the same two
 * folders, and one helper builds the registry key path.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32; // Necessário para Registry
using PDV_Launcher.Service.Shared;

namespace PDV_Launcher.Service.PDV
{
    public static class ShortcutService
    {
        /// <summary>
        /// Each shortcut is created only when its .lnk file is missing, so an existing shortcut
        /// with an older target is left unchanged. Both folders share one try block, so an
        /// exception in the desktop step skips the Start menu step.
        /// </summary>
        public static void CreateShortcutIfNeeded(string shortcutName, string targetPath, string workingDirectory)
        {
            try
            {
                // Caminho da Área de Trabalho
                string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string fullDesktopPath = Path.Combine(desktopPath, shortcutName + ".lnk");

                if (!File.Exists(fullDesktopPath))
                {
                    // This call blocks until the PowerShell process exits, so the log line follows
                    // a finished attempt, not a confirmed success.
                    CriarAtalhoViaPowershell(fullDesktopPath, targetPath, workingDirectory, "Inicia o PDV GaldeLia");
                    LauncherLogger.Log("[Shortcut] Atalho criado na Área de Trabalho.");
                }

                // Caminho do Menu Iniciar
                string startMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                string fullStartMenuPath = Path.Combine(startMenuPath, shortcutName + ".lnk");

                // Unlike the desktop branch, creating the Start menu shortcut writes no log line.
                if (!File.Exists(fullStartMenuPath))
                {
                    CriarAtalhoViaPowershell(fullStartMenuPath, targetPath, workingDirectory, "Inicia o PDV GaldeLia");
                }
            }
            catch (Exception ex)
            {
                LauncherLogger.Log($"AVISO: Falha ao criar atalhos: {ex.Message}");
            }
        }

        // Apaga os atalhos da Área de Trabalho e do Menu Iniciar criados por CreateShortcutIfNeeded
        public static void RemoverAtalhos(string shortcutName)
        {
            try
            {
                // Both folders share one try block, so an exception while deleting the desktop
                // shortcut leaves the Start menu shortcut in place.
                foreach (var pasta in new[] { Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.Programs })
                {
                    string caminhoAtalho = Path.Combine(Environment.GetFolderPath(pasta), shortcutName + ".lnk");
                    if (File.Exists(caminhoAtalho))
                    {
                        File.Delete(caminhoAtalho);
                        LauncherLogger.Log($"[Shortcut] Atalho removido: {caminhoAtalho}");
                    }
                }
            }
            catch (Exception ex)
            {
                LauncherLogger.Log($"AVISO: Falha ao remover atalhos: {ex.Message}");
            }
        }

        // === REGISTRO: PAINEL DE CONTROLE (PARA APARECER NO "INSTALAR/DESINSTALAR PROGRAMA") ===
        public static void RegistrarDesinstaladorNoWindows(string nomeApp, string caminhoRaizApp, string caminhoExeLauncher, string versao)
        {
            try
            {
                // The same helper is used by the removal method, so registration and removal
                // always address the same key.
                string registroPath = CaminhoChaveDesinstalador(nomeApp);

                // Usa CurrentUser para não exigir admin e garantir que apareça na lista do usuário
                using (RegistryKey? key = Registry.CurrentUser.CreateSubKey(registroPath))
                {
                    // CreateSubKey also opens an existing key, so running this again overwrites
                    // the values, for example replacing DisplayVersion after an update.
                    if (key != null)
                    {
                        key.SetValue("DisplayName", nomeApp);
                        key.SetValue("DisplayVersion", versao);
                        key.SetValue("Publisher", "Galdelia Soluções em Sistemas");
                        key.SetValue("DisplayIcon", caminhoExeLauncher);

                        // Comando que o Windows vai rodar quando clicar em "Desinstalar"
                        // Colocamos entre aspas para funcionar com espaços no caminho
                        string comando = $"\"{caminhoExeLauncher}\" --desinstalar";
                        // For a launcher at C:\Apps\Launcher.exe the stored command is
                        // "C:\Apps\Launcher.exe" --desinstalar.
                        key.SetValue("UninstallString", comando);

                        // Evita que o Windows tente "Modificar" ou "Reparar"
                        key.SetValue("NoModify", 1);
                        key.SetValue("NoRepair", 1);

                        LauncherLogger.Log($"[Registry] Desinstalador registrado (v{versao}) pela Galdelia Soluções em Sistemas.");
                    }
                }
            }
            catch (Exception ex)
            {
                LauncherLogger.Log($"[Registry] Erro ao registrar desinstalador: {ex.Message}");
            }
        }

        // Apaga a chave que RegistrarDesinstaladorNoWindows cria no "Instalar/Desinstalar Programa"
        public static void RemoverDesinstaladorDoWindows(string nomeApp)
        {
            try
            {
                // false: uma chave ausente não é erro, então remover duas vezes é silencioso.
                Registry.CurrentUser.DeleteSubKeyTree(CaminhoChaveDesinstalador(nomeApp), false);
                // This message is also logged when the key did not exist, because the delete call
                // ignores a missing key.
                LauncherLogger.Log("[Registry] Desinstalador removido do Windows.");
            }
            catch (Exception ex)
            {
                LauncherLogger.Log($"[Registry] Erro ao remover desinstalador: {ex.Message}");
            }
        }

        private static string CaminhoChaveDesinstalador(string nomeApp)
        {
            // Only spaces are removed; other characters pass through unchanged, so "Launcher PDV"
            // becomes the key name "LauncherPDV".
            string chaveApp = nomeApp.Replace(" ", ""); // Ex: PDVGaldeLia
            return $@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{chaveApp}";
        }

        // === REGISTRO: INICIAR COM O WINDOWS ===
        public static void ConfigurarInicializacaoAutomatica(string nomeApp, string caminhoExecutavel, bool ativar)
        {
            try
            {
                string keyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
                // Opened writable; if the Run key does not exist, OpenSubKey returns null and the
                // method does nothing and logs nothing.
                using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(keyPath, true))
                {
                    if (key != null)
                    {
                        if (ativar)
                        {
                            // Only the quoted path is stored, with no arguments, so a path
                            // containing spaces still resolves as one executable.
                            string valor = $"\"{caminhoExecutavel}\"";
                            key.SetValue(nomeApp, valor);
                            LauncherLogger.Log("[Startup] Inicialização automática ATIVADA.");
                        }
                        else
                        {
                            // DeleteValue throws when the value is absent, so checking first makes
                            // disabling an already disabled startup a silent no-op.
                            if (key.GetValue(nomeApp) != null)
                            {
                                key.DeleteValue(nomeApp);
                                LauncherLogger.Log("[Startup] Inicialização automática REMOVIDA.");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LauncherLogger.Log($"[Startup] Erro ao configurar registro: {ex.Message}");
            }
        }

        // Cria o atalho em background (sem travar o Launcher) e garante na inicialização
        public static void GarantirAtalhoEmBackground(string nomeApp)
        {
            // Fire-and-forget: the task is not returned, so callers cannot await it or observe its
            // outcome.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // The running executable's own path becomes the shortcut target, and its
                    // folder becomes the working directory.
                    string? pathAtualizado = Environment.ProcessPath;
                    // Garante o atalho correto e completo
                    CreateShortcutIfNeeded(nomeApp, pathAtualizado, Path.GetDirectoryName(pathAtualizado));
                }
                catch { /* falha silenciosa, não é crítico */ }
            });
        }

        // Escapa aspas simples para uso dentro de strings literais do PowerShell
        private static string? EscaparPowershell(string? valor)
        {
            // Inside a single-quoted PowerShell string a quote is written twice, so O'Brien
            // becomes O''Brien; a null input stays null and interpolates as empty text.
            return valor?.Replace("'", "''");
        }

        private static void CriarAtalhoViaPowershell(string shortcutPath, string targetPath, string workDir, string desc)
        {
            // The script is passed inside double quotes to -Command, so its statements are
            // separated by semicolons, and ",0" in IconLocation selects the first icon of the
            // target executable.
            string script = $@"
                $ws = New-Object -ComObject WScript.Shell;
                $s = $ws.CreateShortcut('{EscaparPowershell(shortcutPath)}');
                $s.TargetPath = '{EscaparPowershell(targetPath)}';
                $s.WorkingDirectory = '{EscaparPowershell(workDir)}';
                $s.IconLocation = '{EscaparPowershell(targetPath)},0';
                $s.Description = '{EscaparPowershell(desc)}';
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
            // Process.Start can return null, hence the null check; the exit code is not read, so a
            // failing script raises no exception here.
            using var processo = Process.Start(psi);
            processo?.WaitForExit();
        }
    }
}
