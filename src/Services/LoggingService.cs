using System;
using System.IO;

namespace VelvoTor.Services;

/// <summary>
/// Journal du launcher : une ligne horodatée par message, un fichier par jour.
/// </summary>
public static class LoggingService
{
    private static readonly object _lock = new();

    public static string LogFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        AppConstants.LogFolderName,
        AppConstants.LogSubFolder);

    public static void Info(string message) => Write("INFO", message);

    public static void Warning(string message) => Write("WARN", message);

    public static void Error(string message, Exception? ex = null) =>
        Write("ERROR", ex == null ? message : $"{message} | {ex.GetType().Name}: {ex.Message}");

    private static void Write(string level, string message)
    {
        try
        {
            var now = DateTime.Now;
            lock (_lock)
            {
                Directory.CreateDirectory(LogFolder);
                File.AppendAllText(
                    Path.Combine(LogFolder, $"launcher_{now:yyyy-MM-dd}.log"),
                    $"[{now:yyyy-MM-dd HH:mm:ss}] [{level}] {message}{Environment.NewLine}");
            }
        }
        catch
        {
            // Le journal ne doit jamais faire échouer le launcher
        }
    }
}
