/*
 * Prepares the PDV machine when the window loads: it registers the desktop shortcut, the Windows
 * uninstaller entry and automatic start, backs up the PDV folder, checks for a launcher update and
 * then checks the PDV files against a manifest. The steps run one after another in that order, and
 * each sets the status line before it starts. The update service is the one shared piece: it
 * supplies the launcher version for the uninstaller entry and, later, the manifest URL for the
 * integrity check.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using PDV_Launcher.Service;
using PDV_Launcher.Service.Shared;
using ShortcutService = PDV_Launcher.Service.PDV.ShortcutService;

namespace PDV_Launcher
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Its CurrentLauncherVersion is read before the update check, while UrlManifesto is read
        /// only after CheckForLauncherUpdate has been awaited.
        /// </summary>
        private readonly UpdateService _updateService = new UpdateService();

        /// <summary>
        /// The PDV folder is the launcher's own folder, where the log already lives.
        /// </summary>
        private readonly string _pastaPdv = AppDomain.CurrentDomain.BaseDirectory;

        public MainWindow()
        {
            InitializeComponent();
            // Work starts on Loaded, not in the constructor, so the window and TxtStatus are
            // already on screen when the status lines change.
            Loaded += MainWindow_Loaded;
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // When ProcessPath is null, an empty string is passed on to the uninstaller and
            // auto-start registration.
            string caminhoExe = Environment.ProcessPath ?? string.Empty;

            TxtStatus.Text = "Configurando atalhos, desinstalador e inicialização automática...";
            ShortcutService.GarantirAtalhoEmBackground(App.NomeApp);
            ShortcutService.RegistrarDesinstaladorNoWindows(App.NomeApp, _pastaPdv, caminhoExe, _updateService.CurrentLauncherVersion.ToString());
            ShortcutService.ConfigurarInicializacaoAutomatica(App.NomeApp, caminhoExe, true);

            TxtStatus.Text = "Fazendo backup do banco de dados e do config.ini...";
            // Runs on the thread pool so the status line is drawn while the files are copied.
            await Task.Run(() => BackupService.ExecuteBackup(_pastaPdv));

            TxtStatus.Text = "Verificando atualizações do Launcher...";
            // Shows its own messages and closes the app itself when it starts the updater.
            await _updateService.CheckForLauncherUpdate();

            // A null or blank URL ends the handler here, so TxtRelatorio keeps its initial content
            // and no report is logged.
            if (string.IsNullOrWhiteSpace(_updateService.UrlManifesto))
            {
                LauncherLogger.Log("[Integridade] URL do manifesto não disponível. Verificação ignorada.");
                TxtStatus.Text = "URL do manifesto não disponível. A verificação de integridade foi ignorada.";
                return;
            }

            TxtStatus.Text = "Verificando a integridade dos arquivos do PDV...";
            IntegrityCheckResult resultado = await IntegrityService.VerifyPdvIntegrity(_pastaPdv, _updateService.UrlManifesto);
            // The report is logged and shown in full whether the check passed or failed; only the
            // status line differs.
            LauncherLogger.Log($"[Integridade]\n{resultado.Report}");
            TxtRelatorio.Text = resultado.Report;
            TxtStatus.Text = resultado.IsSuccess
                ? "Integridade aprovada."
                : "Integridade reprovada. Veja o relatório abaixo.";
        }
    }
}
