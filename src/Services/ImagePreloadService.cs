using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;

namespace VelvoTor.Services;

/// <summary>
/// Télécharge une fois les images des serveurs ; ImageConverter les lit ensuite dans ce cache.
/// </summary>
public static class ImagePreloadService
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(15) };
    private static readonly ConcurrentDictionary<string, Bitmap> _cache = new();

    public static async Task PreloadImagesAsync(IEnumerable<ServerInfo> servers)
    {
        var urls = servers
            .SelectMany(s => new[] { s.IconSource, s.BackgroundSource })
            .Where(url => url.StartsWith("http") && !_cache.ContainsKey(url))
            .Distinct();

        await Task.WhenAll(urls.Select(async url =>
        {
            try
            {
                var bytes = await _httpClient.GetByteArrayAsync(url);
                using var stream = new MemoryStream(bytes);
                _cache[url] = new Bitmap(stream);
            }
            catch (Exception ex)
            {
                LoggingService.Warning($"Image non chargée ({url}): {ex.Message}");
            }
        }));
    }

    public static Bitmap? GetCachedImage(string url) =>
        _cache.TryGetValue(url, out var bitmap) ? bitmap : null;
}
