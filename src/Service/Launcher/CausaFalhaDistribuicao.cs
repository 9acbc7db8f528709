/*
 * Lists the failure causes that distribution and download errors carry, from missing or invalid
 * credentials and network faults to download-specific refusals.
 */
namespace PDV_Launcher.Service.Launcher
{
    /// <summary>
    /// Causas de falha na distribuição de arquivos.
    /// </summary>
    public enum CausaFalhaDistribuicao
    {
        /// <summary>
        /// Nenhuma is the zero value, so a new ResultadoAtualizacao reports this Causa until one is
        /// assigned.
        /// </summary>
        Nenhuma,
        SemCredenciais,
        CredencialInvalida,
        RateLimit,
        ServidorIndisponivel,
        RespostaInesperada,
        SemConexao,
        FalhaTls,
        FalhaDns,
        ConexaoRecusadaOuTimeout,
        ApiAindaNaoExiste,
        UrlExpiradaDownload,
        AccessNegadoDownload,
        ArquivoNaoEncontrado,
        FalhaDownloadDesconhecida,
    }
}
