using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using VelvoTor.ViewModels;
using VelvoTor.Views;
using Xunit;

namespace VelvoTor.Tests;

/// <summary>
/// An xdg-open of the test's own, first on PATH, writes each address it is asked to open to a
/// file: Process.Start with UseShellExecute runs it on Linux.
/// </summary>
public class LinkTests
{
    private readonly string _openedFile;

    public LinkTests()
    {
        var bin = Directory.CreateTempSubdirectory("xdg-open-").FullName;
        _openedFile = Path.Combine(bin, "opened.txt");
        var script = Path.Combine(bin, "xdg-open");
        // Appends one line per call, so the line count before an action locates the address it
        // opened.
        File.WriteAllText(script, $"#!/bin/sh\nprintf '%s\\n' \"$1\" >> '{_openedFile}'\n");
        // The file is created without the execute bit, and the shell would not run it otherwise.
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Prepended so this script is found before the system's xdg-open.
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    private string[] Opened() => File.Exists(_openedFile) ? File.ReadAllLines(_openedFile) : Array.Empty<string>();

    /// <summary>Runs the action and returns the address it opened.</summary>
    private async Task<string> OpenedBy(Action action)
    {
        var before = Opened().Length;
        action();
        // The opener runs as a separate process, so its line is awaited by polling.
        await TestEnvironment.WaitUntil(() => Opened().Length > before);
        return Opened()[before];
    }

    [AvaloniaFact]
    public async Task DownloadCommandsOpenTheBoutiqueAndTheSelectedServersSiteAndDiscord()
    {
        TestEnvironment.UsePortal();
        var vm = new DownloadViewModel();
        await TestEnvironment.WaitUntil(() => !vm.IsLoading && vm.ButtonText == "INSTALLER");

        // With no server selected, the site command must open nothing; the final count of 3 checks
        // this.
        vm.SelectedServer = null;
        vm.SiteCommand.Execute().Subscribe();
        Assert.Equal("https://boutique.exemple.com", await OpenedBy(() => vm.BoutiqueCommand.Execute().Subscribe()));
        vm.SelectedServer = vm.ServerInfos[1];
        Assert.Equal("https://game-portal.example/lumiere", await OpenedBy(() => vm.SiteCommand.Execute().Subscribe()));
        Assert.Equal("https://discord.gg/example", await OpenedBy(() => vm.DiscordCommand.Execute().Subscribe()));
        Assert.Equal(3, Opened().Length);
    }

    [AvaloniaFact]
    public async Task LoginLinksOpenTheForgotPasswordAndRegisterAddresses()
    {
        var view = new LoginView { DataContext = new LoginViewModel() };
        view.Show();

        Assert.Equal(AppConstants.ForgotPasswordUrl, await OpenedBy(() => Press(view, "Mot de passe oublié ?")));
        Assert.Equal(AppConstants.RegisterUrl, await OpenedBy(() => Press(view, "Créer un compte")));
        view.Close();
    }

    private static void Press(Window view, string linkText)
    {
        var link = view.GetLogicalDescendants().OfType<TextBlock>().Single(t => t.Text == linkText);
        // A left-button press is raised straight on the link's TextBlock, without any layout
        // hit-testing.
        link.RaiseEvent(new PointerPressedEventArgs(link, new Pointer(Pointer.GetNextFreeId(), PointerType.Mouse, true), view,
            default, 0, new PointerPointProperties(RawInputModifiers.LeftMouseButton, PointerUpdateKind.LeftButtonPressed), KeyModifiers.None));
    }
}
