using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using VelvoTor.Services;
using VelvoTor.ViewModels;
using Xunit;

namespace VelvoTor.Tests;

public class ServerListTests
{
    [AvaloniaFact]
    public async Task LoadsTheGatewaysServersWithoutNyxAndSelectsTheFirst()
    {
        var portal = TestEnvironment.UsePortal();
        var vm = new DownloadViewModel();
        var setOffTheUIThread = false;
        // Records whether ButtonText changed on any thread other than the UI thread.
        vm.PropertyChanged += (_, e) => setOffTheUIThread |= e.PropertyName == nameof(vm.ButtonText) && !Dispatcher.UIThread.CheckAccess();

        await TestEnvironment.WaitUntil(() => !vm.IsLoading && vm.ButtonText == "INSTALLER");

        Assert.False(setOffTheUIThread);
        Assert.Equal(new[] { "ombre", "lumiere" }, vm.ServerInfos.Select(s => s.Id));
        Assert.Same(vm.ServerInfos[0], vm.SelectedServer);
        Assert.True(vm.ShouldShowServerList);
        // The portal makes image addresses absolute on itself.
        Assert.Equal(portal + "/images/ombre.png", vm.SelectedServer!.BackgroundSource);
        Assert.NotNull(ImagePreloadService.GetCachedImage(vm.SelectedServer.BackgroundSource));
    }

    [Fact]
    public async Task FallsBackToTheBuiltInServerWhenTheGatewayIsDown()
    {
        TestEnvironment.UsePortal();
        // Set after UsePortal so that the closed port wins.
        Environment.SetEnvironmentVariable("VELVOTOR_GATEWAY_URL", $"http://127.0.0.1:{TestEnvironment.FreePort()}");
        var vm = new DownloadViewModel();

        await TestEnvironment.WaitUntil(() => !vm.IsLoading && vm.ButtonText == "INSTALLER");

        var server = Assert.Single(vm.ServerInfos);
        Assert.Equal(AppConstants.SiteUrl, server.Site);
        Assert.StartsWith(AppConstants.UpdateDownloadBaseUrl, server.UrlWindows);
        Assert.True(vm.ShouldShowLogo);
    }
}
