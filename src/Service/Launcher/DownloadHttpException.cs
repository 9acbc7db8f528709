using System;
using System.Net;

namespace PDV_Launcher.Service.Launcher
{
    /// <summary>
    /// Excecao tipada para respostas HTTP rejeitadas pelo servidor, com o codigo de status
    /// e o corpo da resposta recebidos.
    /// </summary>
    public class DownloadHttpException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public string CorpoResposta { get; }

        public DownloadHttpException(HttpStatusCode statusCode, string corpoResposta, string message)
            : base(message)
        {
            StatusCode = statusCode;
            // A null body is stored as an empty string, so readers never have to check
            // CorpoResposta for null.
            CorpoResposta = corpoResposta ?? string.Empty;
        }
    }
}
