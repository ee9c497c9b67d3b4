using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using VelvoTor.Models;
using VelvoTor.Services;
using VelvoTor.ViewModels;
using VelvoTor.Views;

namespace VelvoTor;

public class App : Application
{
    private DiscordPresenceService? _discordPresence;
    
    /// <summary>
    /// Null until OnFrameworkInitializationCompleted runs; static so other code can update the
    /// status.
    /// </summary>
    public static DiscordPresenceService? DiscordPresence { get; private set; }
    
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Initialiser Discord Rich Presence
        _discordPresence = new DiscordPresenceService();
        // Presence starts before the window is chosen, so both branches below can set a status.
        _discordPresence.Initialize();
        DiscordPresence = _discordPresence;
        
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Nettoyer Discord lors de la fermeture
            desktop.Exit += (_, _) =>
            {
                // Exit fires only under the desktop lifetime, so disposal happens only there.
                _discordPresence?.Dispose();
            };
            
            var config = StorageService.Load();
            
            // A null config means no saved login, so the login screen opens instead.
            if (config != null)
            {
                // Utilisateur déjà connecté
                _discordPresence?.SetPresence("Dans le launcher", $"Connecté en tant que {config.Username}", true);
                
                desktop.MainWindow = new DownloadView
                {
                    DataContext = new DownloadViewModel()
                };
            }
            else
            {
                // Pas connecté
                _discordPresence?.SetPresence("Sur la page de connexion", "Prêt à se connecter", true);
                
                desktop.MainWindow = new LoginView
                {
                    DataContext = new LoginViewModel()
                };
            }
        }

        base.OnFrameworkInitializationCompleted();
    }
}
