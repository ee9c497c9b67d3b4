using System.Text.Json.Serialization;

namespace VelvoTor.Models;

public class ServerInfo
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("site")]
    public string Site { get; set; } = "";

    [JsonPropertyName("discord")]
    public string Discord { get; set; } = "";

    [JsonPropertyName("urlWindows")]
    public string UrlWindows { get; set; } = "";

    [JsonPropertyName("iconSource")]
    public string IconSource { get; set; } = "";

    [JsonPropertyName("backgroundSource")]
    public string BackgroundSource { get; set; } = "";
}
