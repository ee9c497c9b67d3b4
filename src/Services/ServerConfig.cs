using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace VelvoTor.Services;

public static class ServerConfig
{
    private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// Liste des serveurs donnée par la gateway ; vide si elle est injoignable ou répond mal.
    /// </summary>
    public static async Task<List<ServerInfo>> GetServersAsync()
    {
        try
        {
            var json = await _httpClient.GetStringAsync(AppConstants.ServersUrl);
            return JsonSerializer.Deserialize<List<ServerInfo>>(json) ?? new();
        }
        catch (Exception ex)
        {
            LoggingService.Warning("Chargement des serveurs impossible: " + ex.Message);
            return new();
        }
    }

    /// <summary>
    /// Liste intégrée au launcher, utilisée hors ligne.
    /// </summary>
    public static List<ServerInfo> GetServers() => new()
    {
        new ServerInfo
        {
            Id = "sellaro",
            Name = "Sellaro",
            Site = AppConstants.SiteUrl,
            Discord = AppConstants.DiscordInviteUrl,
            UrlWindows = AppConstants.UpdateDownloadBaseUrl + "sellaro",
            IconSource = "avares://VelvoTor/Assets/sellaro.png",
            BackgroundSource = "avares://VelvoTor/Assets/sellaro.png"
        }
    };
}
