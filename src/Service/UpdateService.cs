using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression; // Necessário para ZipFile
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using PDV_Launcher.Service.Shared;

namespace PDV_Launcher.Service
{
    /// <summary>
    /// Looks up the published launcher version, downloads and verifies the package, then starts an
    /// updater from a temp folder and shuts the launcher down.
    /// </summary>
    public class UpdateService
    {
        private readonly HttpClient _httpClient = new HttpClient();
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        
        // URLs de Origem
        private readonly string UrlBaseLauncherUpdates; // Para o EXE principal
        private readonly string UrlBaseUpdaterMaster;   // Para o Ajudante

        // Nome do executável do Updater (deve ser fixo e bater com o ZIP)
        private const string UpdaterExeName = "LauncherUpdater.exe"; 
        public Version CurrentLauncherVersion { get; }

        // URL do PdvFileManifest.json, lida do arquivo de versão do Launcher por CheckForLauncherUpdate.
        public string? UrlManifesto { get; private set; }

        public UpdateService()
        {
            UrlBaseLauncherUpdates = "https://aux.galdelia.example/endpoint_pdv/updates/LaucherVersions/";
            UrlBaseUpdaterMaster = "https://aux.galdelia.example/endpoint_pdv/updates/LauncherUpdaterVersions/";
            
            CurrentLauncherVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version ?? new Version("0.0.0");
        }

        // --- MÉTODO PÚBLICO: VERIFICAÇÃO ---
        public async Task CheckForLauncherUpdate()
        {
            LauncherLogger.Log($"[Launcher Update] Verificando versão local: {CurrentLauncherVersion}");
            
            try
            {
                // 1. Consulta Master
                string urlMaster = $"{UrlBaseLauncherUpdates}LaucherVersionMaster.json?cache={Guid.NewGuid()}";
                string masterJson = await _httpClient.GetStringAsync(urlMaster);
                var masterInfo = JsonSerializer.Deserialize<MasterVersionInfo>(masterJson, jsonOptions);

                // The lookup has two steps: the master file names the current folder, and the
                // details file inside it holds the version. A missing folder ends the check
                // silently.
                if (masterInfo == null || string.IsNullOrWhiteSpace(masterInfo.CurrentFolder)) return;

                // 2. Consulta Detalhes
                string urlDetalhes = $"{UrlBaseLauncherUpdates}{masterInfo.CurrentFolder}/LaucherVersions.json?cache={Guid.NewGuid()}";
                string detalhesJson = await _httpClient.GetStringAsync(urlDetalhes);
                var remoteVersionInfo = JsonSerializer.Deserialize<VersionInfo>(detalhesJson, jsonOptions);
                // Set before the version comparison, so the manifest URL is available even when no
                // update is found. It is null if the details file omits it.
                UrlManifesto = remoteVersionInfo?.ManifestUrl;

                if (remoteVersionInfo?.Version != null && remoteVersionInfo.Url != null)
                {
                    string remoteVerString = remoteVersionInfo.Version.Trim();
                    string localVerString = CurrentLauncherVersion.ToString().Trim();
                    
                    // Only inequality is tested. A remote version lower than the local one also
                    // triggers an install.
                    if (VersionUtils.AreVersionsDifferent(localVerString, remoteVerString))
                    {
                        LauncherLogger.Log($"[Launcher Update] Nova versão encontrada: {remoteVerString}");
                        
                        // The dialog blocks until the user clicks OK. It needs the UI dispatcher,
                        // which is why this runs on the UI thread.
                        MessageBox.Show($"Nova atualização do Launcher disponível ({remoteVerString}).", "Atualização", MessageBoxButton.OK, MessageBoxImage.Information);

                        // Baixar o PACOTE ZIP da Aplicação
                        string tempZipPath = Path.Combine(Path.GetTempPath(), $"launcher_pkg_{Guid.NewGuid()}.zip");
            
                        // Verifica se a URL é válida antes de usar.
                        if (string.IsNullOrWhiteSpace(remoteVersionInfo?.Url))
                        {
                            LauncherLogger.Log("[Launcher Update] URL de atualização remota não encontrada ou inválida.");
                            // Retorna silenciosamente, pois não podemos atualizar sem a URL.
                            return; 
                        }

                        byte[] zipBytes = await _httpClient.GetByteArrayAsync(remoteVersionInfo.Url);
                        // An empty published checksum skips verification, as defined in
                        // MatchesChecksum.
                        if (!MatchesChecksum(zipBytes, remoteVersionInfo.Checksum))
                        {
                            LauncherLogger.Log("[Launcher Update] Checksum do pacote baixado não confere. Atualização cancelada.");
                            return;
                        }
                        // The package is written to disk only after the checksum passes.
                        await File.WriteAllBytesAsync(tempZipPath, zipBytes);

                        // Chama a execução do Updater.
                        await ExecutarAtualizacaoAvancada(tempZipPath, remoteVerString, Path.GetDirectoryName(Environment.ProcessPath)!, Path.GetFileName(Environment.ProcessPath)!);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the check with just a log entry. The launcher keeps running on
                // the current version.
                LauncherLogger.Log($"[Launcher Update] Erro na verificação: {ex.Message}");
            }
        }

        // --- MÉTODO PÚBLICO: EXECUÇÃO (SANDBOX) ---
        public async Task ExecutarAtualizacaoAvancada(string caminhoZipBaixado, string novaVersaoTexto, string targetDir, string targetExeName)
        {
            try
            {
                // 1. Executa o processo de Sandbox transacional
                var (updaterExePath, sandboxFolder) = await PrepareUpdaterSandbox();
                
                // Obtém o PID e define os argumentos necessários para a execução do Updater.
                int pid = Environment.ProcessId;
                // Passes this process id plus the package, install folder and executable name to
                // the updater.
                string args = $"--pid={pid} --zip-path=\"{caminhoZipBaixado}\" --target-dir=\"{targetDir}\" --exe-name=\"{targetExeName}\"";

                LauncherLogger.Log($"[Updater Engine] Disparando Updater (Modo Oculto/Ninja)...");

                var psi = new ProcessStartInfo
                {
                    FileName = updaterExePath, // Usa o caminho da Sandbox
                    Arguments = args,
                    UseShellExecute = true, // Correto para mostrar/ocultar janelas
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = sandboxFolder // Opcional, mas boa prática
                };

                // Nothing waits for the updater. The launcher shuts down immediately so its files
                // are no longer in use.
                Process.Start(psi);

                // Encerra o Launcher para que o Updater possa substituir os arquivos.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // If preparing the updater fails, the launcher keeps running. The downloaded
                // package in the temp folder is not removed.
                LauncherLogger.Log($"[Updater Engine] FALHA CRÍTICA: {ex.Message}");
                MessageBox.Show($"Erro ao iniciar atualização silenciosa:\n{ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Compara o SHA-256 do pacote baixado com o checksum publicado (quando informado).
        private static bool MatchesChecksum(byte[] data, string? expectedChecksum)
        {
            // A null or blank checksum means accept without hashing. Otherwise the expected value
            // is the hex of the SHA-256 hash. ToHexString is uppercase, hence the comparison
            // ignores case.
            if (string.IsNullOrWhiteSpace(expectedChecksum)) return true;
            string actual = Convert.ToHexString(SHA256.HashData(data));
            return string.Equals(actual, expectedChecksum.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        // --- MÉTODO PRIVADO: SANDBOX (O PULO DO GATO) ---
        private async Task<(string exePath, string workingDir)> PrepareUpdaterSandbox()
        {
            LauncherLogger.Log("[Sandbox] Preparando ambiente isolado para o Updater...");
            
            // 1. Cria pasta temporária única na raiz do Windows Temp
            string sandboxName = $"PDV_Updater_Sandbox_{Guid.NewGuid().ToString().Substring(0, 5)}";
            // Five hex characters of a GUID give 16^5, about one million, folder names. A leftover
            // folder with the same name is deleted first.
            string sandboxFolder = Path.Combine(Path.GetTempPath(), sandboxName);
            
            if (Directory.Exists(sandboxFolder)) Directory.Delete(sandboxFolder, true);
            Directory.CreateDirectory(sandboxFolder);

            string tempZipPath = Path.Combine(sandboxFolder, "UpdaterPkg.zip");

            // 2. Baixa o Updater Oficial (DIRETO DA SOURCE: UrlBaseUpdaterMaster)
            string urlMaster = $"{UrlBaseUpdaterMaster}LauncherUpdaterVersionMaster.json?cache={Guid.NewGuid()}";
            
            try
            {
                string masterJson = await _httpClient.GetStringAsync(urlMaster);
                var masterInfo = JsonSerializer.Deserialize<MasterVersionInfo>(masterJson, jsonOptions);
                
                // Thrown inside the try, so the sandbox folder is cleaned up before the error
                // reaches the caller.
                if (string.IsNullOrWhiteSpace(masterInfo?.CurrentFolder)) throw new Exception("Master Updater inválido.");

                string urlDetalhes = $"{UrlBaseUpdaterMaster}{masterInfo.CurrentFolder}/LauncherUpdaterVersion.json?cache={Guid.NewGuid()}";
                string detalhesJson = await _httpClient.GetStringAsync(urlDetalhes);
                var remoteVersionInfo = JsonSerializer.Deserialize<VersionInfo>(detalhesJson, jsonOptions);

                LauncherLogger.Log($"[Sandbox] Baixando Updater v{remoteVersionInfo?.Version ?? "desconhecida"}...");
                
                // A null details object or Url throws here and takes the same cleanup path.
                byte[] zipBytes = await _httpClient.GetByteArrayAsync(remoteVersionInfo.Url);
                if (!MatchesChecksum(zipBytes, remoteVersionInfo?.Checksum)) throw new Exception("Checksum do Updater não confere.");
                await File.WriteAllBytesAsync(tempZipPath, zipBytes);

                // 3. Extrai na Sandbox
                LauncherLogger.Log($"[Sandbox] Extraindo arquivos...");
                // The overwrite flag lets files from the package replace same-named files already
                // in the sandbox.
                ZipFile.ExtractToDirectory(tempZipPath, sandboxFolder, true);
                File.Delete(tempZipPath); // Limpa o zip, sobra só os arquivos extraídos

                // 4. Localiza o EXE dentro da Sandbox (busca recursiva caso esteja em subpasta no zip)
                string[] foundExes = Directory.GetFiles(sandboxFolder, UpdaterExeName, SearchOption.AllDirectories);
                if (foundExes.Length == 0) throw new FileNotFoundException("LauncherUpdater.exe sumiu após extração.");

                // With several copies in the package, whichever the directory enumeration returns
                // first is used.
                string finalExePath = foundExes[0]; // Pega o primeiro encontrado
                string finalExecutionFolder = Path.GetDirectoryName(finalExePath)!;

                // RETORNA OS CAMINHOS SEGUROS
                return (finalExePath, finalExecutionFolder);
            }
            catch (Exception ex)
            {
                LauncherLogger.Log($"[Sandbox] ERRO: {ex.Message}");
                // Tenta limpar a sandbox se deu erro, para não deixar lixo
                try { if (Directory.Exists(sandboxFolder)) Directory.Delete(sandboxFolder, true); } catch { }
                // Rethrown so ExecutarAtualizacaoAvancada reports the error and never starts an
                // updater.
                throw; // Repassa o erro para quem chamou
            }
        }
    }
}
