using Avalonia;
using Avalonia.ReactiveUI;
using System;

namespace VelvoTor;

class Program
{
    private static System.Threading.Mutex? _singleInstanceMutex;

    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // Empêcher plusieurs instances du launcher
        // The Global prefix shares the name across all Windows sessions. createdNew is false when
        // another process already holds it, and ownership is then not granted.
        _singleInstanceMutex = new System.Threading.Mutex(true, AppConstants.SingleInstanceMutexName, out bool createdNew);
        
        if (!createdNew)
        {
            // Une instance est déjà en cours d'exécution
            Console.WriteLine("═══════════════════════════════════════════════════");
            Console.WriteLine("❌ ERREUR : VelvoTor déjà en cours");
            Console.WriteLine("═══════════════════════════════════════════════════");
            Console.WriteLine("");
            Console.WriteLine("Une seule instance du launcher peut fonctionner à la fois.");
            Console.WriteLine("");
            Console.WriteLine("Si vous ne voyez pas la fenêtre du launcher :");
            Console.WriteLine("  • Vérifiez la barre des tâches");
            Console.WriteLine("  • Ouvrez le Gestionnaire des tâches (Ctrl+Shift+Esc)");
            Console.WriteLine("  • Terminez tous les processus 'VelvoTor.exe'");
            Console.WriteLine("");
            Console.WriteLine("Appuyez sur une touche pour quitter...");
            // Waits for a key so the message stays readable before the process exits.
            Console.ReadKey();
            return;
        }
        
        try
        {
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }
        finally
        {
            // Reached only when createdNew was true, so this thread owns the mutex and may release
            // it.
            _singleInstanceMutex?.ReleaseMutex();
            _singleInstanceMutex?.Dispose();
        }
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseReactiveUI();
}
