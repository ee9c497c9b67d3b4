using System.Net;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using AvaloniaWebView;
using Thrift;
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Protocol.Utilities;
using Thrift.Transport;
using Thrift.Transport.Client;
using VelvoTor.Models;
using VelvoTor.Services;
using VelvoTor.Services.Thrift;
using VelvoTor.ViewModels;
using VelvoTor.Views;
using Xunit;

namespace VelvoTor.Tests;

public class ZaapTests
{
    private const string Token = "saved-token-0123";

    /// <summary>Installs the stand-in's client for a server of its own, then launches it.</summary>
    private static async Task<(bool Launched, List<string> Stages, string GameLog)> InstallAndLaunchAsync()
    {
        TestEnvironment.UsePortal();
        StorageService.Save(new UserConfig { Username = "joueur", Token = Token });
        var server = (await ServerConfig.GetServersAsync())[0];
        server.Id = "zaap-test";
        Assert.True((await InstallationService.InstallServerAsync(server, null, null)).Success);
        var game = Path.Combine(InstallationService.GetInstallPath(server), "Dofus.exe");
        // The downloaded file has no execute bit, and without it the game cannot start on Linux.
        File.SetUnixFileMode(game, File.GetUnixFileMode(game) | UnixFileMode.UserExecute);

        var gameLog = Path.Combine(LoggingService.LogFolder, "dofus.log");
        // Removing the old log makes the wait below see only this launch's output.
        File.Delete(gameLog);
        var stages = new List<string>();
        var launched = await InstallationService.LaunchGameAsync(server, (_, stage, _) => stages.Add(stage));
        // The game writes its token line only after fetching it through Zaap, so the launch call
        // returning is not enough.
        await TestEnvironment.WaitUntil(() => File.Exists(gameLog) && File.ReadAllText(gameLog).Contains("token:"));
        return (launched, stages, File.ReadAllText(gameLog));
    }

    private static int ServedPort()
    {
        var log = File.ReadAllText(Directory.GetFiles(LoggingService.LogFolder, "launcher_*.log").Single());
        // Takes the last match, the port of the most recent Zaap server in the single launcher
        // log.
        return int.Parse(Regex.Matches(log, @"Serveur Zaap à l'écoute sur 127\.0\.0\.1:(\d+)")[^1].Groups[1].Value);
    }

    /// <summary>Calls a method with string and i32 arguments; returns field 0 or field 1's ErrorCode.</summary>
    private static async Task<(string? Value, ErrorCode? Error)> CallAsync(string method, params object[] args)
    {
        using var transport = new TBufferedTransport(new TSocketTransport(IPAddress.Loopback, ServedPort(), new TConfiguration()));
        var ct = CancellationToken.None;
        await transport.OpenAsync(ct);
        using var protocol = new TBinaryProtocol(transport);

        // Sequence id 7 is checked against the reply below.
        await protocol.WriteMessageBeginAsync(new TMessage(method, TMessageType.Call, 7), ct);
        await protocol.WriteStructBeginAsync(new TStruct(method + "_args"), ct);
        short id = 1;
        foreach (var arg in args)
        {
            // Argument field ids start at 1 in call order. Strings and OverlayPosition structs are
            // written as such, and anything else is cast to int.
            await protocol.WriteFieldBeginAsync(new TField("", arg switch { string => TType.String, OverlayPosition => TType.Struct, _ => TType.I32 }, id++), ct);
            if (arg is string text)
                await protocol.WriteStringAsync(text, ct);
            else if (arg is OverlayPosition pos)
                await WritePositionAsync(protocol, pos, ct);
            else
                await protocol.WriteI32Async((int)arg, ct);
            await protocol.WriteFieldEndAsync(ct);
        }
        await protocol.WriteFieldStopAsync(ct);
        await protocol.WriteStructEndAsync(ct);
        await protocol.WriteMessageEndAsync(ct);
        // The buffered transport sends nothing until it is flushed.
        await transport.FlushAsync(ct);

        var reply = await protocol.ReadMessageBeginAsync(ct);
        Assert.Equal(TMessageType.Reply, reply.Type);
        Assert.Equal(7, reply.SeqID);
        string? value = null;
        ErrorCode? error = null;
        await protocol.ReadStructBeginAsync(ct);
        // Field 0 holds the success value, read as "True"/"False" when it is a bool. Any other
        // field is taken as an exception struct whose field 1 is the ErrorCode, and the rest are
        // skipped.
        for (var field = await protocol.ReadFieldBeginAsync(ct); field.Type != TType.Stop; field = await protocol.ReadFieldBeginAsync(ct))
        {
            if (field.ID == 0)
            {
                value = field.Type == TType.Bool ? (await protocol.ReadBoolAsync(ct)).ToString() : await protocol.ReadStringAsync(ct);
                continue;
            }
            await protocol.ReadStructBeginAsync(ct);
            for (var inner = await protocol.ReadFieldBeginAsync(ct); inner.Type != TType.Stop; inner = await protocol.ReadFieldBeginAsync(ct))
            {
                if (inner.ID == 1)
                    error = (ErrorCode)await protocol.ReadI32Async(ct);
                else
                    await TProtocolUtil.SkipAsync(protocol, inner.Type, ct);
            }
        }
        return (value, error);
    }

    private static async Task WritePositionAsync(TProtocol protocol, OverlayPosition pos, CancellationToken ct)
    {
        await protocol.WriteStructBeginAsync(new TStruct("OverlayPosition"), ct);
        short id = 1;
        // Struct fields 1 to 4 are PosX, PosY, Width and Height, in that order.
        foreach (var value in new[] { pos.PosX, pos.PosY, pos.Width, pos.Height })
        {
            await protocol.WriteFieldBeginAsync(new TField("", TType.I32, id++), ct);
            await protocol.WriteI32Async(value, ct);
            await protocol.WriteFieldEndAsync(ct);
        }
        await protocol.WriteFieldStopAsync(ct);
        await protocol.WriteStructEndAsync(ct);
    }

    [Fact]
    public async Task LaunchedGameGetsTheSavedTokenThroughZaap()
    {
        var (launched, stages, gameLog) = await InstallAndLaunchAsync();

        Assert.True(launched);
        // The Zaap server starts before the game, as its first stage.
        Assert.Equal("zaap", stages[0]);
        Assert.Matches(@"session: [0-9a-f]{32}", gameLog);
        Assert.Contains("user: {\"username\":\"joueur\"}", gameLog);
        Assert.Contains($"token: {Token}", gameLog);
    }

    [AvaloniaFact]
    public async Task LaunchStartsTheVerifiedServerWhenAnotherIsSelectedMeanwhile()
    {
        TestEnvironment.UsePortal();
        var vm = new DownloadViewModel();
        await TestEnvironment.WaitUntil(() => !vm.IsLoading && vm.ButtonText == "INSTALLER");
        var (ombre, lumiere) = (vm.ServerInfos[0], vm.ServerInfos[1]);
        Assert.True((await InstallationService.InstallServerAsync(ombre, null, null)).Success);
        var game = Path.Combine(InstallationService.GetInstallPath(ombre), "Dofus.exe");
        File.SetUnixFileMode(game, File.GetUnixFileMode(game) | UnixFileMode.UserExecute);
        try
        {
            vm.SelectServerCommand.Execute(ombre).Subscribe();
            await TestEnvironment.WaitUntil(() => vm.ButtonText == "LANCER LE JEU");
            // Switches to the uninstalled server during verification; the launch must still start
            // the server it verified.
            vm.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(vm.ButtonText) && vm.ButtonText == "VÉRIFICATION...")
                    vm.SelectedServer = lumiere;
            };

            vm.InstallCommand.Execute().Subscribe();

            await TestEnvironment.WaitUntil(() => vm.ButtonText is "JEU LANCÉ" or "ERREUR LANCEMENT");
            Assert.Equal("JEU LANCÉ", vm.ButtonText);
        }
        finally
        {
            // Removes the install so that the other tests still find the first server not
            // installed and waiting on "INSTALLER".
            Directory.Delete(InstallationService.GetInstallPath(ombre), true);
        }
    }

    [Fact]
    public async Task ZaapCallsAnswerWithTheContractsErrorCodes()
    {
        await InstallAndLaunchAsync();

        // A wrong launch hash and an unknown session both fail with AUTH_FAILED.
        Assert.Equal(ErrorCode.AUTH_FAILED, (await CallAsync("connect", "dofus", "main", 1, "not-a-launch-hash")).Error);
        Assert.Equal(ErrorCode.AUTH_FAILED, (await CallAsync("auth_getGameToken", "unknown-session", 1)).Error);
        Assert.Equal(ErrorCode.SETTINGS_KEY_NOT_FOUND, (await CallAsync("settings_get", "s", "missing.key")).Error);

        Assert.Null((await CallAsync("settings_set", "s", "language", "fr")).Error);
        Assert.Equal(("fr", (ErrorCode?)null), await CallAsync("settings_get", "s", "language"));

        // Without a saved login, userInfo_get answers USER_INFO_UNAVAILABLE.
        StorageService.Delete();
        Assert.Equal(ErrorCode.USER_INFO_UNAVAILABLE, (await CallAsync("userInfo_get", "s")).Error);
    }

    [AvaloniaFact]
    public async Task OpenOverlayAndPayArticleOpenABrowserWindowAtTheGivenPosition()
    {
        var (_, _, gameLog) = await InstallAndLaunchAsync();
        var session = Regex.Match(gameLog, @"session: ([0-9a-f]{32})").Groups[1].Value;
        var opened = new List<BrowserWindow>();
        // Disposing the registration at the end stops later windows from being collected.
        using var _ = Window.WindowOpenedEvent.AddClassHandler<BrowserWindow>((window, _) => opened.Add(window));

        var overlay = new OverlayPosition { PosX = 40, PosY = 60, Width = 900, Height = 600 };
        Assert.Equal(("True", (ErrorCode?)null), await CallAsync("openOverlay", session, "https://game-portal.example/news", overlay));
        var shop = new OverlayPosition { PosX = 120, PosY = 80, Width = 1000, Height = 700 };
        Assert.Equal(("True", (ErrorCode?)null), await CallAsync("payArticle", session, "shop-key", 42, shop));

        Assert.Equal(2, opened.Count);
        Assert.Equal(new PixelPoint(40, 60), opened[0].Position);
        Assert.Equal(new Uri("https://game-portal.example/news"), opened[0].FindControl<WebView>("WebView")!.Url);
        Assert.Equal(new PixelPoint(120, 80), opened[1].Position);
        // payArticle opens the boutique address; the article key and the 42 do not change it.
        Assert.Equal(new Uri("https://boutique.exemple.com"), opened[1].FindControl<WebView>("WebView")!.Url);
        opened.ForEach(window => window.Close());
    }

    [Fact]
    public async Task LaunchFailsWhenTheClientCannotStart()
    {
        var server = new ServerInfo { Id = "not-installed", Name = "Absent" };

        // Nothing is installed for this id, and the launch reports false rather than throwing.
        Assert.False(await InstallationService.LaunchGameAsync(server, null));
    }
}
