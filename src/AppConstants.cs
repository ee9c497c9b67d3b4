/*
 * Fixed launcher settings: version, single-instance mutex name, service and web addresses,
 * excluded server ids and local storage names. Only the login and server-list addresses follow the
 * gateway environment override; every other address is a compile-time constant.
 */
namespace VelvoTor;

internal static class AppConstants
{
    /// <summary>
    /// The update check parses this with System.Version, so it must stay dotted-numeric like 2.0.2,
    /// or every check throws and reports no update.
    /// </summary>
    public const string CurrentVersion = "2.0.2";
    /// <summary>
    /// The Global prefix puts the named mutex in the machine-wide namespace, so it spans all user
    /// sessions.
    /// </summary>
    public const string SingleInstanceMutexName = "Global\\VelvoTor_SingleInstance_Mutex";

    // API & services externes
    // Gateway part of the API addresses; VELVOTOR_GATEWAY_URL (e.g. http://127.0.0.1:5080) overrides it.
    private static string GatewayUrl =>
        System.Environment.GetEnvironmentVariable("VELVOTOR_GATEWAY_URL")?.TrimEnd('/') ?? "https://gateway.game-portal.example";
    public static string ApiLoginUrl      => GatewayUrl + "/api/auth/launcher/login";
    public static string ServersUrl       => GatewayUrl + "/api/launcher/servers";
    public const string ConnectedCountUrl = "https://gateway.game-portal.example/api/auth/get-connected";
    public const string VoteApiUrl        = "https://gateway.game-portal.example/api/vote/last-vote";
    public const string UpdateCheckUrl    = "https://cdn.game-portal.example/launcher-version.json";
    public const string UpdateDownloadBaseUrl = "https://cdn.game-portal.example/";

    // IDs serveurs exclus
    public static readonly string[] ExcludedServerIds =
    {
        "nyx",
        "nyxidle_688d26614c3fb",
    };
    public const string DiscordClientId   = "YOUR_DISCORD_CLIENT_ID";
    public const string DiscordInviteUrl  = "https://discord.gg/example";
    public const string SiteUrl           = "https://game-portal.example/";
    public const string RegisterUrl       = "https://game-portal.example/";
    public const string ForgotPasswordUrl = "https://game-portal.example/";
    public const string StorageFolderName = "VelvoTor";
    public const string ConfigFileName    = "config.json";
    public const string LogFolderName     = "Sellaro";
    public const string LogSubFolder      = "Logs";
}
