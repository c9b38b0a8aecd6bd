/*
 * Hosts a WebView2 browser in a dialog that an owner configures through Setup with a shared
 * environment, a start URL and a callback before showing it. When the window loads, the browser is
 * bound to that environment, the callback receives the core object so the caller can attach
 * handlers, and only then is the start URL opened. The dialog returns true from its OK button and
 * false from cancel, close or Escape, and F12 opens developer tools.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace OctoIsBusyApp.View;

public partial class AccountSelectWindow:Window
{
    private CoreWebView2Environment? _env;
    private Action<CoreWebView2>? _onInitialized;
    private string? _initialUrl;

    public AccountSelectWindow()
    {
        InitializeComponent();
        this.Loaded += AccountSelectWindow_Loaded;
    }

    public void Setup(CoreWebView2Environment env, string url, Action<CoreWebView2> onInitialized)
    {
        _env = env;
        _initialUrl = url;
        _onInitialized = onInitialized;
    }

    private async void AccountSelectWindow_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
             // Setup must run before the window loads, otherwise the browser is never initialized.
             if(_env == null) return;
             await webview.EnsureCoreWebView2Async(_env);
             // The callback runs before the first navigation, so any handlers it attaches also see
             // the start page load.
             _onInitialized?.Invoke(webview.CoreWebView2);
             if (!string.IsNullOrEmpty(_initialUrl))
             {
                 webview.CoreWebView2.Navigate(_initialUrl);
             }
        }
        catch (Exception ex)
        {
             Console.WriteLine($"WebView2 Init Error: {ex.Message}");
        }
    }

    /// <summary>
    /// 导航
    /// </summary>
    /// <param name="url"></param>
    public void Navigate(string url)
    {
        // Needs the load handler to have finished initialization, since the core object is null
        // until then.
        webview.CoreWebView2.Navigate(url);
    }

    private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        this.Close();
    }

    private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        this.Close();
    }

    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        this.Close();
    }

    private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            DialogResult = false;  
            this.Close();
        }
        else if (e.Key == Key.F12)
        {
            // The null-conditional makes F12 do nothing before initialization completes.
            this.webview.CoreWebView2?.OpenDevToolsWindow();
        }
    }
}
