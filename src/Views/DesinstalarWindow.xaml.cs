using System;
using System.Windows;
using PDV_Launcher.Service.PDV;
using PDV_Launcher.Service.Shared;

namespace PDV_Launcher.Views
{
    public partial class DesinstalarWindow : Window
    {
        public DesinstalarWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing the only window also ends the app, since it was opened by --desinstalar.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Undoes what MainWindow registers at start. The database and config.ini are never
        /// touched, so the PDV folder keeps them.
        /// </summary>
        private void BtnDesinstalar_Click(object sender, RoutedEventArgs e)
        {
            string pastaPdv = AppDomain.CurrentDomain.BaseDirectory;
            LauncherLogger.Log("[Desinstalar] Desinstalação iniciada.");

            ShortcutService.ConfigurarInicializacaoAutomatica(App.NomeApp, Environment.ProcessPath ?? string.Empty, false);
            ShortcutService.RemoverAtalhos(App.NomeApp);
            ShortcutService.RemoverDesinstaladorDoWindows(App.NomeApp);

            LauncherLogger.Log($"[Desinstalar] Desinstalação concluída. Dados mantidos em: {pastaPdv}");
            TxtStatus.Text = $"Desinstalação concluída. O banco de vendas e o config.ini ficaram na pasta: {pastaPdv}";
            BtnDesinstalar.IsEnabled = false;
            BtnCancelar.Content = "Fechar";
        }
    }
}
