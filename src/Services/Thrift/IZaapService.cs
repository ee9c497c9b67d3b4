/*
 * Declares an asynchronous service contract whose calls each return a Task, yielding a string, a
 * bool or no value. Every method except connect takes a gameSession string as its first argument.
 * Every method also accepts an optional CancellationToken that defaults to none.
 */
namespace VelvoTor.Services.Thrift
{
    public interface IZaapService
    {
        /// <summary>
        /// The only call without a session argument; it takes game and release names, an instance
        /// id and a hash, and yields a string.
        /// </summary>
        System.Threading.Tasks.Task<string> connect(string gameName, string releaseName, int instanceId, string hash, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<string> settings_get(string gameSession, string key, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<string> userInfo_get(string gameSession, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<string> auth_getGameToken(string gameSession, int gameId, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Same inputs as auth_getGameToken plus a window id, and also yields a string.
        /// </summary>
        System.Threading.Tasks.Task<string> auth_getGameTokenWithWindowId(string gameSession, int gameId, int windowId, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<bool> zaapMustUpdate_get(string gameSession, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<string> zaapVersion_get(string gameSession, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<bool> updater_isUpdateAvailable(string gameSession, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Yields no value, so the caller learns only that the task finished.
        /// </summary>
        System.Threading.Tasks.Task settings_set(string gameSession, string key, string value, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task release_restartOnExit(string gameSession, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task release_exitAndRepair(string gameSession, bool restartAfterRepair, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Both overlay calls take an OverlayPosition and answer with a bool.
        /// </summary>
        System.Threading.Tasks.Task<bool> payArticle(string gameSession, string shopApiKey, int articleId, OverlayPosition pos, System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<bool> openOverlay(string gameSession, string url, OverlayPosition pos, System.Threading.CancellationToken cancellationToken = default);
    }
}
