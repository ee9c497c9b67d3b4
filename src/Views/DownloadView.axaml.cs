using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Threading;
using VelvoTor.ViewModels;

namespace VelvoTor.Views;

public partial class DownloadView : Window
{
    /// <summary>
    /// The window has no system chrome, so this handler is its only way to be moved.
    /// </summary>
    public DownloadView()
    {
        InitializeComponent();
        
        // Utiliser PointerPressed pour un déplacement plus fluide
        this.PointerPressed += OnWindowPointerPressed;
    }
    
    private void OnWindowPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is DownloadViewModel viewModel && viewModel.IsAccountMenuVisible)
        {
            var hitControl = this.InputHitTest(e.GetPosition(this));
            // Clicking the "Mon compte" button itself leaves the menu open so its command decides
            // visibility; any other press, including inside the menu, hides it first.
            if (hitControl is Button button && button.Content is TextBlock textBlock && textBlock.Text == "Mon compte")
            {

            }
            else
            {
                viewModel.IsAccountMenuVisible = false;
            }
        }
        
        var point = e.GetCurrentPoint(this);
        
        if (point.Properties.IsLeftButtonPressed)
        {
            // Vérifier si c'est un bouton ou un contrôle qui ne doit pas déclencher le déplacement
            var hitResult = this.InputHitTest(e.GetPosition(this));
            // Only the exact hit element is checked, so pressing a TextBlock inside a button fails
            // this test and starts a drag.
            if (hitResult is Button || hitResult is TextBox || hitResult is ScrollViewer)
            {
                // Laisser les contrôles gérer leurs propres événements
                return;
            }
            // Déplacer directement depuis l'événement PointerPressed
            this.BeginMoveDrag(e);
        }
    }
    
}
