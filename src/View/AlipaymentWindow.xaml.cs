/*
 * Renders caller-supplied HTML for an Alipay payment inside WebView2, using a profile folder of
 * its own under the session directory. Initialization waits until the window's content has
 * rendered, then creates the environment, binds the browser and hooks navigation before loading
 * the HTML. Any navigation whose URL contains the return path closes the dialog with true, the
 * close button returns false, and setup errors show a localized message.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using OctoIsBusyApp.Service;
using OctoIsBusyApp.Util;

namespace OctoIsBusyApp.View;

public partial class AlipaymentWindow : Window
{
    /// <summary>
    /// Holds HTML markup that is passed to NavigateToString, not a URL.
    /// </summary>
    private string scriptText;

    public AlipaymentWindow(string scriptText )
    {
        InitializeComponent();
        this.scriptText = scriptText;
        this.ContentRendered += OnContentRendered;
    }



    private async void OnContentRendered(object? sender, EventArgs e)
    {
        try
        {
            // 支付会话使用会话目录下自己的文件夹
            string sessionDir = Path.Combine(UserSettingService.GetSessionDir(), "session_alipay");
            if (!Directory.Exists(sessionDir))
            {
                Directory.CreateDirectory(sessionDir);
            }

            // 创建环境
            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, sessionDir, null);
            
            await this.webview1.EnsureCoreWebView2Async(env, null);
            // The handler is attached before the HTML is loaded, so every navigation that follows
            // is checked.
            this.webview1.NavigationStarting += Webview1OnNavigationStarting;
            
            // 导航到HTML字符串
            webview1.NavigateToString(this.scriptText);
        }
        catch (System.Exception ex)
        {
            MessageWindow.Error($"{LocUtil.Get("MsgAlipayInitFailed")}{ex.Message}", "错误", false);
        }
    }

    private void Webview1OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        // 支付宝会通过returnUrl跳转回来
        // 检查URL是否匹配returnUrl
        if (e.Uri.Contains("payment/alipay/return"))
        {
            // 支付完成，关闭窗口
            DialogResult = true;
            this.Close();
        }
    }

    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        this.Close();
    }

    private void AlipaymentWindow_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        this.DragMove();
    }
}
