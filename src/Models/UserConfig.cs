using System.Text.Json.Serialization;

namespace VelvoTor.Models;

/// <summary>
/// Connexion sauvegardée entre deux lancements.
/// </summary>
public class UserConfig
{
    [JsonPropertyName("username")]
    public string Username { get; set; } = "";

    [JsonPropertyName("token")]
    public string Token { get; set; } = "";
}
