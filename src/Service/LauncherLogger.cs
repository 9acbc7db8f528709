/*
 * Keeps a single text log in the application's base directory: Log appends timestamped lines,
 * ReadLogContent returns the whole file, and ClearLog deletes it. Errors are swallowed or turned
 * into text, so logging never stops the launcher.
 */
using System;
using System.IO;

namespace PDV_Launcher.Service.Shared
{
    public static class LauncherLogger
    {
        private static readonly string LogFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "laucher_log.txt");
        
        /// <param name="message">A mensagem para escrever no log.</param>
        public static void Log(string message)
        {
            try
            {
                // Monta a linha de log
                string logEntry = $"[{DateTime.Now:dd/MM/yyyy HH:mm:ss}] - {message}{Environment.NewLine}";
                // AppendAllText creates the file on first use and appends after that; if the write
                // fails, for example because the file is locked, the entry is silently dropped.
                File.AppendAllText(LogFilePath, logEntry);
            }
            catch (Exception)
            {
                // Se der erro ao logar, não faz nada para não travar o app
            }
        }

        /// <summary>
        /// Always returns a string, either the file text or a message saying the file is missing or
        /// unreadable, so a caller cannot tell log content from these messages by type alone.
        /// </summary>
        public static string ReadLogContent()
        {
            try
            {
                if (File.Exists(LogFilePath))
                {
                    return File.ReadAllText(LogFilePath);
                }
                else
                {
                    return "ARQUIVO DE LOG NÃO ENCONTRADO. A verificação pode ter falhado antes de conseguir escrever no disco.";
                }
            }
            catch (Exception ex)
            {
                return $"ERRO AO TENTAR LER O ARQUIVO DE LOG: {ex.Message}";
            }
        }
        
        // Apaga o arquivo de log, se ele existir.
        public static void ClearLog()
        {
            try
            {
                if (File.Exists(LogFilePath))
                {
                    File.Delete(LogFilePath);
                }
            }
            catch (Exception ex)
            {
                // Unlike Log, a failed delete is shown to the user in a WPF message box that gives
                // the path and the error.
                System.Windows.MessageBox.Show($"Falha ao tentar limpar o arquivo de log.\n\n" +
                                               $"Caminho do Log: {LogFilePath}\n\n" +
                                               $"Erro:\n{ex.Message}", 
                                               "Erro no Logger", 
                                               System.Windows.MessageBoxButton.OK, 
                                               System.Windows.MessageBoxImage.Warning);
            }
        }
    }
}
