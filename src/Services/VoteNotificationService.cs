/*
 * On Windows, reminds a user to vote by polling a web endpoint for their last vote time and
 * showing a native toast once a 90-minute cooldown since that vote has passed. StartAsync loops:
 * it fetches the date, sleeps out the rest of the cooldown, shows the toast, then polls every two
 * minutes until the date changes. The static IsEnabled flag is read at the start of each round and
 * again after the sleep. The toast comes from a PowerShell script written to the temp folder and
 * run hidden.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Platform;

namespace VelvoTor.Services;

public static class VoteNotificationService
{
    private const int CooldownMinutes = 90;

    public static bool IsEnabled { get; set; } = true;

    public static async Task StartAsync(string username)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return;

        // This loop has no exit, so on Windows the returned task does not complete normally.
        while (true)
        {
            if (!IsEnabled)
            {
                await Task.Delay(TimeSpan.FromMinutes(5));
                continue;
            }

            DateTime? lastVote = await FetchLastVoteDateAsync(username);

            // Remaining cooldown. A vote 30 minutes ago gives 90 - 30 = 60 minutes; a vote 2 hours
            // ago gives a negative span and no wait. A failed fetch returns null, which counts as
            // no wait.
            TimeSpan wait = lastVote is null
                ? TimeSpan.Zero
                : TimeSpan.FromMinutes(CooldownMinutes) - (DateTime.UtcNow - lastVote.Value);

            if (wait > TimeSpan.Zero)
            {
                LoggingService.Info($"Vote disponible dans {wait.TotalMinutes:F0} min");
                await Task.Delay(wait);
            }

            // Checked again because the flag may have been switched off during the sleep.
            if (!IsEnabled)
                continue;

            ShowVoteNotification();
            LoggingService.Info("Notification de vote envoyée");

            // Waits for the vote date to change, so each cooldown yields one toast.
            await WaitForNewVoteAsync(username, lastVote);
        }
    }

    private static async Task WaitForNewVoteAsync(string username, DateTime? previousLastVote)
    {
        while (true)
        {
            await Task.Delay(TimeSpan.FromMinutes(2));
            var current = await FetchLastVoteDateAsync(username);
            // Any non-null date different from the earlier one counts as a new vote. If the
            // earlier fetch had failed and returned null, the first successful fetch ends the
            // wait.
            if (current is not null && current != previousLastVote)
                break;
        }
    }

    private static readonly HttpClient _client = new() { Timeout = TimeSpan.FromSeconds(10) };

    private static async Task<DateTime?> FetchLastVoteDateAsync(string username)
    {
        try
        {
            string url = $"https://gateway.sellaro.example/api/vote/last-vote?username={Uri.EscapeDataString(username)}";
            string json = await _client.GetStringAsync(url);
            using JsonDocument doc = JsonDocument.Parse(json);
            // The first name here whose value is a string that parses as a date wins. A root that
            // is not a JSON object makes TryGetProperty throw, and the catch turns that into null.
            foreach (string field in new[] { "lastVoteDate", "last_vote", "lastVote", "date" })
            {
                if (doc.RootElement.TryGetProperty(field, out JsonElement el) &&
                    el.ValueKind == JsonValueKind.String &&
                    DateTime.TryParse(el.GetString(), out DateTime dt))
                {
                    // Text without an offset parses with unspecified kind, which ToUniversalTime
                    // treats as local time.
                    return dt.ToUniversalTime();
                }
            }
        }
        catch (Exception ex)
        {
            LoggingService.Warning($"Fetch lastVote échoué: {ex.Message}");
        }
        return null;
    }

    private static string GetLogoTempPath()
    {
        string tmp = Path.Combine(Path.GetTempPath(), "sellaro_logo.png");
        // The asset is copied only once; a file already at that path is reused as it is.
        if (!File.Exists(tmp))
        {
            using var src = AssetLoader.Open(new Uri("avares://VelvoTor/Assets/sellaro.png"));
            using var dest = File.Create(tmp);
            src.CopyTo(dest);
        }
        return tmp;
    }

    private static void ShowVoteNotification()
    {
        try
        {
            string logoPath = GetLogoTempPath();
            // Escaping makes the path valid inside the XML attribute. Turning apostrophes into
            // &apos; also stops a path from closing the single-quoted PowerShell string around the
            // XML.
            string logoUri = "file:///" + SecurityElement.Escape(logoPath.Replace("\\", "/"));

            const string launchUri = "https://sellaro.example/profil?tab=vote";

            // PowerShell script pour notification Windows native
            string ps = $@"$aumid = 'SellaroLauncher'
$regPath = ""HKCU:\Software\Classes\AppUserModelId\$aumid""
if (-not (Test-Path $regPath)) {{
    New-Item -Path $regPath -Force | Out-Null
    Set-ItemProperty -Path $regPath -Name ""DisplayName"" -Value ""Sellaro Launcher""
}}
[Windows.UI.Notifications.ToastNotificationManager, Windows.UI.Notifications, ContentType = WindowsRuntime] | Out-Null
[Windows.Data.Xml.Dom.XmlDocument, Windows.Data.Xml.Dom.XmlDocument, ContentType = WindowsRuntime] | Out-Null
$xml = [Windows.Data.Xml.Dom.XmlDocument]::new()
$xml.LoadXml('<toast launch=""{launchUri}""><visual><binding template=""ToastGeneric""><image placement=""appLogoOverride"" hint-crop=""circle"" src=""{logoUri}""/><text>Tu peux voter !</text><text>Le cooldown est termine - soutiens le serveur Sellaro !</text></binding></visual><actions><action content=""Voter maintenant"" arguments=""{launchUri}"" activationType=""protocol""/></actions></toast>')
[Windows.UI.Notifications.ToastNotificationManager]::CreateToastNotifier($aumid).Show([Windows.UI.Notifications.ToastNotification]::new($xml))";

            // The script registers an app ID under the current user's registry key if it is
            // absent, so the notifier will accept it, and loads the WinRT notification types
            // before showing the toast. The same file is overwritten on every toast.
            string tmp = Path.Combine(Path.GetTempPath(), "sellaro_vote_toast.ps1");
            File.WriteAllText(tmp, ps, Encoding.UTF8);

            // The process is disposed without waiting for it, so failures inside PowerShell go
            // unseen; the catch covers only writing the script and starting the process.
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = $"-WindowStyle Hidden -NonInteractive -ExecutionPolicy Bypass -File \"{tmp}\"",
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }
        catch (Exception ex)
        {
            LoggingService.Warning($"Impossible d'afficher la notification de vote: {ex.Message}");
        }
    }
}
