using System;
using DiscordRPC;

namespace VelvoTor.Services;

/// <summary>
/// Présence Discord du launcher, via l'application Discord locale.
/// </summary>
public class DiscordPresenceService : IDisposable
{
    private DiscordRpcClient? _client;

    public void Initialize()
    {
        try
        {
            _client = new DiscordRpcClient(AppConstants.DiscordClientId);
            _client.Initialize();
        }
        catch (Exception ex)
        {
            LoggingService.Warning("Discord Rich Presence indisponible: " + ex.Message);
            _client = null;
        }
    }

    /// <summary>
    /// startTimer démarre le compteur de temps écoulé affiché par Discord.
    /// </summary>
    public void SetPresence(string details, string state, bool startTimer)
    {
        _client?.SetPresence(new RichPresence
        {
            Details = details,
            State = state,
            Timestamps = startTimer ? Timestamps.Now : null
        });
    }

    public void SetLauncherIdle(string username) =>
        SetPresence("Dans le launcher", $"Connecté en tant que {username}", true);

    public void SetDownloading(string serverName, int percentage) =>
        SetPresence($"Installation de {serverName}", $"Téléchargement : {percentage}%", false);

    public void SetVerifying(int percentage) =>
        SetPresence("Vérification des fichiers", $"Progression : {percentage}%", false);

    public void SetUpdating(string serverName) =>
        SetPresence($"Mise à jour de {serverName}", "Réparation des fichiers", false);

    public void SetPlaying(string serverName) =>
        SetPresence($"En jeu sur {serverName}", "Dofus", true);

    public void Dispose()
    {
        _client?.Dispose();
        _client = null;
    }
}
