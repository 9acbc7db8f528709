using System.Text.Json.Serialization;
using System; 

namespace PDV_Launcher.Service
{
    /// <summary>
    /// Matches the JSON details file. Property names are matched case-insensitively through
    /// jsonOptions.
    /// </summary>
    public class VersionInfo
    {
        // Propriedade para a versão que será lida do arquivo JSON remoto.
        public string? Version { get; set; }

        // Propriedade para a URL de download do novo Launcher.
        public string? Url { get; set; }

        // Propriedade para o Checksum do novo Launcher (ex: SHA-256).
        public string? Checksum { get; set; }
        

        // URL que aponta para o seu arquivo PdvFileManifest.json
        public string? ManifestUrl { get; set; }
    }

    // Indica a pasta da versão atual publicada no servidor
    public class MasterVersionInfo
    {
        /// <summary>
        /// Inserted as-is between the base URL, which ends in '/', and the file name.
        /// </summary>
        public string? CurrentFolder { get; set; }
    }

    // Classe auxiliar para comparar versões
    public static class VersionUtils
    {
        // Realizar uma comparação de string igual
        public static bool AreVersionsDifferent(string versionA, string versionB)
        {
            
            // 1. Apenas prevenir null/vazio
            if (string.IsNullOrWhiteSpace(versionA)) versionA = "0.0.0";
            // Blank input becomes "0.0.0", so an empty version equals "0.0.0". The comparison is
            // textual, so "1.0" and "1.0.0" count as different.
            if (string.IsNullOrWhiteSpace(versionB)) versionB = "0.0.0";

            // 2. Comparar as versões como string, ignorando maiúsculas/minúsculas.
            return !string.Equals(versionA.Trim(), versionB.Trim(), StringComparison.OrdinalIgnoreCase);                              
        }

        // Checa se a versão remota é estritamente menor que a local
        public static bool IsDowngrade(string localVersion, string remoteVersion)
        {
            // A blank local version is never a downgrade, while a blank remote one always is. When
            // either side fails Version.TryParse, ordinal text order applies, where "1.10-x" sorts
            // before "1.9-x".
            if (string.IsNullOrWhiteSpace(localVersion)) return false;
            if (string.IsNullOrWhiteSpace(remoteVersion)) return true;

            // Retorna True se 'remoteVersion' for menor que 'localVersion', número a número
            // Ex: "0.9.0" < "1.0.0" -> Remote < Local -> True (Downgrade)
            // Ex: "1.0.1" < "1.0.0" -> False; "1.10.0" < "1.9.0" -> False
            if (Version.TryParse(remoteVersion.Trim(), out var remota) && Version.TryParse(localVersion.Trim(), out var local))
                return remota < local;

            // Fora do formato numérico, mantém a ordem alfabética
            return string.Compare(remoteVersion.Trim(), localVersion.Trim(), StringComparison.OrdinalIgnoreCase) < 0;
        }
    }
}
