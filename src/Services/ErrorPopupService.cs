/*
 * Builds a fixed-size error window on the Avalonia UI thread and shows it. The window has a bold
 * red title, a wrapped message, an optional scrollable monospace details box and an OK button that
 * closes it. The four typed helpers only format a title, message and details string for
 * installation, file-verification, launch and download failures, then pass them to ShowErrorAsync,
 * so every popup shares one layout. A window is shown only under a classic desktop lifetime, and
 * any exception while building or showing it is caught and ignored, so the returned task is not
 * faulted by display problems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace VelvoTor.Services
{
    /// <summary>
    /// Service pour afficher des popups d'erreur qui restent visibles
    /// </summary>
    public static class ErrorPopupService
    {
        /// <summary>
        /// Affiche une popup d'erreur bloquante
        /// </summary>
        public static async Task ShowErrorAsync(string title, string message, string details = null)
        {
            // Controls must be created and shown on the UI thread, so the whole build runs through
            // the dispatcher; this lets the method be called from background verification or
            // download code.
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                try
                {
                    var app = Application.Current;
                    // Only a classic desktop lifetime exposes a MainWindow; under any other
                    // lifetime, or when Application.Current is null, nothing is shown and the
                    // method simply finishes.
                    if (app?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
                    {
                        // May be null or not yet visible early in startup; that decides below
                        // whether the popup is shown as an owned dialog or as a standalone window.
                        var mainWindow = desktop.MainWindow;

                        // Créer une fenêtre de dialogue
                        var messageBox = new Window
                        {
                            Title = title,
                            Width = 500,
                            Height = 300,
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            CanResize = false,
                            Background = Brushes.White
                        };

                        // Contenu
                        var stackPanel = new StackPanel
                        {
                            Margin = new Thickness(20),
                            Spacing = 15
                        };

                        // Titre
                        var titleText = new TextBlock
                        {
                            Text = title,
                            FontSize = 18,
                            FontWeight = FontWeight.Bold,
                            Foreground = Brushes.DarkRed
                        };
                        stackPanel.Children.Add(titleText);

                        // Message
                        var messageText = new TextBlock
                        {
                            Text = message,
                            FontSize = 14,
                            TextWrapping = TextWrapping.Wrap,
                            Foreground = Brushes.Black
                        };
                        stackPanel.Children.Add(messageText);

                        // Détails si fournis
                        if (!string.IsNullOrEmpty(details))
                        {
                            // The fixed 120-pixel height keeps long stack traces or file lists
                            // inside the 300-pixel window; the text scrolls instead of stretching
                            // the layout.
                            var scrollViewer = new ScrollViewer
                            {
                                Height = 120,
                                Background = new SolidColorBrush(Color.Parse("#f5f5f5"))
                            };

                            var detailsText = new TextBlock
                            {
                                Text = details,
                                FontSize = 11,
                                FontFamily = new FontFamily("Consolas, Courier New, monospace"),
                                TextWrapping = TextWrapping.Wrap,
                                Foreground = Brushes.DarkGray,
                                Margin = new Thickness(10)
                            };

                            scrollViewer.Content = detailsText;
                            stackPanel.Children.Add(scrollViewer);
                        }

                        // Bouton OK
                        var okButton = new Button
                        {
                            Content = "OK",
                            Width = 100,
                            Height = 35,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            Background = new SolidColorBrush(Color.Parse("#ff66cc")),
                            Foreground = Brushes.White,
                            FontWeight = FontWeight.Bold
                        };

                        // Closing the window is what completes ShowDialog further down, so on the
                        // owned-dialog path the awaited call resumes only once the user clicks OK
                        // or closes the window.
                        okButton.Click += (s, e) => messageBox.Close();
                        stackPanel.Children.Add(okButton);

                        messageBox.Content = stackPanel;

                        // Afficher en tant que dialogue, ou seule tant qu'aucune fenêtre principale n'est visible
                        if (mainWindow is { IsVisible: true })
                            await messageBox.ShowDialog(mainWindow);
                        else
                            messageBox.Show();
                    }
                }
                catch (Exception)
                {
                    // Si erreur lors de l'affichage, on continue silencieusement
                }
            });
        }

        /// <summary>
        /// Affiche une erreur d'installation
        /// </summary>
        public static Task ShowInstallationErrorAsync(string phase, Exception ex)
        {
            // The phase text is inserted as given into both the title and the message, so the
            // caller's phrase must read naturally after "lors de" and "pendant".
            var title = $"Erreur lors de {phase}";
            var message = $"Une erreur s'est produite pendant {phase}.";

            // Details hold the exception's type name, message and stack trace on separate lines;
            // ex must be non-null, because GetType is called on it directly.
            var details = $"Type: {ex.GetType().Name}\nMessage: {ex.Message}\n\nStack Trace:\n{ex.StackTrace}";

            return ShowErrorAsync(title, message, details);
        }

        /// <summary>
        /// Affiche une erreur de vérification de fichiers
        /// </summary>
        public static Task ShowVerificationErrorAsync(int missingCount, int corruptedCount, List<string> missingFiles = null, List<string> corruptedFiles = null)
        {
            var title = "Erreur de vérification des fichiers";
            // The counts are printed as passed and are not compared with the list lengths, so they
            // may differ from the number of names shown in the details.
            var message = $"Des fichiers sont manquants ou corrompus:\n" +
                         $"- {missingCount} fichiers manquants\n" +
                         $"- {corruptedCount} fichiers corrompus\n\n" +
                         $"Veuillez réessayer l'installation ou la mise à jour.";

            var details = new System.Text.StringBuilder();
            if (missingFiles != null && missingFiles.Count > 0)
            {
                details.Append("Fichiers manquants:\n");
                // At most 30 names per list are shown; for example, 45 missing files list the
                // first 30 followed by "... et 15 autres".
                details.Append(string.Join("\n", missingFiles.Take(30)));
                if (missingFiles.Count > 30)
                    details.Append($"\n... et {missingFiles.Count - 30} autres");
            }

            if (corruptedFiles != null && corruptedFiles.Count > 0)
            {
                // The blank-line separator is added only when the missing-files section was
                // written, so a report with only corrupted files starts directly with its own
                // heading.
                if (details.Length > 0)
                    details.Append("\n\n");
                details.Append("Fichiers corrompus (hash invalide):\n");
                details.Append(string.Join("\n", corruptedFiles.Take(30)));
                if (corruptedFiles.Count > 30)
                    details.Append($"\n... et {corruptedFiles.Count - 30} autres");
            }

            // If both lists are null or empty the builder stays empty, and ShowErrorAsync then
            // shows no details box.
            return ShowErrorAsync(title, message, details.ToString());
        }

        /// <summary>
        /// Affiche une erreur de lancement du jeu
        /// </summary>
        public static Task ShowLaunchErrorAsync(string reason, string technicalDetails = null)
        {
            var title = "Impossible de lancer le jeu";
            var message = $"Le lancement du jeu a échoué:\n{reason}";

            // technicalDetails defaults to null, in which case the popup has no details section.
            return ShowErrorAsync(title, message, technicalDetails);
        }

        /// <summary>
        /// Affiche une erreur de téléchargement
        /// </summary>
        public static Task ShowDownloadErrorAsync(string url, Exception ex)
        {
            var title = "Erreur de téléchargement";
            var message = $"Impossible de télécharger le fichier depuis:\n{url}";
            // Unlike the installation variant, no stack trace is included; the details end with a
            // fixed hint to check the connection and retry.
            var details = $"Type: {ex.GetType().Name}\nMessage: {ex.Message}\n\nVérifiez votre connexion Internet et réessayez.";

            return ShowErrorAsync(title, message, details);
        }
    }
}
