/*
 * Holds the outcome of an update attempt: the success flag, the response when present, the failure
 * cause and a message for technicians.
 */
using PDV_Launcher.Models;

namespace PDV_Launcher.Service.Launcher
{
    public class ResultadoAtualizacao
    {
        public bool Sucesso { get; set; }
        public AtualizacaoResponse? Resposta { get; set; } = null;
        public CausaFalhaDistribuicao Causa { get; set; }
        public string MensagemTecnico { get; set; } = string.Empty;
    }
}
