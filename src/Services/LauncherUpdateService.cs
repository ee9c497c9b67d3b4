/*
 * Checks a remote JSON manifest for a newer launcher version and can download and start the setup
 * program. CheckForUpdateAsync returns an UpdateInfo only when its version is strictly above
 * CurrentVersion, and that object is what ApplyUpdateAsync takes. Both work only on Windows and
 * log failures, returning them as values instead of throwing. A successful apply does not return,
 * because the process exits after starting the setup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace VelvoTor.Services;

public class UpdateInfo
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = "";

    [JsonPropertyName("downloadUrl")]
    public string DownloadUrl { get; set; } = "";

    [JsonPropertyName("changelog")]
    public string Changelog { get; set; } = "";
}

public static class LauncherUpdateService
{
    /// <summary>
    /// Separate clients let the small manifest request give up after 10 seconds while the setup
    /// download may run for up to 15 minutes.
    /// </summary>
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };
    private static readonly HttpClient _downloadClient = new() { Timeout = TimeSpan.FromMinutes(15) };

    /// <summary>
    /// Vérifie si une mise à jour est disponible.
    /// Retourne null si aucune mise à jour ou erreur réseau.
    /// </summary>
    public static async Task<UpdateInfo?> CheckForUpdateAsync()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return null;

        try
        {
            var json = await _httpClient.GetStringAsync(AppConstants.UpdateCheckUrl);
            var update = JsonSerializer.Deserialize<UpdateInfo>(json);
            // A manifest missing a version or download address counts as no update rather than an
            // error.
            if (update == null || string.IsNullOrWhiteSpace(update.Version) || string.IsNullOrWhiteSpace(update.DownloadUrl))
                return null;

            // Versions compare numerically per part, so 2.0.10 is above 2.0.2; a malformed string
            // throws and the catch below turns it into no update.
            var remote = new Version(update.Version);
            var current = new Version(AppConstants.CurrentVersion);
            if (remote <= current)
                return null;

            LoggingService.Info($"Mise à jour disponible: v{update.Version} (courant: v{AppConstants.CurrentVersion})");
            return update;
        }
        catch (Exception ex)
        {
            LoggingService.Warning("Vérification de mise à jour échouée: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Télécharge le setup et lance la mise à jour.
    /// </summary>
    public static async Task<(bool Success, string? Error)> ApplyUpdateAsync(
        UpdateInfo update,
        Action<int>? progress = null)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return (false, "Non supporté sur ce système.");

        try
        {
            var currentExe = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName;
            if (string.IsNullOrEmpty(currentExe))
            {
                LoggingService.Error("Impossible de déterminer le chemin de l'exe courant");
                return (false, "Impossible de déterminer le chemin de l'exécutable.");
            }

            // Le setup est exécuté tel quel : il ne vient que d'une adresse HTTPS.
            if (!Uri.TryCreate(update.DownloadUrl, UriKind.Absolute, out var downloadUri) || downloadUri.Scheme != Uri.UriSchemeHttps)
                return (false, "Adresse de téléchargement non sécurisée.");

            // A new GUID in the name gives each download its own temp file, so an earlier leftover
            // setup is never overwritten or reused.
            var tempSetupPath = Path.Combine(Path.GetTempPath(), $"VelvoTor_setup_{Guid.NewGuid():N}.exe");

            LoggingService.Info("Téléchargement du setup v" + update.Version + " depuis " + update.DownloadUrl);

            // ResponseHeadersRead returns once headers arrive, so the body streams to disk instead
            // of being buffered whole in memory.
            using var response = await _downloadClient.GetAsync(update.DownloadUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            // -1 marks a missing Content-Length and switches the progress formula below to an
            // estimate.
            var totalBytes = response.Content.Headers.ContentLength ?? -1;
            await using var downloadStream = await response.Content.ReadAsStreamAsync();
            await using var fileStream = File.Create(tempSetupPath);

            var buffer = new byte[81920];
            long downloaded = 0;
            int read;
            while ((read = await downloadStream.ReadAsync(buffer.AsMemory())) > 0)
            {
                await fileStream.WriteAsync(buffer.AsMemory(0, read));
                downloaded += read;
                // With a known size, 40,960 of 81,920 bytes gives 50. Without one, each 10 KiB
                // counts as one percent, capped at 99, so 512,000 bytes reports 50 and the bar
                // never reaches 100.
                var pct = totalBytes > 0 ? (int)(downloaded * 100 / totalBytes) : Math.Min(99, (int)(downloaded / 1024 / 10));
                progress?.Invoke(pct);
            }

            LoggingService.Info("Téléchargement terminé, lancement du setup...");

            // Closer le fichier avant de le lancer
            await fileStream.FlushAsync();
            // Flushing and closing here ensures the whole file is on disk and no longer held open
            // for writing when the setup runs from it.
            fileStream.Close();

            // Lancer le setup silencieux et quitter le launcher
            var startInfo = new ProcessStartInfo
            {
                FileName = tempSetupPath,
                Arguments = "/VERYSILENT /NORESTART",
                UseShellExecute = true,
            };
            Process.Start(startInfo);

            // Fermer le launcher pour permettre au setup de le remplacer
            Environment.Exit(0);
            return (true, null);
        }
        catch (Exception ex)
        {
            LoggingService.Error("Erreur lors de l'application de la mise à jour", ex);
            return (false, ex.Message);
        }
    }
}
