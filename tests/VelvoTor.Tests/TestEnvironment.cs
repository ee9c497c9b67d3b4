using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestApplication(typeof(VelvoTor.Tests.TestEnvironment))]

namespace VelvoTor.Tests;

/// <summary>
/// A temporary home for the launcher's files, and stubs/Portal served in-process; the launcher
/// reaches it through VELVOTOR_GATEWAY_URL.
/// </summary>
public static class TestEnvironment
{
    /// <summary>
    /// The portal is started once, on first use, and shared by every test.
    /// </summary>
    private static readonly Lazy<string> _portal = new(StartPortal);

    public static string PortalUrl => _portal.Value;

    /// <summary>The stand-in's own client files, copied beside the tests.</summary>
    public static string ClientFiles => Path.Combine(AppContext.BaseDirectory, "data", "client");

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Application>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>Points the gateway at the portal stand-in and returns its address.</summary>
    public static string UsePortal()
    {
        Environment.SetEnvironmentVariable("VELVOTOR_GATEWAY_URL", PortalUrl);
        return PortalUrl;
    }

    /// <summary>
    /// The OS picks a free port; it is released on return, so nothing holds it afterwards.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static async Task WaitUntil(Func<bool> condition, int seconds = 20)
    {
        // Polls every 50 ms and throws once the deadline has passed.
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException("condition not met in time");
            await Task.Delay(50);
        }
    }

    /// <summary>Runs before any test: the launcher's files never go to the real home.</summary>
    [ModuleInitializer]
    internal static void UseTemporaryHome()
    {
        var home = Directory.CreateTempSubdirectory("velvotor-tests-").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
    }

    private static string StartPortal()
    {
        var url = $"http://127.0.0.1:{FreePort()}";
        var entryPoint = Assembly.Load("Portal").EntryPoint!;
        // Run blocks, so it runs on its own thread, marked background so it does not keep the test
        // process alive.
        new Thread(() => entryPoint.Invoke(null, new object[] { new[] { "--urls", url } })) { IsBackground = true }.Start();

        using var client = new HttpClient();
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            try
            {
                // A refused connection surfaces from .Result as an AggregateException. It is
                // retried until the 30-second deadline, then let through.
                if (client.GetAsync(url + "/api/launcher/servers").Result.IsSuccessStatusCode)
                    return url;
            }
            catch (AggregateException) when (DateTime.UtcNow < deadline)
            {
            }
            Thread.Sleep(100);
        }
    }
}
