// Stand-in for the Avalonia.WebView package, which no registry here serves: it renders no page,
// it shows the address it was given as text.
using System;
using Avalonia.Controls;

namespace AvaloniaWebView;

public class WebView : TextBlock
{
    private Uri? _url;

    public Uri? Url
    {
        get => _url;
        set
        {
            _url = value;
            Text = value?.ToString();
        }
    }
}
