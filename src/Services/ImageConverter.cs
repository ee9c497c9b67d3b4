using System;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System.Globalization;

namespace VelvoTor.Services;

public class ImageConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Si l'image est déjà préchargée en Bitmap, la retourner directement
        if (value is Bitmap preloadedBitmap)
        {
            return preloadedBitmap;
        }

        // Si ce n'est pas une string exploitable, ne rien afficher
        if (value is not string imagePath || string.IsNullOrWhiteSpace(imagePath))
        {
            // Null or blank values show nothing rather than the default image.
            return null;
        }

        try
        {
            // Si c'est une ressource avares://, la charger
            if (imagePath.StartsWith("avares://"))
            {
                var uri = new Uri(imagePath);
                using var assets = AssetLoader.Open(uri);
                return new Bitmap(assets);
            }
            // Si c'est une URL, essayer d'utiliser le cache
            else if (imagePath.StartsWith("http"))
            {
                // Utiliser le cache d'images préchargées
                var cachedBitmap = ImagePreloadService.GetCachedImage(imagePath);
                // An uncached URL yields null rather than the default image, so the image stays
                // empty until preloading fills the cache.
                if (cachedBitmap != null)
                {
                    return cachedBitmap;
                }
                else
                {
                    // Image pas encore préchargée, retourner null sans faire de requête HTTP
                    return null;
                }
            }
            // Si c'est un fichier local
            else if (!string.IsNullOrEmpty(imagePath))
            {
                try
                {
                    return new Bitmap(imagePath);
                }
                catch
                {
                    // Si le fichier n'existe pas, utiliser l'image par défaut
                    return LoadDefaultImage();
                }
            }
        }
        catch
        {
            // Fallback pour toute autre erreur
        }

        // Image par défaut en dernier recours
        return LoadDefaultImage();
    }

    private static Bitmap LoadDefaultImage()
    {
        // The Bitmap is built before the asset stream is disposed at the end of this method.
        using var stream = AssetLoader.Open(new Uri("avares://VelvoTor/Assets/default-server.png"));
        return new Bitmap(stream);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
