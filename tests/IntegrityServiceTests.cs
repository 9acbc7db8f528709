/*
 * Exercises VerifyPdvIntegrity over a temporary PDV folder, with the manifests served by an
 * HttpListener inside the test. A test registers JSON under a path through Servido and receives
 * the full URL. The serving loop looks up each request path in the same dictionary. xUnit creates
 * a new instance for each test, so each one gets its own port, server and folder, and Dispose
 * closes the server.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using PDV_Launcher.Service;
using Xunit;

namespace PDV_Launcher.Tests;

/// <summary>
/// Serves the manifests itself on 127.0.0.1; any other path answers 404.
/// </summary>
public sealed class IntegrityServiceTests : IDisposable
{
    private readonly HttpListener _servidor = new();
    private readonly Dictionary<string, string> _manifestos = new();
    private readonly string _urlBase;
    private readonly string _pastaPdv = Directory.CreateTempSubdirectory("pdv_integridade_").FullName;

    public IntegrityServiceTests()
    {
        // Port 0 asks the OS for a free loopback port. The probe is stopped at once so that
        // HttpListener can bind that port.
        var sondagem = new TcpListener(IPAddress.Loopback, 0);
        sondagem.Start();
        int porta = ((IPEndPoint)sondagem.LocalEndpoint).Port;
        sondagem.Stop();

        _urlBase = $"http://127.0.0.1:{porta}";
        _servidor.Prefixes.Add(_urlBase + "/");
        _servidor.Start();
        // The task is discarded, and the loop keeps answering requests until Dispose closes the
        // listener.
        _ = Task.Run(Servir);
    }

    private async Task Servir()
    {
        while (_servidor.IsListening)
        {
            HttpListenerContext contexto;
            // After Close, GetContextAsync throws, and returning here is how the loop ends.
            try { contexto = await _servidor.GetContextAsync(); }
            catch { return; }

            // AbsolutePath carries no query string, so the lookup matches the key registered by
            // Servido exactly.
            if (_manifestos.TryGetValue(contexto.Request.Url!.AbsolutePath, out string? json))
                await contexto.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(json));
            else
                contexto.Response.StatusCode = 404;
            // Close sends the response, including a 404 with an empty body.
            contexto.Response.Close();
        }
    }

    public void Dispose() => _servidor.Close();

    private string Servido(string caminho, string json)
    {
        // Registering the same path again replaces the JSON served for it.
        _manifestos[caminho] = json;
        return _urlBase + caminho;
    }

    /// <summary>
    /// Uppercase hex of the UTF-8 bytes, matching what was written to disk with File.WriteAllText.
    /// </summary>
    private static string Sha256(string conteudo) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(conteudo)));

    [Fact]
    public async Task VerifyPdvIntegrity_AprovaSoQuandoTodosOsArquivosExistemEConferem()
    {
        File.WriteAllText(Path.Combine(_pastaPdv, "pdv.exe"), "executavel");
        File.WriteAllText(Path.Combine(_pastaPdv, "pdv.dll"), "biblioteca alterada");
        // $$ keeps single braces as literal JSON, and only {{...}} is interpolated.
        string manifesto = $$"""{"files":[{"name":"pdv.exe","sha256":"{{Sha256("executavel")}}"}]}""";
        // Three cases in one manifest: pdv.exe matches, pdv.dll exists with different content, and
        // faltando.dll does not exist.
        string manifestoComFalhas = $$"""
            {"files":[{"name":"pdv.exe","sha256":"{{Sha256("executavel")}}"},
                      {"name":"pdv.dll","sha256":"{{Sha256("biblioteca")}}"},
                      {"name":"faltando.dll","sha256":"{{Sha256("x")}}"}]}
            """;

        // pdv.dll is on disk but not listed here. The test expects unlisted files to be ignored,
        // so this manifest passes.
        var aprovado = await IntegrityService.VerifyPdvIntegrity(_pastaPdv, Servido("/ok.json", manifesto));
        var reprovado = await IntegrityService.VerifyPdvIntegrity(_pastaPdv, Servido("/falhas.json", manifestoComFalhas));

        Assert.True(aprovado.IsSuccess);
        Assert.Contains("INTEGRIDADE APROVADA", aprovado.Report);
        Assert.False(reprovado.IsSuccess);
        Assert.Contains("Hashes NÃO CONFEREM", reprovado.Report);
        Assert.Contains("Arquivo não encontrado", reprovado.Report);
        Assert.Contains("INTEGRIDADE REPROVADA", reprovado.Report);
    }

    [Fact]
    public async Task VerifyPdvIntegrity_ReprovaManifestoVazioOuInacessivel()
    {
        // An empty file list must fail, not pass for lack of anything to check.
        var vazio = await IntegrityService.VerifyPdvIntegrity(_pastaPdv, Servido("/vazio.json", """{"files":[]}"""));
        // Nothing is registered under this path, so the server answers 404, which the test expects
        // to surface as the critical-error report.
        var inexistente = await IntegrityService.VerifyPdvIntegrity(_pastaPdv, _urlBase + "/inexistente.json");

        Assert.False(vazio.IsSuccess);
        Assert.Contains("inválido ou está vazio", vazio.Report);
        Assert.False(inexistente.IsSuccess);
        Assert.Contains("ERRO CRÍTICO INESPERADO", inexistente.Report);
    }
}
