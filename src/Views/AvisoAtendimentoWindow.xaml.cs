/*
 * Modal notice window that can only be dismissed through its CIENTE button.
 * ExibirEAguardarConfirmacao logs, picks an owner and blocks in ShowDialog. On Loaded, a one-shot
 * 1.5-second DispatcherTimer enables and focuses BtnCiente. Escape is swallowed, and Closing is
 * cancelled until BtnCiente_Click sets _confirmado, stops the timer and closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PDV_Launcher.Service.Shared;

namespace PDV_Launcher.Views
{
    public partial class AvisoAtendimentoWindow : Window
    {
        /// <summary>
        /// Stays false until the button click, and the Closing handler cancels every close while it
        /// is false, including the title-bar close.
        /// </summary>
        private bool _confirmado = false;
        private DispatcherTimer? _timerHabilitarBotao;

        public AvisoAtendimentoWindow()
        {
            InitializeComponent();
            Loaded += AvisoAtendimentoWindow_Loaded;
            Closing += AvisoAtendimentoWindow_Closing;
            PreviewKeyDown += AvisoAtendimentoWindow_PreviewKeyDown;
        }

        public void ExibirEAguardarConfirmacao(Window? possivelOwner)
        {
            LauncherLogger.Log("[AvisoAtendimento] Aviso de atendimento exibido, aguardando confirmação (CIENTE).");

            // An owner is only set when it is visible; otherwise the window is centred on the
            // screen.
            if (possivelOwner != null && possivelOwner.IsVisible)
            {
                Owner = possivelOwner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Blocks until the window closes, which here only happens after confirmation.
            ShowDialog();
        }

        private void AvisoAtendimentoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _timerHabilitarBotao = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1.5)
            };
            _timerHabilitarBotao.Tick += TimerHabilitarBotao_Tick;
            _timerHabilitarBotao.Start();
        }

        private void TimerHabilitarBotao_Tick(object? sender, EventArgs e)
        {
            // Stops and unhooks the timer first, so the button is enabled on the first tick only.
            PararTimer();
            BtnCiente.IsEnabled = true;
            BtnCiente.Focus();
        }

        private void PararTimer()
        {
            // The null check lets both the tick and the click call this, in either order, without
            // failing.
            if (_timerHabilitarBotao == null) return;
            _timerHabilitarBotao.Stop();
            _timerHabilitarBotao.Tick -= TimerHabilitarBotao_Tick;
            _timerHabilitarBotao = null;
        }

        private void AvisoAtendimentoWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                e.Handled = true;
        }

        private void AvisoAtendimentoWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_confirmado)
                e.Cancel = true;
        }

        private void BtnCiente_Click(object sender, RoutedEventArgs e)
        {
            // Must be set before Close, or the Closing handler would cancel it.
            _confirmado = true;
            LauncherLogger.Log("[AvisoAtendimento] Usuário confirmou ciência do aviso (CIENTE).");
            PararTimer();
            Close();
        }

    }
}
