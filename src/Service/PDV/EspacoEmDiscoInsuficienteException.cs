/*
 * Exception signalling insufficient disk space, carrying only a message.
 */
using System;

namespace PDV_Launcher.Service.PDV
{
    public class EspacoEmDiscoInsuficienteException : Exception
    {
        public EspacoEmDiscoInsuficienteException(string message) : base(message)
        {
        }
    }
}
