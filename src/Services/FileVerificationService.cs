/*
 * Checks an install folder against a manifest published by the server. VerifyServerFilesAsync
 * downloads checksum2.ch with retries and ParseChecksumFile turns it into path, hash and optional
 * size entries. VerifyFilesParallelAsync then checks each local file for presence, size and hash.
 * Only when nothing is missing or corrupted, DetectObsoleteFiles lists local files absent from the
 * manifest and DeleteFiles removes them. One optional IVerificationProgress receives 0 for the
 * download, 10 for parsing, 20 to 100 during verification and 90 to 100 while cleaning; no state
 * is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace VelvoTor.Services;

public static class FileVerificationService
{
    /// <summary>
    /// Receives a percentage from 0 to 100, a stage key ("downloading", "parsing", "verifying",
    /// "cleaning" or "error") and a file name or message; during verification the calls come from
    /// several tasks but are made under a lock, so they never overlap.
    /// </summary>
    public interface IVerificationProgress
    {
        void Report(int percentage, string stage, string currentFile);
    }

    /// <summary>
    /// One parsed manifest line: FilePath uses forward slashes, and ExpectedHash is lowercase and
    /// at least 16 characters long.
    /// </summary>
    public class ChecksumEntry
    {
        public string FilePath { get; set; } = "";
        public string ExpectedHash { get; set; } = "";
        /// <summary>
        /// Stays null when the line had no third part or it was not a whole number, and then the
        /// file is checked by hash only.
        /// </summary>
        public long? ExpectedSize { get; set; } // Optionnel, pour validation supplémentaire
    }

    /// <summary>
    /// Every manifest entry ends up in exactly one of VerifiedFiles, MissingFiles or
    /// CorruptedFiles; ObsoleteFiles and DeletedFiles are filled only by the cleanup step.
    /// </summary>
    public class VerificationResult
    {
        public int TotalFiles { get; set; }
        public int VerifiedFiles { get; set; }
        public List<string> MissingFiles { get; set; } = new();
        public List<string> CorruptedFiles { get; set; } = new();
        public List<string> ObsoleteFiles { get; set; } = new();
        public int DeletedFiles { get; set; }
        /// <summary>
        /// Obsolete files never affect Success, and an empty manifest also gives true.
        /// </summary>
        public bool Success => MissingFiles.Count == 0 && CorruptedFiles.Count == 0;
    }

    /// <summary>
    /// Throws before any network access when server is null or installPath does not exist; any
    /// later failure is reported under the "error" stage with progress 0 and then rethrown to the
    /// caller. deleteObsoleteFiles has no effect unless verification succeeds.
    /// </summary>
    public static async Task<VerificationResult> VerifyServerFilesAsync(
        ServerInfo server,
        string installPath,
        IVerificationProgress? progress = null,
        int maxParallelism = 4,
        bool deleteObsoleteFiles = true)
    {
        // Validation des entrées
        if (server == null)
            throw new ArgumentNullException(nameof(server));
        
        if (!Directory.Exists(installPath))
            throw new DirectoryNotFoundException($"Le dossier {installPath} n'existe pas");

        // Télécharger le checksum2.ch depuis le serveur
        var checksumUrl = server.UrlWindows.TrimEnd('/') + "/checksum2.ch";
        
        try
        {
            // Retry logic pour le téléchargement du checksum
            const int maxDownloadRetries = 5;
            int downloadRetryCount = 0;
            string checksumContent;
            
            progress?.Report(0, "downloading", "checksum2.ch");
            
            // Allows five attempts in total: HTTP errors and timeouts are retried after a growing
            // delay, the fifth failure rethrows to the outer catch, and any other exception leaves
            // the loop at once.
            while (true)
            {
                try
                {
                    // Configuration du handler avec timeout étendu
                    var handler = new HttpClientHandler()
                    {
                        UseProxy = false,
                        UseCookies = false,
                        CheckCertificateRevocationList = false,
                        AllowAutoRedirect = true,
                        MaxAutomaticRedirections = 10
                    };
                    
                    // A new client and handler are built for each attempt, and the using
                    // declaration disposes them (the handler with the client) at the end of that
                    // loop iteration.
                    using var httpClient = new HttpClient(handler);
                    // When the 30-second timeout expires, HttpClient raises TaskCanceledException,
                    // which the second catch retries like an HTTP failure.
                    httpClient.Timeout = TimeSpan.FromSeconds(30);
                    httpClient.DefaultRequestHeaders.Add("User-Agent", "VelvoTor-Verification/1.0");
                    httpClient.DefaultRequestHeaders.Add("Accept", "*/*");
                    
                    checksumContent = await httpClient.GetStringAsync(checksumUrl);
                    break; // Succès, sortir de la boucle
                }
                catch (HttpRequestException)
                {
                    downloadRetryCount++;
                    
                    if (downloadRetryCount >= maxDownloadRetries)
                        throw;
                    
                    // Attendre avant de retry: 2s, 4s, 6s, 8s
                    await Task.Delay(2000 * downloadRetryCount);
                }
                catch (TaskCanceledException)
                {
                    downloadRetryCount++;
                    
                    if (downloadRetryCount >= maxDownloadRetries)
                        throw;
                    
                    await Task.Delay(2000 * downloadRetryCount);
                }
            }

            progress?.Report(10, "parsing", "Analyse du checksum");
            
            // Parser le checksum2.ch
            var serverFiles = ParseChecksumFile(checksumContent);
            
            // An empty manifest returns at once with zero counts and Success true, so no file is
            // checked and cleanup is never reached.
            if (serverFiles.Count == 0)
            {
                return new VerificationResult { TotalFiles = 0, VerifiedFiles = 0 };
            }
            
            progress?.Report(20, "verifying", "Vérification des fichiers");

            // Vérifier chaque fichier avec XXHash
            var result = await VerifyFilesParallelAsync(serverFiles, installPath, maxParallelism, progress);
            
            // Nettoyer les fichiers obsolètes après la vérification
            if (deleteObsoleteFiles && result.Success)
            {
                progress?.Report(90, "cleaning", "Détection des fichiers obsolètes");
                
                // Only reached when no file was missing or corrupted, so deletion does not run
                // against a partly broken install.
                var obsoleteFiles = DetectObsoleteFiles(serverFiles, installPath);
                result.ObsoleteFiles = obsoleteFiles;
                
                if (obsoleteFiles.Count > 0)
                {
                    progress?.Report(95, "cleaning", $"Suppression: {obsoleteFiles.Count} fichiers obsolètes");
                    // DeletedFiles counts only files that existed and were removed, so it can be
                    // lower than the length of ObsoleteFiles, which keeps the full list.
                    var deletedCount = DeleteFiles(obsoleteFiles, installPath, progress);
                    result.DeletedFiles = deletedCount;
                }
            }
            
            return result;
        }
        catch (Exception ex)
        {
            progress?.Report(0, "error", ex.Message);
            throw;
        }
    }
    
    /// <summary>
    /// Parse le fichier checksum2.ch et retourne la liste des fichiers
    /// </summary>
    public static List<ChecksumEntry> ParseChecksumFile(string content)
    {
        var entries = new List<ChecksumEntry>();
        // Splitting on both CR and LF handles either line ending, and an empty string gives an
        // empty list.
        var lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        
        foreach (var line in lines)
        {
            var trimmed = line.Trim();
            if (string.IsNullOrEmpty(trimmed))
                continue;

            // Skip VERSION line
            if (trimmed.StartsWith("VERSION="))
            {
                continue;
            }

            // Format: path=hash ou path=hash=size
            var parts = trimmed.Replace('\\', '/').Split('=');
            if (parts.Length >= 2)
            {
                // The hash is lowercased and left-padded with zeros to 16 characters, so "1A2B"
                // becomes "0000000000001a2b" before the exact string comparison in
                // VerifyFilesParallelAsync; longer values are kept whole.
                var entry = new ChecksumEntry
                {
                    FilePath = parts[0],
                    ExpectedHash = parts[1].ToLowerInvariant().PadLeft(16, '0')
                };
                
                // Si le checksum a 3 parties, la troisième est la taille
                if (parts.Length >= 3 && long.TryParse(parts[2], out var size))
                {
                    entry.ExpectedSize = size;
                }
                
                entries.Add(entry);
            }
        }
        
        return entries;
    }
    
    /// <summary>
    /// Vérifie les fichiers en parallèle avec semaphore
    /// </summary>
    private static async Task<VerificationResult> VerifyFilesParallelAsync(
        List<ChecksumEntry> entries,
        string installPath,
        int maxParallelism,
        IVerificationProgress? progress)
    {
        // Each entry gets its own task, and the semaphore bounds how many read and hash at once.
        // The result lists and the completed counter are touched only under lockObject because
        // task continuations may run concurrently. Entries are added to the lists in completion
        // order, not manifest order.
        var result = new VerificationResult { TotalFiles = entries.Count };
        var completed = 0;
        var lockObject = new object();
        
        // Augmenter le parallélisme autorisé (jusqu'à 16)
        var actualParallelism = Math.Min(16, Math.Max(8, maxParallelism));
        // The requested value is clamped to the range 8 to 16, so the default 4 becomes 8 and 32
        // becomes 16.
        var semaphore = new SemaphoreSlim(actualParallelism, actualParallelism);
        
        // Select is lazy; the tasks start when Task.WhenAll enumerates them, and each one waits
        // for a semaphore slot before touching the file.
        var tasks = entries.Select(async entry =>
        {
            await semaphore.WaitAsync();
            try
            {
                var localPath = Path.Combine(installPath, entry.FilePath.Replace('/', Path.DirectorySeparatorChar));
                
                // Vérifier si le fichier existe
                if (!File.Exists(localPath))
                {
                    lock (lockObject)
                    {
                        result.MissingFiles.Add(entry.FilePath);
                    }
                    return;
                }
                
                // Vérifier la taille si disponible (rapide)
                if (entry.ExpectedSize.HasValue)
                {
                    var fileInfo = new FileInfo(localPath);
                    if (fileInfo.Length != entry.ExpectedSize.Value)
                    {
                        lock (lockObject)
                        {
                            result.CorruptedFiles.Add(entry.FilePath);
                        }
                        return;
                    }
                }
                
                // Calculer le XXHash
                await using var fileStream = File.OpenRead(localPath);
                var actualHash = await XXHashService.ComputeHashAsync(fileStream, true);
                
                if (actualHash != entry.ExpectedHash)
                {
                    lock (lockObject)
                    {
                        result.CorruptedFiles.Add(entry.FilePath);
                    }
                    return;
                }
                
                lock (lockObject)
                {
                    result.VerifiedFiles++;
                }
            }
            catch
            {
                // Any exception while opening or hashing, such as a locked or unreadable file,
                // marks that entry as corrupted instead of failing the whole run.
                lock (lockObject)
                {
                    result.CorruptedFiles.Add(entry.FilePath);
                }
            }
            finally
            {
                // The release sits in finally so that every path, including early returns and
                // exceptions, frees its slot; otherwise the waiting tasks would block forever.
                semaphore.Release();
                
                lock (lockObject)
                {
                    completed++;
                    // Verification maps onto 20 to 100: with 200 entries, the 50th completion
                    // reports 20 + 0.25 × 80 = 40.
                    var percentage = 20 + (int)((completed / (double)entries.Count) * 80);
                    progress?.Report(percentage, "verifying", entry.FilePath);
                }
            }
        });
        
        await Task.WhenAll(tasks);
        
        return result;
    }
    
    /// <summary>
    /// Détecte les fichiers locaux qui ne sont pas dans checksum2.ch
    /// </summary>
    private static List<string> DetectObsoleteFiles(List<ChecksumEntry> serverFiles, string installPath)
    {
        // Both sides are lowercased with forward slashes, so a manifest path "Data\Map.PAK"
        // matches a local "data/map.pak"; the returned paths are in this lowercase form.
        var obsoleteFiles = new List<string>();
        
        // Créer un HashSet des chemins normalisés du serveur pour recherche rapide
        var serverFilesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in serverFiles)
        {
            // Normaliser en forward slashes et lowercase
            var normalized = entry.FilePath.Replace('\\', '/').ToLowerInvariant();
            serverFilesSet.Add(normalized);
        }
        
        // Any exception during the scan is swallowed and the list collected so far is returned; if
        // listing the folder fails, the list is empty and nothing is deleted.
        try
        {
            // Scanner tous les fichiers du dossier local
            var allLocalFiles = Directory.GetFiles(installPath, "*.*", SearchOption.AllDirectories);
            
            // A checksum2.ch at the folder root is kept, even though the manifest does not list
            // itself.
            foreach (var localFile in allLocalFiles)
            {
                // Obtenir le chemin relatif et normaliser
                var relativePath = Path.GetRelativePath(installPath, localFile)
                    .Replace('\\', '/')
                    .ToLowerInvariant();
                
                // Ignorer checksum2.ch lui-même
                if (relativePath == "checksum2.ch")
                    continue;
                
                // Si ce fichier n'est pas dans le checksum, c'est un fichier obsolète
                if (!serverFilesSet.Contains(relativePath))
                {
                    obsoleteFiles.Add(relativePath);
                }
            }
        }
        catch (Exception)
        {
        }
        
        return obsoleteFiles;
    }
    
    /// <summary>
    /// Supprime les fichiers spécifiés
    /// </summary>
    private static int DeleteFiles(List<string> files, string installPath, IVerificationProgress? progress)
    {
        // Each path is rejoined under installPath; a failure on one file is swallowed so the
        // remaining files are still tried.
        var deletedCount = 0;
        var total = files.Count;
        
        for (int i = 0; i < files.Count; i++)
        {
            var file = files[i];
            var localPath = Path.Combine(installPath, file.Replace('/', Path.DirectorySeparatorChar));
            
            try
            {
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                    deletedCount++;
                    
                    // Supprimer les dossiers vides
                    var dir = Path.GetDirectoryName(localPath);
                    // After each deletion, walks up through the parent folders and deletes each
                    // one left empty. It stops at the first non-empty folder, at a failed delete,
                    // or when the path string equals installPath.
                    while (!string.IsNullOrEmpty(dir) && dir != installPath && Directory.Exists(dir))
                    {
                        if (!Directory.EnumerateFileSystemEntries(dir).Any())
                        {
                            try
                            {
                                Directory.Delete(dir);
                                dir = Path.GetDirectoryName(dir);
                            }
                            catch
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            
            // Reporter le progrès
            if ((i + 1) % 10 == 0 || i == files.Count - 1)
            {
                // Progress is sent every tenth file and after the last one, mapped onto 95 to 100:
                // with 30 of 40 done, 75 percent gives 95 + 75/20 = 98 by integer division.
                var percentage = (int)(((i + 1) / (double)total) * 100);
                progress?.Report(95 + (percentage / 20), "cleaning", $"Suppression: {deletedCount}/{total}");
            }
        }
        
        return deletedCount;
    }
}
