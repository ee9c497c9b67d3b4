/*
 * Drives the launcher's main screen. At construction it loads the server list, drops excluded ids,
 * preloads images and selects the first server while a loading screen steps from 30 to 90. It uses
 * the remote list first and the local config when that list is empty or any step throws. The
 * action button's text doubles as state: UpdateButtonTextAsync sets it from the installed check,
 * and OnInstallAsync reads it back to choose between verify-and-launch and diagnose-and-install.
 * Both flows pass InstallationService progress callbacks through two stage-to-text maps into the
 * bound texts and Progress, mirror stages to App.DiscordPresence, and pause a few seconds before
 * resetting the button.
 */
using Avalonia.Controls;
using ReactiveUI;
using System.Threading.Tasks;
using System;
using System.Reactive;
using System.Collections.ObjectModel;
using VelvoTor.Services;
using System.Linq;
using VelvoTor.Views;
using VelvoTor.Models;

namespace VelvoTor.ViewModels;

public class DownloadViewModel : ReactiveObject
{
    /// <summary>
    /// Filled only by InitializeAsync, which clears it first. The view-choice flags below read its
    /// Count, but the collection does not raise their notifications itself.
    /// </summary>
    public ObservableCollection<ServerInfo> ServerInfos { get; } = new();
    
    private double _progress;
    /// <summary>
    /// Percentage for the progress bar. It is set from each callback's percentage, fixed at 50 just
    /// before launch, and reset to 0 once a flow finishes.
    /// </summary>
    public double Progress
    {
        get => _progress;
        set => this.RaiseAndSetIfChanged(ref _progress, value);
    }
    
    private string _statusMessage = "En attente...";
    public string StatusMessage
    {
        get => _statusMessage;
        set => this.RaiseAndSetIfChanged(ref _statusMessage, value);
    }
    
    private string _progressInfo = "";
    public string ProgressInfo
    {
        get => _progressInfo;
        set => this.RaiseAndSetIfChanged(ref _progressInfo, value);
    }
    
    // Loading screen properties
    private bool _isLoading = true;
    /// <summary>
    /// Starts true, so the loading screen shows from construction. InitializeAsync sets it false on
    /// both its normal and fallback paths, after a 500 ms pause.
    /// </summary>
    public bool IsLoading
    {
        get => _isLoading;
        set => this.RaiseAndSetIfChanged(ref _isLoading, value);
    }
    
    private string _loadingStatusMessage = "Initialisation...";
    public string LoadingStatusMessage
    {
        get => _loadingStatusMessage;
        set => this.RaiseAndSetIfChanged(ref _loadingStatusMessage, value);
    }
    
    private string _loadingDetailsMessage = "Préparation du chargement";
    public string LoadingDetailsMessage
    {
        get => _loadingDetailsMessage;
        set => this.RaiseAndSetIfChanged(ref _loadingDetailsMessage, value);
    }
    
    private double _loadingProgress = 0;
    /// <summary>
    /// InitializeAsync steps this to 30, 70 and 90. It never reaches 100, because the loading
    /// screen is hidden instead.
    /// </summary>
    public double LoadingProgress
    {
        get => _loadingProgress;
        set => this.RaiseAndSetIfChanged(ref _loadingProgress, value);
    }
    
    private ServerInfo? _selectedServer;
    /// <summary>
    /// Set to the first listed server at load, or null when the list is empty, and afterwards by
    /// SelectServerCommand. The link commands and both install flows read it, and a null value
    /// makes the button ask for a server.
    /// </summary>
    public ServerInfo? SelectedServer
    {
        get => _selectedServer;
        set => this.RaiseAndSetIfChanged(ref _selectedServer, value);
    }
    
    // Determines which view to show based on server count
    public bool ShouldShowLogo => ServerInfos.Count == 1;
    /// <summary>
    /// Both flags are computed rather than backed by fields, so InitializeAsync raises their change
    /// notifications by hand after filling ServerInfos. With 1 server only the logo shows, with 3
    /// only the list shows, and with 0 neither shows.
    /// </summary>
    public bool ShouldShowServerList => ServerInfos.Count > 1;
    
    // Account menu state
    private bool _isAccountMenuVisible = false;
    /// <summary>
    /// Toggled only by AccountCommand.
    /// </summary>
    public bool IsAccountMenuVisible
    {
        get => _isAccountMenuVisible;
        set => this.RaiseAndSetIfChanged(ref _isAccountMenuVisible, value);
    }
    
    // Current theme colors
    public string MainBackgroundColor => "#1b1b1f";
    /// <summary>
    /// These are fixed strings with no setter and no change notification, so bindings never see
    /// them change. Changing a colour means editing the value here.
    /// </summary>
    public string SidebarBackgroundColor => "#26262c";
    public string BorderColor => "#444";
    public string TextPrimaryColor => "White";
    public string TextSecondaryColor => "#bbb";
    public string CardBackgroundColor => "#1b1b1f";
    public string HoverBackgroundColor => "#32323b";
    public string ButtonBackgroundColor => "#32323b";
    public string ButtonHoverColor => "#464652";
    public string OverlayStartColor => "#1b1b1fe0";
    public string OverlayMiddleColor => "#26262cb0";
    public string OverlayEndColor => "#1b1b1fe0";
    
    /// <summary>
    /// Starts with the checking text until UpdateButtonTextAsync replaces it. OnInstallAsync
    /// compares this text to pick its branch, so rewording the launch text would send installed
    /// servers down the install path.
    /// </summary>
    private string _buttonText = "VÉRIFICATION...";
    public string ButtonText
    {
        get => _buttonText;
        set => this.RaiseAndSetIfChanged(ref _buttonText, value);
    }
    
    public ReactiveCommand<Unit, Unit> InstallCommand { get; }
    public ReactiveCommand<Unit, Unit> BoutiqueCommand { get; }
    public ReactiveCommand<Unit, Unit> SiteCommand { get; }
    public ReactiveCommand<Unit, Unit> DiscordCommand { get; }
    public ReactiveCommand<Unit, Unit> AccountCommand { get; }
    public ReactiveCommand<Unit, Unit> LogoutCommand { get; }
    public ReactiveCommand<Window, Unit> MinimizeCommand { get; }
    public ReactiveCommand<Window, Unit> CloseCommand { get; }
    public ReactiveCommand<ServerInfo, Unit> SelectServerCommand { get; }
    
    /// <summary>
    /// Builds every command, then starts loading without awaiting, because a constructor cannot
    /// await. InitializeAsync handles failures in its main steps through its own catch.
    /// </summary>
    public DownloadViewModel()
    {
        // CreateFromTask keeps InstallCommand unable to execute while OnInstallAsync runs, so a
        // second click cannot start a parallel flow. Server selection returns to the command
        // before its async check finishes.
        InstallCommand = ReactiveCommand.CreateFromTask(OnInstallAsync);
        BoutiqueCommand = ReactiveCommand.Create(OnBoutique);
        SiteCommand = ReactiveCommand.Create(OnSite);
        DiscordCommand = ReactiveCommand.Create(OnDiscord);
        AccountCommand = ReactiveCommand.Create(OnAccount);
        LogoutCommand = ReactiveCommand.Create(OnLogout);
        MinimizeCommand = ReactiveCommand.Create<Window>(OnMinimize);
        CloseCommand = ReactiveCommand.Create<Window>(OnClose);
        SelectServerCommand = ReactiveCommand.Create<ServerInfo>(OnSelectServer);
        
        _ = InitializeAsync();
    }
    
    /// <summary>
    /// Runs the load sequence once. An exception in the remote fetch, filtering, image preload or
    /// later steps jumps to the catch, which rebuilds the list from the local config only and
    /// reports offline mode. Both paths end the same way: first server selected, loading screen
    /// hidden and button text refreshed.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            LoadingStatusMessage = "Chargement des serveurs...";
            LoadingProgress = 30;
            
            // Load servers from API first, fallback to local config
            var servers = await ServerConfig.GetServersAsync();
            
            // Fallback to local servers if API fails
            if (servers.Count == 0)
            {
                // An empty remote result counts as failure, so the local list replaces it. A
                // non-empty remote list is used as is and is never merged with the local one.
                servers = ServerConfig.GetServers();
            }
            
            // Filter out excluded servers
            servers = servers.Where(s => !AppConstants.ExcludedServerIds.Contains(s.Id)).ToList();
            
            LoadingStatusMessage = "Chargement en cours...";
            LoadingProgress = 70;
            
            // Preload all server images
            await ImagePreloadService.PreloadImagesAsync(servers);
            
            LoadingStatusMessage = "Redirection vers la page principale...";
            LoadingProgress = 90;
            
            // Add servers to the UI
            ServerInfos.Clear();
            // The collection is cleared and refilled item by item, so each Add raises a collection
            // change for the bound list.
            foreach (var server in servers)
            {
                ServerInfos.Add(server);
            }
            
            // Update view logic properties
            this.RaisePropertyChanged(nameof(ShouldShowLogo));
            this.RaisePropertyChanged(nameof(ShouldShowServerList));
            
            // Select the first server by default
            SelectedServer = ServerInfos.FirstOrDefault();
            
            // Small delay for smooth transition
            await Task.Delay(500);
            
            // Hide loading screen
            IsLoading = false;
            
            // Update UI with server info
            StatusMessage = "Prêt à jouer";
            ProgressInfo = "Serveur sélectionné";
            
            // Initialize button text for selected server
            await UpdateButtonTextAsync();
        }
        catch (Exception)
        {
            // Fallback to local servers
            var localServers = ServerConfig.GetServers().Where(s => !AppConstants.ExcludedServerIds.Contains(s.Id)).ToList();
            // This does the same rebuild as the normal path, but the list comes only from the
            // local config with the same exclusions applied.
            ServerInfos.Clear();
            foreach (var server in localServers)
            {
                ServerInfos.Add(server);
            }
            
            // Update view logic properties
            this.RaisePropertyChanged(nameof(ShouldShowLogo));
            this.RaisePropertyChanged(nameof(ShouldShowServerList));
            
            // Select the first server by default
            SelectedServer = ServerInfos.FirstOrDefault();
            
            // Small delay for smooth transition
            await Task.Delay(500);
            
            // Hide loading screen
            IsLoading = false;
            
            // Update UI
            StatusMessage = "Mode hors ligne";
            ProgressInfo = "Erreur de chargement";
            
            // Initialize button text for selected server
            await UpdateButtonTextAsync();
        }
    }
    
    /// <summary>
    /// Derives the button text from SelectedServer: null gives the select-a-server text, otherwise
    /// the installed check picks launch or install. It is called at the end of loading and on each
    /// server selection.
    /// </summary>
    private async Task UpdateButtonTextAsync()
    {
        if (SelectedServer == null)
        {
            ButtonText = "SÉLECTIONNER UN SERVEUR";
            return;
        }
        
        try
        {
            // The installed check runs off the UI thread because it may touch the disk; the button
            // text is set back on the caller's thread. If the check throws, the button falls back
            // to the "check installation" text.
            bool isReady = await Task.Run(() => InstallationService.IsServerInstalled(SelectedServer));
            ButtonText = isReady ? "LANCER LE JEU" : "INSTALLER";
        }
        catch (Exception)
        {
            ButtonText = "VÉRIFIER L'INSTALLATION";
        }
    }
    
    /// <summary>
    /// Sets the selection and detail text at once, then awaits the installed check. The button
    /// keeps its previous text until that check returns.
    /// </summary>
    private async void OnSelectServer(ServerInfo server)
    {
        SelectedServer = server;
        ProgressInfo = $"Serveur sélectionné: {server.Name}";
        await UpdateButtonTextAsync();
    }
    
    /// <summary>
    /// Runs one of two flows for the server selected at click time. When that server is installed
    /// and the button text contains LANCER, it verifies and repairs through UpdateServerAsync, then
    /// launches if nothing is left missing or corrupted. Otherwise it runs a connectivity
    /// diagnostic and a full install; this includes an installed server whose button still shows
    /// another text. Every outcome ends with a 3 or 5 second pause before the button is reset.
    /// </summary>
    private async Task OnInstallAsync()
    {
        if (SelectedServer == null)
        {
            StatusMessage = "Veuillez sélectionner un serveur.";
            return;
        }
        // The server clicked for, kept while another may be selected during the verify or install.
        var server = SelectedServer;

        // Server already installed and button says "LANCER LE JEU": verify, repair if needed, then launch
        if (InstallationService.IsServerInstalled(server) && 
            (ButtonText == "LANCER LE JEU" || ButtonText.Contains("LANCER")))
        {
            // OnProgress maps verify stages to VÉRIF and download or install stages to RÉPARATION,
            // so a repair reads differently from a fresh install. Any other stage goes to
            // GetButtonTextForStage; for example, extracting at 40% gives TRAITEMENT (40%) with
            // the status Extraction des fichiers....
            try
            {
                // Set up progress callback
                void OnProgress(int percentage, string stage, string details)
                {
                    // Every callback updates the bar first, and the three texts are rewritten each
                    // time, so the last callback's values remain on screen.
                    Progress = percentage;
                    
                    // Update button text with progress for verification and download stages
                    if (stage == "verifying" || stage == "checking")
                    {
                        ButtonText = $"VÉRIF ({percentage}%)";
                        // Update Discord RPC for installation
                        App.DiscordPresence?.SetVerifying(percentage);
                    }
                    else if (stage == "downloading" || stage == "installing")
                    {
                        ButtonText = $"RÉPARATION ({percentage}%)";
                        // Update Discord RPC for installation
                        App.DiscordPresence?.SetUpdating(server.Name);
                    }
                    else
                    {
                        ButtonText = GetButtonTextForStage(stage, percentage, details);
                    }
                    
                    // Update status message
                    StatusMessage = GetStatusForStage(stage, details);
                    
                    // Update progress info
                    ProgressInfo = details;
                }
                
                // Initial button state
                ButtonText = "VÉRIFICATION...";
                StatusMessage = "Vérification de sécurité...";
                ProgressInfo = "Contrôle d'intégrité...";
                
                // Start verification/repair process
                var result = await InstallationService.UpdateServerAsync(server, null, OnProgress);
                
                // Launch proceeds on Success, or when no file is reported missing or corrupted
                // even without Success. For example, 2 missing and 0 corrupted with Success false
                // goes to the repair message with a count of 2.
                if (result.Success || result.MissingFiles.Count + result.CorruptedFiles.Count == 0)
                {
                    ButtonText = "LANCEMENT...";
                    StatusMessage = "Lancement du jeu...";
                    ProgressInfo = "Démarrage du serveur Zaap...";
                    Progress = 50; // Set to mid-progress for launch
                    
                    // Launch the game
                    bool launched = await InstallationService.LaunchGameAsync(server, (percentage, stage, details) => {
                        Progress = percentage;
                        // Only the zaap stage gets its own texts; every other stage shows the
                        // generic launch text. All stages copy the percentage and details.
                        if (stage == "zaap")
                        {
                            ButtonText = "Liaison Client..";
                            StatusMessage = "Démarrage du serveur Zaap...";
                        }
                        else
                        {
                            ButtonText = "LANCEMENT...";
                            StatusMessage = "Lancement du jeu en cours...";
                        }
                        ProgressInfo = details;
                    });
                    
                    if (launched)
                    {
                        ButtonText = "JEU LANCÉ";
                        StatusMessage = "Jeu lancé avec serveur Zaap intégré !";
                        ProgressInfo = "Dofus en cours d'exécution";
                        Progress = 100;
                        
                        // Discord RPC - update to playing
                        App.DiscordPresence?.SetPlaying(server.Name);
                        
                        // The success text stays for 3 seconds, then the button returns to its
                        // launch state and progress to 0.
                        await Task.Delay(3000);
                        
                        ButtonText = "LANCER LE JEU";
                        StatusMessage = "Prêt à jouer";
                        ProgressInfo = "";
                        Progress = 0;
                        
                        // Discord RPC - back to idle
                        var savedData = StorageService.Load();
                        // Idle presence is restored only when stored login data exists. With
                        // nothing stored, the presence keeps the playing state.
                        if (savedData != null)
                        {
                            App.DiscordPresence?.SetLauncherIdle(savedData.Username);
                        }
                    }
                    else
                    {
                        ButtonText = "ERREUR LANCEMENT";
                        StatusMessage = "Impossible de lancer le jeu";
                        ProgressInfo = "Erreur de démarrage";
                        
                        await ErrorPopupService.ShowLaunchErrorAsync(
                            "Le jeu n'a pas pu démarrer.",
                            "Vérifiez que Dofus.exe existe et que les ports réseau ne sont pas bloqués.");
                        await Task.Delay(3000);
                        
                        ButtonText = "LANCER LE JEU";
                        StatusMessage = "Erreur de lancement";
                        ProgressInfo = "";
                        Progress = 0;
                    }
                }
                else
                {
                    // Verification failed - show repair option
                    ButtonText = "RÉPARATION REQUISE";
                    StatusMessage = "Fichiers corrompus détectés";
                    ProgressInfo = $"{result.MissingFiles.Count + result.CorruptedFiles.Count} fichiers à réparer";
                    
                    // Show error popup with verification details
                    await ErrorPopupService.ShowVerificationErrorAsync(
                        result.MissingFiles.Count,
                        result.CorruptedFiles.Count,
                        result.MissingFiles,
                        result.CorruptedFiles);
                    
                    // After this pause the button goes back to the launch text, so the next click
                    // passes the LANCER check again and reruns UpdateServerAsync, as long as the
                    // server still counts as installed.
                    await Task.Delay(3000); // Brief pause to show error
                    
                    // The server will be repaired when the button is clicked again
                    ButtonText = "LANCER LE JEU";
                    Progress = 0;
                }
            }
            catch (Exception ex)
            {
                // Any throw from verification, launch or the popups lands here. The message is
                // shown, and after 3 seconds the button returns to the launch text.
                ButtonText = "ERREUR";
                StatusMessage = "Erreur lors de la vérification/lancement";
                ProgressInfo = ex.Message;
                
                await ErrorPopupService.ShowInstallationErrorAsync("la vérification/lancement", ex);
                await Task.Delay(3000);
                
                ButtonText = "LANCER LE JEU";
                StatusMessage = "Erreur";
                ProgressInfo = "";
                Progress = 0;
            }
            // Returning here keeps an installed server from also running the diagnostic and
            // install below.
            return;
        }

        // Quick connectivity diagnostic first
        try
        {
            ButtonText = "DIAGNOSTIC...";
            StatusMessage = "Test de connectivité...";
            ProgressInfo = "Vérification des URLs...";
            
            // The diagnostic's result is not used. A throw skips the one-second pause, and
            // installation still follows.
            await InstallationService.DiagnoseServerConnectivityAsync(server);
            
            await Task.Delay(1000); // Brief pause to show diagnostic
        }
        catch (Exception)
        {
            // Diagnostic errors don't block installation
        }

        try
        {
            // Presence is set to downloading at 0% before the first callback arrives.
            ButtonText = "INSTALLATION...";
            StatusMessage = "Installation du client...";
            App.DiscordPresence?.SetDownloading(server.Name, 0);
            
            // Start installation process
            var installResult = await InstallationService.InstallServerAsync(server, null, (percentage, stage, details) => {
                Progress = percentage;
                // Unlike the repair callback, downloading here goes to GetButtonTextForStage and
                // shows TÉLÉCHARGEMENT, while installing shows INSTALLATION with the percentage.
                if (stage == "verifying" || stage == "checking")
                {
                    ButtonText = $"VÉRIFICATION ({percentage}%)";
                    App.DiscordPresence?.SetVerifying(percentage);
                }
                else if (stage == "installing")
                {
                    ButtonText = $"INSTALLATION ({percentage}%)";
                    App.DiscordPresence?.SetDownloading(server.Name, percentage);
                }
                else
                {
                    ButtonText = GetButtonTextForStage(stage, percentage, details);
                }
                StatusMessage = GetStatusForStage(stage, details);
                ProgressInfo = details;
            });
            
            // On success, the button is set to the launch text after 3 seconds without rerunning
            // the installed check. The next click still calls IsServerInstalled before choosing a
            // branch.
            if (installResult.Success)
            {
                ButtonText = "INSTALLATION TERMINÉE";
                StatusMessage = "Installation réussie !";
                ProgressInfo = "Prêt à jouer !";
                
                // Discord RPC - back to idle
                var savedData = StorageService.Load();
                if (savedData != null)
                {
                    App.DiscordPresence?.SetLauncherIdle(savedData.Username);
                }
                
                await Task.Delay(3000);
                
                ButtonText = "LANCER LE JEU";
                StatusMessage = "Prêt à jouer";
                ProgressInfo = "";
                Progress = 0;
            }
            else
            {
                // On failure, the status keeps the service message after the 5-second pause, while
                // the button reverts to INSTALLER so the next click reruns the install path.
                ButtonText = "INSTALLATION ÉCHOUÉE";
                StatusMessage = installResult.Message;
                ProgressInfo = "Erreur d'installation";
                
                await ErrorPopupService.ShowErrorAsync(
                    "Installation échouée",
                    installResult.Message,
                    $"Fichiers manquants: {installResult.MissingFiles.Count}\nFichiers corrompus: {installResult.CorruptedFiles.Count}");
                await Task.Delay(5000);
                
                ButtonText = "INSTALLER";
                Progress = 0;
            }
        }
        catch (Exception ex)
        {
            ButtonText = "ERREUR - RÉESSAYER";
            StatusMessage = $"Erreur: {ex.Message}";
            ProgressInfo = "Veuillez réessayer";
            
            await ErrorPopupService.ShowInstallationErrorAsync("l'installation", ex);
            await Task.Delay(5000);
            
            ButtonText = "INSTALLER";
            StatusMessage = "Erreur d'installation";
            ProgressInfo = "";
            Progress = 0;
        }
    }
    
    /// <summary>
    /// Maps a stage to the button text and embeds the percentage for the check, transfer and
    /// fallback cases. It is reached only from the callbacks' else branches, so its checking and
    /// verifying cases never fire from them, while downloading does from the install flow.
    /// </summary>
    private static string GetButtonTextForStage(string stage, int percentage, string details)
    {
        return stage switch
        {
            "checking" => $"VÉRIFICATION ({percentage}%)",
            "verifying" => $"VÉRIFICATION ({percentage}%)",
            "installing" => $"TÉLÉCHARGEMENT ({percentage}%)",
            "downloading" => $"TÉLÉCHARGEMENT ({percentage}%)",
            "zaap" => "Liaison Client..)",
            "completed" => "TERMINÉ",
            "uptodate" => "À JOUR",
            "error" => "ERREUR",
            _ => $"TRAITEMENT ({percentage}%)"
        };
    }
    
    /// <summary>
    /// Maps a stage to the status line, and only error uses details; for example, stage error with
    /// details timeout gives Erreur: timeout. Unknown stages get the generic processing text.
    /// </summary>
    private static string GetStatusForStage(string stage, string details)
    {
        return stage switch
        {
            "manifest" => "Téléchargement des informations...",
            "downloading" => "Téléchargement en cours...",
            "extracting" => "Extraction des fichiers...",
            "checking" => "Vérification de l'installation...",
            "verifying" => "Vérification des fichiers...",
            "finalcheck" => "Vérification finale...",
            "installing" => "Installation en cours...",
            "fallback" => "Utilisation de la méthode de secours...",
            "completed" => "Opération terminée avec succès",
            "uptodate" => "Le client est déjà à jour",
            "error" => $"Erreur: {details}",
            _ => "Traitement en cours..."
        };
    }
    
    /// <summary>
    /// A null window makes both window commands do nothing.
    /// </summary>
    private void OnMinimize(Window window)
    {
        window?.SetValue(Window.WindowStateProperty, WindowState.Minimized);
    }
    
    private void OnClose(Window window)
    {
        window?.Close();
    }
    
    /// <summary>
    /// Opens a fixed web address through the shell, so the default handler takes it. Any failure to
    /// start it is swallowed without feedback.
    /// </summary>
    private void OnBoutique()
    {
        // Open boutique in browser
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "https://boutique.exemple.com",
                UseShellExecute = true
            });
        }
        catch
        {
            // Ignore boutique opening errors
        }
    }
    
    /// <summary>
    /// Opens the selected server's Site value through the shell. With no selection or a blank
    /// value, nothing happens.
    /// </summary>
    private void OnSite()
    {
        // Open server site if available
        if (SelectedServer != null && !string.IsNullOrWhiteSpace(SelectedServer.Site))
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = SelectedServer.Site,
                    UseShellExecute = true
                });
            }
            catch
            {
                // Ignore site opening errors
            }
        }
    }
    
    /// <summary>
    /// Works like OnSite but with the server's Discord value. A missing selection, a blank value or
    /// a start failure leaves the screen unchanged.
    /// </summary>
    private void OnDiscord()
    {
        // Open Discord if available
        if (SelectedServer != null && !string.IsNullOrWhiteSpace(SelectedServer.Discord))
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = SelectedServer.Discord,
                    UseShellExecute = true
                });
            }
            catch
            {
                // Ignore Discord opening errors
            }
        }
    }
    
    /// <summary>
    /// Each call inverts the flag, so two clicks return the menu to its starting state.
    /// </summary>
    private void OnAccount()
    {
        IsAccountMenuVisible = !IsAccountMenuVisible;
    }
    
    /// <summary>
    /// Deletes stored data, then replaces the desktop main window with a new login window. The new
    /// window is made main and shown before the old one closes, so a window stays open and the
    /// closing one is no longer the main window. Outside a classic desktop lifetime only the
    /// deletion happens, and any exception is swallowed.
    /// </summary>
    private void OnLogout()
    {
        try
        {
            // Clear saved data
            StorageService.Delete();
            
            // Navigate back to login view
            if (Avalonia.Application.Current?.ApplicationLifetime is 
                Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Create login view directly
                var loginView = new LoginView();
                loginView.DataContext = new LoginViewModel();
                
                // Replace main window with login window
                var oldWindow = desktop.MainWindow;
                desktop.MainWindow = loginView;
                loginView.Show();
                
                // Close old window
                oldWindow?.Close();
            }
        }
        catch (Exception)
        {
        }
    }
}
