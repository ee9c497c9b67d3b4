using System;
using System.IO;
using System.Text.Json;

namespace VelvoTor.Services;

/// <summary>
/// Sauvegarde de la connexion dans ApplicationData/VelvoTor/config.json.
/// </summary>
public static class StorageService
{
    /// <summary>
    /// ApplicationData/VelvoTor ; Create, car GetFolderPath rend "" pour un dossier absent.
    /// </summary>
    public static string DataFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        AppConstants.StorageFolderName);

    private static string ConfigPath => Path.Combine(DataFolder, AppConstants.ConfigFileName);

    /// <summary>
    /// Retourne la connexion sauvegardée, ou null si aucune ou illisible.
    /// </summary>
    public static UserConfig? Load()
    {
        try
        {
            if (!File.Exists(ConfigPath))
                return null;
            return JsonSerializer.Deserialize<UserConfig>(File.ReadAllText(ConfigPath));
        }
        catch (Exception ex)
        {
            LoggingService.Warning("Lecture de la configuration impossible: " + ex.Message);
            return null;
        }
    }

    public static void Save(UserConfig config)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);
        File.WriteAllText(ConfigPath, JsonSerializer.Serialize(config));
    }

    public static void Delete()
    {
        if (File.Exists(ConfigPath))
            File.Delete(ConfigPath);
    }
}
