/*
 * Downloads a list of relative file paths from a server's Windows base URL into an install folder,
 * running up to 64 files at once and reporting progress through an optional callback. For each
 * file, a HEAD request picks the method. Files over 5 MB on a server that accepts byte ranges go
 * through DownloadLargeFileWithChunksAsync, which splits them into 8 or 16 ranges written into one
 * pre-sized file under a lock. Every other file goes through DownloadFileStreamingAsync, which
 * copies the whole response body. Both helpers return false on failure and attempt to delete
 * partial files, and a single HttpClient serves every request until the top method returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;

namespace VelvoTor.Services
{
    /// <summary>
    /// Downloads missing or corrupted individual files from the server in parallel
    /// </summary>
    public static class IndividualFileDownloaderService
    {
        /// <summary>
        /// Downloads missing/corrupted files from the server in parallel with high speed
        /// </summary>
        public static async Task<bool> DownloadMissingFilesAsync(
            ServerInfo server,
            string installPath,
            List<string> missingFiles,
            List<string> corruptedFiles,
            FileVerificationService.IVerificationProgress? progress = null)
        {
            // Missing files come first, then corrupted ones; neither list may be null, because
            // Concat throws on a null source. A path present in both lists is downloaded twice and
            // counted twice.
            var filesToDownload = missingFiles.Concat(corruptedFiles).ToList();
            // Returning early here also keeps maxConcurrent below at least 1, which the
            // SemaphoreSlim constructor requires.
            if (filesToDownload.Count == 0)
                return true;

            // Build base URL from server UrlWindows
            var baseUrl = server.UrlWindows.TrimEnd('/');

            // Paths are later appended to baseUrl after a single slash, which is why any trailing
            // slash was trimmed first. The per-server connection cap of 128 limits how many
            // requests are on the wire at once; further requests wait for a free connection.
            using var httpClient = new HttpClient(new HttpClientHandler
            {
                MaxConnectionsPerServer = 128, // Beaucoup plus de connexions pour saturation max
                UseProxy = false,
                UseCookies = false,
                CheckCertificateRevocationList = false,
                AllowAutoRedirect = true,
                MaxAutomaticRedirections = 10,
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
            });

            // A request exceeding this timeout surfaces as TaskCanceledException, which the
            // per-file loop below treats as retryable.
            httpClient.Timeout = System.TimeSpan.FromMinutes(10); // Timeout beaucoup plus long pour gros fichiers
            // The download helpers request ResponseHeadersRead and read response bodies as
            // streams.
            httpClient.MaxResponseContentBufferSize = 104857600; // 100 MB buffer pour gros fichiers

            // Ajouter User-Agent pour éviter blocage bandwidth
            httpClient.DefaultRequestHeaders.Add("User-Agent", "VelvoTor-FileDownloader/4.0");
            // Matches the GZip and Deflate decompression enabled on the handler, so compressed
            // bodies are unpacked before they are written to disk.
            httpClient.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate");

            // successCount and completedCount are shared by all concurrent workers and are only
            // changed through Interlocked.
            int successCount = 0;
            int completedCount = 0;
            var totalFiles = filesToDownload.Count;

            // Utiliser SemaphoreSlim pour téléchargement ultra-parallélisé (limité à 64 concurrent pour éviter saturation)
            var maxConcurrent = Math.Min(64, totalFiles);
            var semaphore = new SemaphoreSlim(maxConcurrent, maxConcurrent);

            // Select is lazy: the tasks start when Task.WhenAll enumerates them, and each waits on
            // the semaphore first, so at most maxConcurrent files are in progress at once.
            var downloadTasks = filesToDownload.Select(async filePath =>
            {
                await semaphore.WaitAsync();

                try
                {
                    // Backslashes become forward slashes for the URL, while forward slashes become
                    // the platform separator locally, so either separator works on both sides; for
                    // example "data\maps\a.pak" is fetched from baseUrl + "/data/maps/a.pak".
                    var fileUrl = baseUrl + "/" + filePath.Replace('\\', '/');
                    var localPath = Path.Combine(installPath, filePath.Replace('/', Path.DirectorySeparatorChar));

                    // The folder is created first so that FileMode.Create in the helpers succeeds
                    // for nested paths.
                    var dir = Path.GetDirectoryName(localPath);
                    if (!string.IsNullOrEmpty(dir))
                        Directory.CreateDirectory(dir);

                    bool downloaded = false;
                    int retry = 0;
                    const int maxRetries = 5; // Plus de retries

                    // Up to 5 attempts per file, with delays of 1, 2, 3 and 4 seconds before
                    // attempts 2 to 5. A failed HEAD response increments the counter through
                    // continue; every other path reaches the increment at the end of the loop.
                    while (retry < maxRetries && !downloaded)
                    {
                        try
                        {
                            if (retry > 0)
                                await Task.Delay(1000 * retry);

                            // HEAD request pour vérifier disponibilité et obtenir la taille
                            using var headRequest = new HttpRequestMessage(HttpMethod.Head, fileUrl);
                            using var headResponse = await httpClient.SendAsync(headRequest);

                            if (!headResponse.IsSuccessStatusCode)
                            {
                                retry++;
                                continue;
                            }

                            // A missing Content-Length becomes 0, which always selects the
                            // streaming path.
                            var fileSize = headResponse.Content.Headers.ContentLength ?? 0;
                            var supportsRange = headResponse.Headers.AcceptRanges?.Contains("bytes") ?? false;

                            // Utiliser multi-part download pour gros fichiers (>5MB)
                            if (fileSize > 5 * 1024 * 1024 && supportsRange)
                            {
                                // Chunking needs both a size above 5 MB (5,242,880 bytes) and an
                                // Accept-Ranges header containing "bytes"; a server that does not
                                // advertise ranges gets a single stream even for large files.
                                downloaded = await DownloadLargeFileWithChunksAsync(httpClient, fileUrl, localPath, fileSize);
                            }
                            else
                            {
                                downloaded = await DownloadFileStreamingAsync(httpClient, fileUrl, localPath, fileSize);
                            }

                            if (downloaded)
                            {
                                // This runs at most once per file, because a true result ends the
                                // retry loop.
                                Interlocked.Increment(ref successCount);
                            }
                        }
                        catch (HttpRequestException)
                        {
                            // Réseau instable, réessayer
                        }
                        catch (TaskCanceledException)
                        {
                            // Timeout, réessayer
                        }
                        catch (IOException)
                        {
                            // Erreur disque, réessayer
                        }
                        catch (Exception)
                        {
                            // Erreur inattendue, arrêter
                            break;
                        }

                        // Reached after a helper returns false or after a caught network, timeout
                        // or disk error; any other exception breaks out before this point and ends
                        // the attempts for that file.
                        retry++;
                    }

                    // Signaler progression
                    var currentCompleted = Interlocked.Increment(ref completedCount);
                    // Completion counts files whether or not they succeeded, so progress reaches
                    // 100% even when some files failed; for example, 7 of 20 gives 35.
                    var percent = (int)((currentCompleted / (double)totalFiles) * 100);

                    // Signaler seulement tous les 5 fichiers pour réduire overhead
                    if (currentCompleted % 5 == 0 || currentCompleted == totalFiles)
                    {
                        // Reports go out only on every fifth completion and on the last one; with
                        // 12 files they go out at 5, 10 and 12. Report may be called from
                        // different worker threads.
                        progress?.Report(percent, "downloading", $"⚡ {currentCompleted}/{totalFiles} fichiers ({percent}%)");
                    }
                }
                finally
                {
                    // Released in finally so that a worker which throws still frees its slot for
                    // the files waiting on the semaphore.
                    semaphore.Release();
                }
            });

            await Task.WhenAll(downloadTasks);
            // Any failed file makes the result false; the result does not say which files failed.
            return successCount == totalFiles;
        }

        /// <summary>
        /// Download a file with streaming for maximum speed
        /// </summary>
        private static async Task<bool> DownloadFileStreamingAsync(HttpClient httpClient, string url, string destination, long expectedSize)
        {
            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                // streamed to disk instead of being buffered in memory.
                using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);

                if (!response.IsSuccessStatusCode)
                    return false;

                // Augmenter buffer à 16MB pour gros fichiers, 8MB minimum pour petits
                int bufferSize = expectedSize > 50 * 1024 * 1024 ? 16 * 1024 * 1024 : 8 * 1024 * 1024;

                // The buffer is 16 MB when the expected size exceeds 50 MB, and 8 MB otherwise,
                // including the 0 used for an unknown size. FileMode.Create truncates any existing
                // corrupted copy.
                using var fileStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, useAsync: true);
                using var contentStream = await response.Content.ReadAsStreamAsync();

                await contentStream.CopyToAsync(fileStream, bufferSize);
                return true;
            }
            catch (Exception)
            {
                // Nettoyer le fichier partiel en cas d'erreur
                try
                {
                    // Only exceptions reach this cleanup; a non-success status returns false
                    // earlier, before the destination is opened.
                    File.Delete(destination);
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// Télécharge un gros fichier en utilisant des requêtes Range parallèles pour maximiser la vitesse
        /// </summary>
        private static async Task<bool> DownloadLargeFileWithChunksAsync(HttpClient httpClient, string url, string destination, long fileSize)
        {
            // Augmenter à 16 chunks pour gros fichiers (>50MB) pour maximiser bande passante
            var chunkCount = fileSize > 50 * 1024 * 1024 ? 16 : 8;

            // Pour petits fichiers, utiliser download simple
            if (fileSize < 4 * 1024 * 1024)
            {
                // Callers that pass only files above 5 MB, as DownloadMissingFilesAsync does,
                // never take this branch; it sends files under 4 MB to the single-stream download.
                return await DownloadFileStreamingAsync(httpClient, url, destination, fileSize);
            }

            try
            {
                // Example: 10,000,000 bytes is at most 50 MB, so it uses 8 chunks of 1,250,000
                // bytes, with the first range running from 0 to 1,249,999.
                var chunkSize = fileSize / chunkCount;
                var chunks = new List<(long start, long end)>();

                // Créer les chunks
                for (int i = 0; i < chunkCount; i++)
                {
                    var start = i * chunkSize;
                    // The last range ends at fileSize - 1 and absorbs the division remainder; for
                    // example, 10,000,003 bytes gives chunkSize 1,250,000 and a last range from
                    // 8,750,000 to 10,000,002.
                    var end = i == chunkCount - 1 ? fileSize - 1 : (i + 1) * chunkSize - 1;
                    chunks.Add((start, end));
                }

                // Télécharger les chunks en parallèle
                // Buffer de 16MB pour le fichier de destination
                var fileStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None, 16 * 1024 * 1024, useAsync: true);

                try
                {
                    // Pre-sizing lets each range seek to its own offset and write in any order.
                    fileStream.SetLength(fileSize);

                    var downloadedChunks = new bool[chunkCount];
                    var chunkErrors = new int[chunkCount];

                    // Every range gets its own task at once, with no semaphore at this level, and
                    // up to 3 attempts, waiting 500 ms and then 1,000 ms before the retries.
                    var chunkTasks = chunks.Select(async (chunk, index) =>
                    {
                        int chunkRetry = 0;
                        const int maxChunkRetries = 3;

                        while (chunkRetry < maxChunkRetries)
                        {
                            try
                            {
                                if (chunkRetry > 0)
                                {
                                    await Task.Delay(500 * chunkRetry);
                                }

                                var request = new HttpRequestMessage(HttpMethod.Get, url);
                                // Both ends of a RangeHeaderValue are inclusive, matching the
                                // inclusive end offsets built above.
                                request.Headers.Range = new RangeHeaderValue(chunk.start, chunk.end);

                                using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);

                                if (!response.IsSuccessStatusCode)
                                {
                                    chunkRetry++;
                                    continue;
                                }

                                using var contentStream = await response.Content.ReadAsStreamAsync();

                                // Each active range allocates its own 16 MB buffer, so a 16-range
                                // file can hold up to 256 MB of buffers at once.
                                var chunkBuffer = new byte[16 * 1024 * 1024]; // 16MB buffer par chunk
                                var position = chunk.start;
                                int bytesRead;

                                while ((bytesRead = await contentStream.ReadAsync(chunkBuffer, 0, chunkBuffer.Length)) > 0)
                                {
                                    // The lock makes Seek and Write a single step, because all
                                    // range tasks share one FileStream and its position.
                                    lock (fileStream)
                                    {
                                        fileStream.Seek(position, SeekOrigin.Begin);
                                        fileStream.Write(chunkBuffer, 0, bytesRead);
                                    }

                                    // position advances by the bytes just written, so the next
                                    // read lands right after them within this range.
                                    position += bytesRead;
                                }

                                downloadedChunks[index] = true;
                                return true;
                            }
                            catch (Exception)
                            {
                                chunkErrors[index]++;
                                // An exception on the last attempt returns false at once; earlier
                                // exceptions fall through to the increment and retry.
                                if (chunkRetry == maxChunkRetries - 1)
                                {
                                    return false;
                                }
                            }

                            chunkRetry++;
                        }

                        return false;
                    });

                    var results = await Task.WhenAll(chunkTasks);

                    // The file is kept only if every range reported success.
                    if (results.All(r => r))
                    {
                        return true;
                    }
                    else
                    {
                        // Supprimer le fichier partiel
                        try
                        {
                            // The stream must be closed before File.Delete, because it was opened
                            // with FileShare.None.
                            fileStream.Dispose();
                            File.Delete(destination);
                        }
                        catch { }
                        return false;
                    }
                }
                finally
                {
                    fileStream.Dispose();
                }
            }
            catch (Exception)
            {
                // Nettoyer le fichier partiel en cas d'erreur
                try
                {
                    // Catches exceptions from opening or sizing the file and any others escaping
                    // the range work, then attempts to delete whatever was created.
                    File.Delete(destination);
                }
                catch { }
                return false;
            }
        }
    }
}
