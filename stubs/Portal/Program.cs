// Stand-in for the game portal's gateway and file server, which can't be had here. It answers the
// launcher's login against data/accounts.json, its server list from data/servers.json (addresses
// made absolute on this server), the server images, and the game client files of data/client with
// their checksum2.ch computed from that folder.
using System.IO.Hashing;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;

var dataPath = Path.Combine(AppContext.BaseDirectory, "data");
var clientPath = Path.Combine(dataPath, "client");

var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/api/auth/launcher/login", (Account login) =>
{
    var accounts = JsonSerializer.Deserialize<List<Account>>(
        File.ReadAllText(Path.Combine(dataPath, "accounts.json")), JsonSerializerOptions.Web)!;
    if (!accounts.Any(a => a.Username == login.Username && a.Password == login.Password))
        return Results.Json(new { success = false, message = "Identifiants incorrects" }, statusCode: 401);

    var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
    return Results.Json(new { success = true, token, username = login.Username });
});

app.MapGet("/api/launcher/servers", (HttpRequest request) =>
{
    var baseUrl = $"{request.Scheme}://{request.Host}";
    var servers = JsonNode.Parse(File.ReadAllText(Path.Combine(dataPath, "servers.json")))!.AsArray();
    foreach (var server in servers)
        foreach (var key in new[] { "urlWindows", "iconSource", "backgroundSource" })
            server![key] = baseUrl + (string)server[key]!;
    return Results.Text(servers.ToJsonString(), "application/json");
});

// VERSION line, then relative/path=xxh64=size for each client file
app.MapGet("/client/checksum2.ch", () =>
{
    var lines = new List<string> { "VERSION=1" };
    foreach (var file in Directory.GetFiles(clientPath, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
    {
        var bytes = File.ReadAllBytes(file);
        lines.Add($"{Path.GetRelativePath(clientPath, file).Replace('\\', '/')}={XxHash64.HashToUInt64(bytes):x16}={bytes.Length}");
    }
    return Results.Text(string.Join('\n', lines) + "\n");
});

app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(clientPath),
    RequestPath = "/client",
    ServeUnknownFileTypes = true
});
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(dataPath, "images")),
    RequestPath = "/images"
});

app.Run();

record Account(string Username, string Password);
