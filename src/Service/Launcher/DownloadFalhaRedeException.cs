/*
 * Exception for a network failure during download, carrying a CausaFalhaDistribuicao along with a
 * user-facing message and the underlying exception.
 */
using System;

namespace PDV_Launcher.Service.Launcher
{
    public class DownloadFalhaRedeException : Exception
    {
        public CausaFalhaDistribuicao Causa { get; }

        public DownloadFalhaRedeException(CausaFalhaDistribuicao causa, string mensagemAmigavel, Exception innerException)
            : base(mensagemAmigavel, innerException)
        {
            Causa = causa;
        }
    }
}
