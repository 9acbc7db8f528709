/*
 * Dialog asking what to do when a folder holds files from a previous installation: cancel, keep
 * them, or erase everything. The constructor puts the found files into the description text. The
 * buttons set Resultado and DialogResult and then close. Erasing needs a second Yes/No
 * confirmation. Resultado starts as Cancelar, so closing any other way reads as a cancel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace PDV_Launcher.Views
{
    public enum EscolhaInstalacaoComDados
    {
        Cancelar,
        Preservar,
        ApagarTudo
    }

    public partial class InstalacaoDetectaDadosWindow : Window
    {
        public EscolhaInstalacaoComDados Resultado { get; private set; } = EscolhaInstalacaoComDados.Cancelar;

        public InstalacaoDetectaDadosWindow(IReadOnlyList<string> arquivosEncontrados)
        {
            InitializeComponent();

            // With a null or empty list, the description text from the markup is left unchanged.
            if (arquivosEncontrados != null && arquivosEncontrados.Count > 0)
            {
                string lista = string.Join(", ", arquivosEncontrados);
                TxtDescricaoAchados.Text =
                    $"Encontramos, nesta pasta, arquivos de uma instalação anterior do PDV GaldeLia: {lista}. " +
                    "Isso normalmente inclui o histórico de vendas (dado fiscal com obrigação legal de guarda) e configurações.";
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Resultado = EscolhaInstalacaoComDados.Cancelar;
            DialogResult = false;
            Close();
        }

        private void BtnContinuar_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than checked, including null, leads to Preservar.
            if (OptApagarTudo.IsChecked == true)
            {
                MessageBoxResult confirmar = MessageBox.Show(
                    "Tem certeza que deseja apagar os dados da instalação anterior (banco de vendas e configurações)?" +
                    "\n\nUm backup .zip será salvo em Documentos antes de apagar, mas a pasta original será removida definitivamente." +
                    "\n\nEsta ação não pode ser desfeita.",
                    "Confirmação obrigatória",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning,
                    MessageBoxResult.No);

                // Answering No or closing the box returns without touching Resultado, leaving the
                // dialog open for another choice.
                if (confirmar != MessageBoxResult.Yes)
                    return;

                Resultado = EscolhaInstalacaoComDados.ApagarTudo;
            }
            else
            {
                Resultado = EscolhaInstalacaoComDados.Preservar;
            }

            DialogResult = true;
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                // DragMove throws if the left button is no longer pressed, so that exception is
                // ignored.
                try { DragMove(); }
                catch { }
            }
        }
    }
}
