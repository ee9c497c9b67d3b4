using System.Reactive.Linq;
using VelvoTor.Models;
using VelvoTor.Services;
using VelvoTor.ViewModels;
using Xunit;

namespace VelvoTor.Tests;

public class LoginTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test starts at the portal with no saved login,
    /// even after one that redirected the gateway.
    /// </summary>
    public LoginTests()
    {
        TestEnvironment.UsePortal();
        StorageService.Delete();
    }

    [Fact]
    public async Task RightPasswordSavesTheLoginAndRaisesLoginSucceeded()
    {
        var vm = new LoginViewModel { Username = "joueur", Password = "motdepasse" };
        var succeeded = false;
        vm.LoginSucceeded += () => succeeded = true;

        await vm.LoginCommand.Execute();

        Assert.True(succeeded);
        Assert.Equal("", vm.ErrorMessage);
        var saved = StorageService.Load();
        Assert.NotNull(saved);
        Assert.Equal("joueur", saved!.Username);
        // The portal's token is 32 random bytes, which gives 64 lowercase hex digits.
        Assert.Matches("^[0-9a-f]{64}$", saved.Token);
    }

    [Fact]
    public async Task WrongPasswordShowsTheServersMessage()
    {
        var vm = new LoginViewModel { Username = "joueur", Password = "faux" };
        vm.LoginSucceeded += () => Assert.Fail("login must not succeed");

        await vm.LoginCommand.Execute();

        // The text comes from the body of the portal's 401 reply.
        Assert.Equal("Identifiants incorrects", vm.ErrorMessage);
        Assert.Null(StorageService.Load());
    }

    [Fact]
    public async Task EmptyFieldSendsNothing()
    {
        // A request would come back as the portal's "Identifiants incorrects"
        var vm = new LoginViewModel { Username = "joueur", Password = "" };

        await vm.LoginCommand.Execute();

        Assert.Equal("Veuillez remplir tous les champs.", vm.ErrorMessage);
        Assert.Null(StorageService.Load());
    }

    [Fact]
    public async Task UnreachableGatewayShowsThatTheServerCannotBeReached()
    {
        Environment.SetEnvironmentVariable("VELVOTOR_GATEWAY_URL", $"http://127.0.0.1:{TestEnvironment.FreePort()}");
        var vm = new LoginViewModel { Username = "joueur", Password = "motdepasse" };

        await vm.LoginCommand.Execute();

        Assert.Contains("Impossible de joindre le serveur", vm.ErrorMessage);
        Assert.Null(StorageService.Load());
    }

    [Fact]
    public async Task LogoutRemovesTheSavedLogin()
    {
        // Only a saved login is needed; logout must delete it.
        StorageService.Save(new UserConfig { Username = "joueur", Token = "abc" });
        var vm = new DownloadViewModel();

        await vm.LogoutCommand.Execute();

        Assert.Null(StorageService.Load());
    }
}
