/*
 * Starts the launcher along one of three paths chosen from the command-line arguments: a headless
 * test run that reports to the parent console and exits with code 0 or 1, an uninstall window, or
 * the main window. Only the main-window path checks for another running instance through a named
 * mutex and requires administrator rights, and it shuts down with a message box if either check
 * fails. A dispatcher handler turns unhandled UI-thread exceptions into a logged crash report
 * followed by shutdown.
 */
using System.Windows;

namespace PDV_Launcher;


/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// A WPF process has no console of its own, so test mode attaches to the parent's console to
    /// make Console.WriteLine appear in the terminal that started it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    private static extern bool AttachConsole(int dwProcessId);
    /// <summary>
    /// The value -1 tells AttachConsole to use the console of the parent process.
    /// </summary>
    private const int ATTACH_PARENT_PROCESS = -1;

    /// <summary>
    /// The "Global\\" prefix places the mutex in the namespace shared by all sessions, so a copy
    /// started in another user session is refused too.
    /// </summary>
    public const string LauncherMutexName = "Global\\PDV_NewSystem_Launcher_Mutex";
    // Nome do aplicativo nos atalhos, no registro do Windows e na inicialização automática.
    public const string NomeApp = "PDV GaldeLia";
    /// <summary>
    /// Kept as a field so the owned mutex stays referenced while the app runs, which is what makes
    /// later launches see createdNew as false.
    /// </summary>
    private System.Threading.Mutex? _mutex;

    public App()
    {
        // Subscribed in the constructor so the handler already covers exceptions raised during
        // OnStartup.
        this.DispatcherUnhandledException += App_DispatcherUnhandledException;
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        // Test mode is checked first and skips the single-instance and admin checks; arguments are
        // trimmed and compared case-insensitively, so " --TEST-MODE" also matches.
        if (e.Args.Any(arg => arg.Trim().Equals("--test-mode", StringComparison.OrdinalIgnoreCase)))
        {
            AttachConsole(ATTACH_PARENT_PROCESS);
            Console.WriteLine("\n=======================================");
            Console.WriteLine("🧪 LAUNCHER EM MODO DE TESTE (HEADLESS)");
            Console.WriteLine("=======================================");

            try
            {
                bool sucesso = await PDV_Launcher.Tests.TestRunnerService.ExecutarBateriaDeTestes();
                Console.WriteLine($"\nFinalizando processo. Status: {(sucesso ? "SUCESSO" : "FALHA")}");
                // The exit code is the only result a calling script receives: 0 when the test
                // battery passes, 1 otherwise.
                Environment.Exit(sucesso ? 0 : 1);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"\n💀 ERRO FATAL NO RUNNER: {ex}");
                Environment.Exit(1);
            }
            return;
        }

        // The uninstall path opens its window without the mutex or admin check, so it can run
        // while a launcher instance is already open.
        if (e.Args.Any(arg => arg.Trim().Equals("--desinstalar", StringComparison.OrdinalIgnoreCase)))
        {
            base.OnStartup(e);
            var janelaDesinstalar = new PDV_Launcher.Views.DesinstalarWindow();
            janelaDesinstalar.Show();
            return;
        }

        // Proteção contra múltiplas instâncias
        try
        {
            // With initiallyOwned set to true, the first process both creates and owns the mutex;
            // createdNew is false when another process already created it.
            _mutex = new System.Threading.Mutex(true, LauncherMutexName, out bool createdNew);
            
            if (!createdNew)
            {
                // Já existe uma instância rodando
                MessageBox.Show("O Launcher do PDV NewSystem já está em execução.", "Launcher", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
                return;
            }
        }
        catch (Exception ex)
        {
            // Se der erro na verificação, exibimos e fechamos a aplicação com segurança para não crashar de forma bruta
            MessageBox.Show($"Ocorreu um erro ao verificar instâncias: {ex.Message}", "Erro de Inicialização", MessageBoxButton.OK, MessageBoxImage.Error);
            Application.Current.Shutdown();
            return;
        }

        // Verificação de permissão de Administrador
        if (!IsRunningAsAdmin())
        {
            MessageBox.Show("O Launcher precisa ser executado como Administrador para funcionar corretamente.\n\nPor favor, clique com o botão direito no ícone e selecione 'Executar como administrador'.", "Privilégios Necessários", MessageBoxButton.OK, MessageBoxImage.Error);
            Application.Current.Shutdown();
            return;
        }

        // Se passou nas validações, abre a tela principal
        base.OnStartup(e);
        MainWindow mainWindow = new MainWindow();
        mainWindow.Show();
    }

    /// <summary>
    /// Under UAC, an administrator account running without elevation has a filtered token, so this
    /// returns true only when the process was started elevated.
    /// </summary>
    private static bool IsRunningAsAdmin()
    {
        using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
        var principal = new System.Security.Principal.WindowsPrincipal(identity);
        return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
    }

    private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // Marking the exception as handled stops WPF from ending the process on its own, so the
        // report can be logged and shown first.
        e.Handled = true;
        
        string mensagem = "===================== LAUNCHER CRASH REPORT =====================\n\n";
        mensagem += "Um erro fatal e inesperado ocorreu no LAUNCHER:\n\n";
        mensagem += $"Mensagem: {e.Exception.Message}\n\n";
        mensagem += $"Rastreamento (Stack Trace):\n{e.Exception.StackTrace}\n\n";
        
        // Only the first inner exception is added; deeper nested causes are not included.
        if (e.Exception.InnerException != null)
        {
            mensagem += $"--- Causa Raiz (Inner Exception) ---\n";
            mensagem += $"Mensagem: {e.Exception.InnerException.Message}\n\n";
            mensagem += $"Rastreamento: {e.Exception.InnerException.StackTrace}\n";
        }
        
        mensagem += "========================================================";

        try
        {
            Service.Shared.LauncherLogger.Log(mensagem);
            MessageBox.Show("Ocorreu um erro crítico no Launcher. Um log foi criado em laucher_log.txt.", "Erro Fatal do Launcher", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception logEx)
        {
            MessageBox.Show($"Erro ao salvar log: {logEx.Message}", "Falha no Log", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        finally
        {
            // Placed in finally so the app shuts down whether the log was written or only the
            // fallback message was shown.
            Current.Shutdown();
        }
    }
}
