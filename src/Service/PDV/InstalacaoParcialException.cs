/*
 * Exception for an installation that only partly completed, carrying the count of failed files
 * with the message.
 */
using System;

namespace PDV_Launcher.Service.PDV
{
    public class InstalacaoParcialException : Exception
    {
        public int ArquivosComFalha { get; }

        public InstalacaoParcialException(int arquivosComFalha, string message) : base(message)
        {
            ArquivosComFalha = arquivosComFalha;
        }
    }
}
