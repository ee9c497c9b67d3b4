/*
 * Shows a given address in an embedded web view in its own window, with minimize and close
 * handlers.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace VelvoTor.Views;

public partial class BrowserWindow : Window
{
    private readonly string _url;

    public BrowserWindow(string url)
    {
        _url = url;
        InitializeComponent();

        // Wait for the visual tree so we can reach the WebView control
        Opened += OnWindowOpened;
    }

    private void OnWindowOpened(object? sender, System.EventArgs e)
    {
        // Unsubscribing first means the address is applied only on the first opening.
        Opened -= OnWindowOpened;
        var webView = this.FindControl<AvaloniaWebView.WebView>("WebView");
        // If no control named WebView is found, the window stays blank.
        if (webView != null)
            webView.Url = new System.Uri(_url);
    }

    private void OnMinimize(object? sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
    private void OnClose(object? sender, RoutedEventArgs e)    => Close();
}
