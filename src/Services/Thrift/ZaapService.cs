using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using VelvoTor.Views;

namespace VelvoTor.Services.Thrift
{
  /// <summary>
  /// The launcher's side of the Zaap contract, served to the games it starts.
  /// </summary>
  public class ZaapService : IZaapService
  {
    // Same address as DownloadViewModel.OnBoutique opens.
    private const string BoutiqueUrl = "https://boutique.exemple.com";

    private readonly ConcurrentDictionary<string, bool> _launchHashes = new();
    private readonly ConcurrentDictionary<string, int> _sessions = new();
    private readonly ConcurrentDictionary<string, string> _settings = new();

    /// <summary>
    /// Records the hash handed to a game that the launcher starts; connect accepts only these.
    /// </summary>
    public void RegisterLaunch(string hash) => _launchHashes[hash] = true;

    public Task<string> connect(string gameName, string releaseName, int instanceId, string hash, CancellationToken cancellationToken = default)
    {
      if (string.IsNullOrEmpty(hash) || !_launchHashes.ContainsKey(hash))
        throw new ZaapError(ErrorCode.AUTH_FAILED, "Hash de lancement inconnu");

      var session = Guid.NewGuid().ToString("N");
      _sessions[session] = instanceId;
      LoggingService.Info($"Zaap: session {session} ouverte pour {gameName}/{releaseName} (instance {instanceId})");
      return Task.FromResult(session);
    }

    public Task<string> settings_get(string gameSession, string key, CancellationToken cancellationToken = default) =>
      _settings.TryGetValue(key, out var value)
        ? Task.FromResult(value)
        : throw new ZaapError(ErrorCode.SETTINGS_KEY_NOT_FOUND, $"Paramètre inconnu: {key}");

    public Task settings_set(string gameSession, string key, string value, CancellationToken cancellationToken = default)
    {
      _settings[key] = value;
      return Task.CompletedTask;
    }

    public Task<string> userInfo_get(string gameSession, CancellationToken cancellationToken = default)
    {
      var config = StorageService.Load() ?? throw new ZaapError(ErrorCode.USER_INFO_UNAVAILABLE, "Aucun utilisateur connecté");
      return Task.FromResult(JsonSerializer.Serialize(new { username = config.Username }));
    }

    public Task<string> auth_getGameToken(string gameSession, int gameId, CancellationToken cancellationToken = default)
    {
      if (!_sessions.ContainsKey(gameSession))
        throw new ZaapError(ErrorCode.AUTH_FAILED, "Session de jeu inconnue");
      var config = StorageService.Load() ?? throw new ZaapError(ErrorCode.USER_INFO_UNAVAILABLE, "Aucun utilisateur connecté");
      return Task.FromResult(config.Token);
    }

    public Task<string> auth_getGameTokenWithWindowId(string gameSession, int gameId, int windowId, CancellationToken cancellationToken = default) =>
      auth_getGameToken(gameSession, gameId, cancellationToken);

    public Task<bool> zaapMustUpdate_get(string gameSession, CancellationToken cancellationToken = default) =>
      Task.FromResult(false); // le launcher vérifie le client avant chaque lancement

    public Task<string> zaapVersion_get(string gameSession, CancellationToken cancellationToken = default) =>
      Task.FromResult(AppConstants.CurrentVersion);

    public Task<bool> updater_isUpdateAvailable(string gameSession, CancellationToken cancellationToken = default) =>
      Task.FromResult(false);

    public Task release_restartOnExit(string gameSession, CancellationToken cancellationToken = default)
    {
      LoggingService.Info($"Zaap: redémarrage à la fermeture demandé (session {gameSession})");
      return Task.CompletedTask;
    }

    public Task release_exitAndRepair(string gameSession, bool restartAfterRepair, CancellationToken cancellationToken = default)
    {
      LoggingService.Info($"Zaap: réparation demandée (session {gameSession}, redémarrage: {restartAfterRepair})");
      return Task.CompletedTask;
    }

    public Task<bool> payArticle(string gameSession, string shopApiKey, int articleId, OverlayPosition pos, CancellationToken cancellationToken = default) =>
      openOverlay(gameSession, BoutiqueUrl, pos, cancellationToken);

    public async Task<bool> openOverlay(string gameSession, string url, OverlayPosition pos, CancellationToken cancellationToken = default) =>
      await Dispatcher.UIThread.InvokeAsync(() =>
      {
        var window = new BrowserWindow(url)
        {
          WindowStartupLocation = WindowStartupLocation.Manual,
          Position = new PixelPoint(pos.PosX, pos.PosY),
          Width = pos.Width,
          Height = pos.Height
        };
        window.Show();
        return true;
      });
  }
}
