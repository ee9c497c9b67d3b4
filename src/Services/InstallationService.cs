using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Thrift;
using Thrift.Processor;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;
using Thrift.Transport.Server;
using VelvoTor.Services.Thrift;

namespace VelvoTor.Services;

/// <summary>
/// Installe, vérifie, répare et lance le client de jeu d'un serveur. La progression sort en
/// (pourcentage, étape, détails), avec les étapes que DownloadViewModel connaît.
/// </summary>
public static class InstallationService
{
    public class InstallResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = "";
        public List<string> MissingFiles { get; set; } = new();
        public List<string> CorruptedFiles { get; set; } = new();
    }

    private class ProgressReporter : FileVerificationService.IVerificationProgress
    {
        private readonly Action<int, string, string>? _progress;

        public ProgressReporter(Action<int, string, string>? progress)
        {
            _progress = progress;
        }

        public void Report(int percentage, string stage, string currentFile) => _progress?.Invoke(percentage, stage, currentFile);
    }

    private const string GameExecutable = "Dofus.exe";

    private static readonly object _zaapLock = new();
    private static ZaapService? _zaapService;
    private static int _zaapPort;
    private static int _instanceCounter;

    /// <summary>
    /// Dossier d'installation d'un serveur : ApplicationData/VelvoTor/{Id}.
    /// </summary>
    public static string GetInstallPath(ServerInfo server) => Path.Combine(StorageService.DataFolder, server.Id);

    public static bool IsServerInstalled(ServerInfo server) =>
        File.Exists(Path.Combine(GetInstallPath(server), GameExecutable));

    /// <summary>
    /// Installe le client dans installPath (null : le dossier du serveur).
    /// </summary>
    public static Task<InstallResult> InstallServerAsync(ServerInfo server, string? installPath, Action<int, string, string>? progress)
    {
        installPath ??= GetInstallPath(server);
        Directory.CreateDirectory(installPath);
        return VerifyAndRepairAsync(server, installPath, progress);
    }

    /// <summary>
    /// Vérifie un client installé, répare ce qui a échoué et supprime les fichiers obsolètes.
    /// </summary>
    public static Task<InstallResult> UpdateServerAsync(ServerInfo server, string? installPath, Action<int, string, string>? progress) =>
        VerifyAndRepairAsync(server, installPath ?? GetInstallPath(server), progress);

    private static async Task<InstallResult> VerifyAndRepairAsync(ServerInfo server, string installPath, Action<int, string, string>? progress)
    {
        try
        {
            var reporter = new ProgressReporter(progress);
            var verification = await FileVerificationService.VerifyServerFilesAsync(server, installPath, reporter);
            if (verification.Success)
            {
                progress?.Invoke(100, "uptodate", $"{verification.VerifiedFiles} fichiers vérifiés");
                return new InstallResult { Success = true, Message = "Le client est à jour" };
            }

            LoggingService.Info($"{server.Name}: {verification.MissingFiles.Count} manquants, {verification.CorruptedFiles.Count} corrompus");
            await IndividualFileDownloaderService.DownloadMissingFilesAsync(
                server, installPath, verification.MissingFiles, verification.CorruptedFiles, reporter);

            progress?.Invoke(0, "finalcheck", "Vérification finale");
            verification = await FileVerificationService.VerifyServerFilesAsync(server, installPath, reporter);
            var result = new InstallResult
            {
                Success = verification.Success,
                Message = verification.Success
                    ? "Client installé et vérifié"
                    : $"{verification.MissingFiles.Count + verification.CorruptedFiles.Count} fichiers n'ont pas pu être réparés",
                MissingFiles = verification.MissingFiles,
                CorruptedFiles = verification.CorruptedFiles
            };
            if (result.Success)
                progress?.Invoke(100, "completed", result.Message);
            else
                LoggingService.Warning($"{server.Name}: {result.Message}");
            return result;
        }
        catch (Exception ex)
        {
            LoggingService.Error($"Installation/vérification de {server.Name} échouée", ex);
            return new InstallResult { Success = false, Message = $"Erreur: {ex.Message}" };
        }
    }

    /// <summary>
    /// Demande le checksum2.ch du serveur et journalise s'il répond, et en combien de temps.
    /// </summary>
    public static async Task DiagnoseServerConnectivityAsync(ServerInfo server)
    {
        var url = server.UrlWindows.TrimEnd('/') + "/checksum2.ch";
        var stopwatch = Stopwatch.StartNew();
        try
        {
            using var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
            LoggingService.Info($"Diagnostic {url}: {(int)response.StatusCode} en {stopwatch.ElapsedMilliseconds} ms");
        }
        catch (Exception ex)
        {
            LoggingService.Warning($"Diagnostic {url}: injoignable après {stopwatch.ElapsedMilliseconds} ms ({ex.Message})");
        }
    }

    /// <summary>
    /// Démarre le serveur Zaap (une fois), puis Dofus.exe depuis le dossier du serveur.
    /// </summary>
    public static Task<bool> LaunchGameAsync(ServerInfo server, Action<int, string, string>? progress)
    {
        try
        {
            progress?.Invoke(60, "zaap", "Démarrage du serveur Zaap...");
            var zaap = EnsureZaapServer();

            var hash = Guid.NewGuid().ToString("N");
            zaap.RegisterLaunch(hash);
            var instanceId = Interlocked.Increment(ref _instanceCounter);

            progress?.Invoke(80, "launching", "Démarrage de Dofus...");
            var installPath = GetInstallPath(server);
            var startInfo = new ProcessStartInfo(Path.Combine(installPath, GameExecutable))
            {
                WorkingDirectory = installPath,
                UseShellExecute = false
            };
            var values = new (string Env, string Arg, string Value)[]
            {
                ("ZAAP_PORT", "port", _zaapPort.ToString()),
                ("ZAAP_GAME", "gameName", "dofus"),
                ("ZAAP_RELEASE", "gameRelease", "main"),
                ("ZAAP_INSTANCE_ID", "instanceId", instanceId.ToString()),
                ("ZAAP_HASH", "hash", hash),
                ("ZAAP_CAN_AUTH", "canLogin", "true"),
            };
            foreach (var (env, arg, value) in values)
            {
                startInfo.Environment[env] = value;
                startInfo.ArgumentList.Add($"--{arg}={value}");
            }
            startInfo.Environment["ZAAP_LOGS_PATH"] = LoggingService.LogFolder;

            using var process = Process.Start(startInfo);
            if (process == null)
                throw new InvalidOperationException("Process.Start n'a démarré aucun processus");
            LoggingService.Info($"Dofus lancé pour {server.Name} (pid {process.Id}, port Zaap {_zaapPort})");
            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            LoggingService.Error($"Lancement de Dofus pour {server.Name} impossible", ex);
            return Task.FromResult(false);
        }
    }

    private static ZaapService EnsureZaapServer()
    {
        lock (_zaapLock)
        {
            if (_zaapService != null)
                return _zaapService;

            var service = new ZaapService();
            var transport = new TServerSocketTransport(new TcpListener(IPAddress.Loopback, 0), new TConfiguration());
            transport.Listen();
            var server = new TThreadPoolAsyncServer(
                new TSingletonProcessorFactory(new ZaapProcessor(service)),
                transport,
                new TBufferedTransport.Factory(),
                new TBinaryProtocol.Factory());
            _ = Task.Run(() => server.ServeAsync(CancellationToken.None));

            _zaapPort = transport.GetPort();
            LoggingService.Info($"Serveur Zaap à l'écoute sur 127.0.0.1:{_zaapPort}");
            return _zaapService = service;
        }
    }
}
