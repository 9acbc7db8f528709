/*
 * Downloads a JSON manifest of file names and SHA-256 hashes, checks that each listed file exists
 * under the PDV folder with matching content, and returns a pass/fail flag with a readable report
 * of every step. VerifyPdvIntegrity drives the whole check and calls CalculateSha256Async to hash
 * each file off the calling thread. Problems never escape as exceptions: they are written into the
 * report and the result is marked as failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace PDV_Launcher.Service
{
    // Classes de manifesto
    public class PdvFileManifest { public List<ManifestFile> Files { get; set; } = new List<ManifestFile>(); }
    public class ManifestFile { public string Name { get; set; } = string.Empty; public string Sha256 { get; set; } = string.Empty; }
    /// <summary>
    /// IsSuccess ends up true only when the manifest loaded, listed at least one file, and every
    /// listed file was found with a matching hash.
    /// </summary>
    public class IntegrityCheckResult { public bool IsSuccess { get; set; } public string Report { get; set; } = string.Empty; }

    public class IntegrityService
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        public static async Task<IntegrityCheckResult> VerifyPdvIntegrity(string pdvDirectory, string manifestUrl)
        {
            // The report grows as the check runs, so when something throws, the returned text
            // still holds every step reached before the failure.
            StringBuilder reportBuilder = new StringBuilder();
            reportBuilder.AppendLine("--- INICIANDO VERIFICAÇÃO DE INTEGRIDADE EM MODO DIAGNÓSTICO ---");

            try
            {
                // ETAPA 1: Baixar e verificar o manifesto
                // Adiciona um parâmetro de cache busting para garantir que estamos pegando a versão mais recente do servidor
                string manifestUrlWithCacheBuster = $"{manifestUrl}?cache={Guid.NewGuid()}";
                reportBuilder.AppendLine($"Baixando manifesto de: {manifestUrlWithCacheBuster}");

                string manifestJson = await _httpClient.GetStringAsync(manifestUrlWithCacheBuster);
                reportBuilder.AppendLine("MANIFESTO BAIXADO COM SUCESSO.");

                // ▼▼▼ PARTE VITAL 1: Verificar se o manifesto foi carregado ▼▼▼
                var manifest = JsonSerializer.Deserialize<PdvFileManifest>(manifestJson, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                // A manifest that does not parse into a file list, or lists no files, counts as a
                // failure rather than an empty pass.
                if (manifest?.Files == null || manifest.Files.Count == 0)
                {
                    reportBuilder.AppendLine("ERRO CRÍTICO: Manifesto de arquivos é inválido ou está vazio.");
                    return new IntegrityCheckResult { IsSuccess = false, Report = reportBuilder.ToString() };
                }
                reportBuilder.AppendLine($"Manifesto contém {manifest.Files.Count} arquivos para verificar.");

                // ETAPA 2: Verificar cada arquivo do manifesto
                bool overallSuccess = true;
                // The loop does not stop at the first failure: each file is checked and reported,
                // and overallSuccess only records whether any check failed.
                foreach (var serverFile in manifest.Files)
                {
                    reportBuilder.AppendLine($"\nVerificando arquivo: {serverFile.Name}");
                    string localFilePath = Path.Combine(pdvDirectory, serverFile.Name);

                    // ▼▼▼ PARTE VITAL 2: Verificar se o arquivo existe ▼▼▼
                    if (!File.Exists(localFilePath))
                    {
                        reportBuilder.AppendLine(" -> VEREDITO: FALHA! Arquivo não encontrado.");
                        overallSuccess = false;
                        continue; // Continua para o próximo arquivo
                    }

                    // ▼▼▼ PARTE VITAL 3: Calcular o hash e COMPARAR com o esperado ▼▼▼
                    string expectedHash = serverFile.Sha256.ToLowerInvariant();
                    // The expected value is lowered and the comparison also ignores case, so a
                    // manifest hash written in upper-case hex still matches the lower-case hex
                    // computed here.
                    string actualHash = await CalculateSha256Async(localFilePath);

                    reportBuilder.AppendLine($" -> Hash esperado: {expectedHash}");
                    reportBuilder.AppendLine($" -> Hash calculado: {actualHash}");

                    if (expectedHash.Equals(actualHash, StringComparison.OrdinalIgnoreCase))
                    {
                        reportBuilder.AppendLine(" -> VEREDITO: OK!");
                    }
                    else
                    {
                        reportBuilder.AppendLine(" -> VEREDITO: FALHA! Hashes NÃO CONFEREM.");
                        overallSuccess = false;
                    }
                }

                reportBuilder.AppendLine(overallSuccess ? "\n--- RESULTADO FINAL: INTEGRIDADE APROVADA ---" : "\n--- RESULTADO FINAL: INTEGRIDADE REPROVADA ---");
                return new IntegrityCheckResult { IsSuccess = overallSuccess, Report = reportBuilder.ToString() };
            }
            catch (Exception ex)
            {
                // Network errors, invalid JSON and unreadable files all end up here and fail the
                // whole check, even if earlier files had passed.
                reportBuilder.AppendLine($"\n--- ERRO CRÍTICO INESPERADO NA VERIFICAÇÃO ---\n{ex.Message}");
                return new IntegrityCheckResult { IsSuccess = false, Report = reportBuilder.ToString() };
            }
        }

        /// <summary>
        /// Hashing runs inside Task.Run so that reading a large file does not block the caller; the
        /// stream and the hash object are both disposed once the hash is computed.
        /// </summary>
        private static Task<string> CalculateSha256Async(string filePath)
        {
            return Task.Run(() =>
            {
                using (var sha256 = SHA256.Create())
                using (var fileStream = File.OpenRead(filePath))
                {
                    byte[] hash = sha256.ComputeHash(fileStream);
                    // BitConverter writes bytes as dash-separated pairs such as "0A-FF", so
                    // removing the dashes and lowering the text gives 64 hex characters for the
                    // 32-byte hash.
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            });
        }
    }
}
