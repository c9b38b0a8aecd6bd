using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OctoIsBusyApp.Core;
using OctoIsBusyApp.Entity;
using OctoIsBusyApp.Extractor;
using OctoIsBusyApp.Script;
using OctoIsBusyApp.Service;
using OctoIsBusyApp.Util;
using OctoIsBusyApp.View;

/// <summary>
/// 一个浏览器标签页：工具栏与账户自己会话目录中的 WebView2
/// </summary>
public partial class TabContentControl : UserControl
{
    /// <summary>
    /// The Watch button's extractors, one a platform.
    /// </summary>
    private static readonly IChannelExtractor[] extractors =
    {
        new BilibiliChannelExtractor(), new DouyinChannelExtractor(), new FacebookChannelExtractor(),
        new InstagramChannelExtractor(), new SnapchatChannelExtractor(), new TiktokChannelExtractor(),
        new ToutiaoChannelExtractor(), new TwitchChannelExtractor(), new XChannelExtractor(),
        new XiaohongshuChannelExtractor(), new YoutubeChannelExtractor()
    };

    public DelegateHelper.UpdateTabTitleDelegate UpdateTabTitle;
    public DelegateHelper.UpdateTabLogoDelegate UpdateTabLogo;
    public DelegateHelper.UpdateTabAccountNameDelegate UpdateTabAccountName;
    public DelegateHelper.GetTabItemDelegate GetTabItem;
    public DelegateHelper.AddNewTabDelegate AddNewTab;
    public DelegateHelper.GetMainWindowDelegate GetMainWindow;
    public DelegateHelper.ShowAlipaymentDialogDelegate ShowAlipaymentDialog;
    public DelegateHelper.UpdateBadgeDelegate UpdateBadge;
    public DelegateHelper.GetOpenTabAccountsDelegate GetOpenTabAccounts;

    /// <summary>
    /// The tab's web account; a tab opened with no account has the temporary one.
    /// </summary>
    public WebAccount TabAccount { get; private set; }

    private readonly string url;
    private string sessionDir;
    private CoreWebView2Environment environment;

    /// <summary>
    /// The home tab: the home site under the browser's own account, with no toolbar.
    /// </summary>
    public TabContentControl() : this(AppConf.HOME_DEFAULT_URL, WebAccount.GetRootAccount(), false)
    {
    }

    public TabContentControl(string url, WebAccount account, bool showToolbar)
    {
        InitializeComponent();
        this.url = url;
        TabAccount = account ?? WebAccount.GetTempAccount();
        ButtonRefresh.Content = LocUtil.Get("ButtonRefresh");
        ButtonDownload.Content = LocUtil.Get("ButtonDownload");
        ButtonWatch.Content = LocUtil.Get("ButtonWatch");
        ButtonWebaccount.Content = LocUtil.Get("ButtonWebaccount");
        SetToolbarVisibility(showToolbar);
        // The WebView starts once loaded, after MainWindow has attached the callbacks.
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        Loaded -= OnLoaded;
        try
        {
            sessionDir = Path.Combine(UserSettingService.GetSessionDir(), "session_" + TabAccount.Id);
            Directory.CreateDirectory(sessionDir);
            environment = await CoreWebView2Environment.CreateAsync(null, sessionDir, null);
            await webview1.EnsureCoreWebView2Async(environment);
            var core = webview1.CoreWebView2;

            // The cookies saved with the account go into its cookie store.
            if (!string.IsNullOrEmpty(TabAccount.Cookies))
            {
                foreach (var item in JsonConvert.DeserializeObject<List<CookieItem>>(TabAccount.Cookies))
                {
                    var cookie = core.CookieManager.CreateCookie(item.Name, item.Value, item.Domain, item.Path);
                    cookie.IsSecure = item.IsSecure;
                    cookie.IsHttpOnly = item.IsHttpOnly;
                    if (!item.IsSession)
                    {
                        cookie.Expires = item.Expires;
                    }
                    core.CookieManager.AddOrUpdateCookie(cookie);
                }
            }

            ExposeToHomePages(core, "hostCaller", CreateHostCaller((tabUrl, account, tabId) => AddNewTab(tabUrl, account, tabId)));
            ExposeToHomePages(core, "authorizeCaller", new AuthorizeCaller
            {
                ShowAlipaymentDialogAction = paymentScript => ShowAlipaymentDialog(paymentScript),
                GetMainWindow = () => GetMainWindow(),
                UpdateBadge = () => UpdateBadge()
            });

            core.DocumentTitleChanged += (s, args) => UpdateTabTitle(core.DocumentTitle);
            core.FaviconChanged += (s, args) => UpdateTabLogo(core.FaviconUri);
            core.SourceChanged += (s, args) =>
            {
                TextAddress.Text = core.Source;
                ButtonWatch.IsEnabled = extractors.Any(extractor => extractor.CanHandle(core.Source));
            };
            core.NewWindowRequested += OnNewWindowRequested;

            UpdateTabAccountName(TabAccount.AccountName);
            core.Navigate(url);
        }
        catch (Exception ex)
        {
            MessageWindow.Error(ex.Message);
        }
    }

    /// <summary>
    /// A plain new window opens as a tab of the same account; a popup that asks for window
    /// features, such as a sign-in window, opens in a window on the same session folder.
    /// </summary>
    private async void OnNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        if (!e.WindowFeatures.HasSize && !e.WindowFeatures.HasPosition)
        {
            e.Handled = true;
            AddNewTab(e.Uri, TabAccount, GetTabItem().Uid);
            return;
        }

        var deferral = e.GetDeferral();
        try
        {
            var popup = new WebViewPopupWindow { Owner = GetMainWindow() };
            popup.Show();
            await popup.InitializeAsync(sessionDir);
            popup.WebViewControl.CoreWebView2.WindowCloseRequested += (s, args) => popup.Close();
            e.NewWindow = popup.WebViewControl.CoreWebView2;
            e.Handled = true;
        }
        catch (Exception ex)
        {
            MessageWindow.Error(ex.Message);
        }
        finally
        {
            deferral.Complete();
        }
    }

    private HostCaller CreateHostCaller(DelegateHelper.AddNewTabDelegate addNewTab)
    {
        return new HostCaller
        {
            AddNewTab = addNewTab,
            GetTabItem = () => GetTabItem(),
            GetTabWebAccount = () => TabAccount,
            GetOpenTabAccounts = () => GetOpenTabAccounts()
        };
    }

    /// <summary>
    /// A host object reaches only the home site's pages (AppConf.HOME_URL_PATTERN): each new
    /// document of the home site gets it before its scripts run, and any other loses it, since
    /// it hands out the accounts' cookies and passwords.
    /// </summary>
    private static void ExposeToHomePages(CoreWebView2 core, string name, object hostObject)
    {
        var homePattern = new Regex("^" + Regex.Escape(AppConf.HOME_URL_PATTERN).Replace(@"\*", ".*") + "$");
        var exposed = false;
        core.ContentLoading += (s, args) =>
        {
            var isHome = homePattern.IsMatch(core.Source);
            if (isHome && !exposed)
            {
                core.AddHostObjectToScript(name, hostObject);
            }
            else if (!isHome && exposed)
            {
                core.RemoveHostObjectFromScript(name);
            }
            exposed = isHome;
        };
    }

    public void SetToolbarVisibility(bool visible)
    {
        BorderToolbar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// The account picker: the home site's account page on this tab's environment; the tab that
    /// the page opens comes next to this one, and the picker closes.
    /// </summary>
    public void OpenAccountSelectWindow()
    {
        var window = new AccountSelectWindow { Owner = GetMainWindow() };
        window.Setup(environment, AppConf.HOME_DEFAULT_URL + "/account", core =>
            ExposeToHomePages(core, "hostCaller", CreateHostCaller((tabUrl, account, tabId) =>
            {
                AddNewTab(tabUrl, account, tabId);
                // Closed after the page's call has returned, not inside it.
                window.Dispatcher.BeginInvoke(new Action(window.Close));
            })));
        window.ShowDialog();
    }

    public void Dispose()
    {
        webview1.Dispose();
    }

    private void TextAddress_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }
        try
        {
            webview1.CoreWebView2.Navigate(TextAddress.Text);
        }
        catch (Exception ex)
        {
            MessageWindow.Error(ex.Message);
        }
    }

    private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
    {
        webview1.Reload();
    }

    /// <summary>
    /// Makes a download task of the page's media, with its daily quota, as the home page does.
    /// </summary>
    private async void ButtonDownload_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var pageUrl = webview1.Source.ToString();
            var mediaRsp = await DownloadTaskService.Instance.GetMediaInfoAsync(pageUrl, TabAccount, default);
            if ((int)mediaRsp["code"] != 200)
            {
                MessageWindow.Show(LocUtil.Get("MsgTaskNoMediaDetected"));
                return;
            }
            var taskRsp = JObject.Parse(await new HostCaller().CreateMediaDownloadTask(pageUrl, (int)TabAccount.Id, (string)mediaRsp["data"]["filename"]));
            MessageWindow.Show((int)taskRsp["code"] == 200 ? LocUtil.Get("MsgTaskAdded") : (string)taskRsp["message"]);
        }
        catch (Exception ex)
        {
            MessageWindow.Error(ex.Message);
        }
    }

    /// <summary>
    /// Watches the channel of the page with the extractor that takes its address.
    /// </summary>
    private async void ButtonWatch_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var pageUrl = webview1.Source.ToString();
            var extractor = extractors.First(x => x.CanHandle(pageUrl));
            var script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts", extractor.ScriptFileName));
            var channel = await extractor.ExtractAsync(webview1, script);
            var webWatch = WebWatchService.Save(new WebWatch
            {
                Platform = UrlUtil.GetUrlDomain(pageUrl),
                Url = pageUrl,
                Title = (string)channel["title"],
                Avatar = (string)channel["avatar"],
                UserId = (string)channel["userId"],
                Follower = (int?)channel["follower"] ?? 0,
                VideoCount = (int?)channel["videoCount"] ?? 0,
                ArticleCount = (int?)channel["articleCount"] ?? 0,
                Description = (string)channel["description"]
            });
            MessageWindow.Show(webWatch.Title, LocUtil.Get("ButtonWatch"));
        }
        catch (Exception ex)
        {
            MessageWindow.Error(ex.Message);
        }
    }

    /// <summary>
    /// Saves the page's cookies under the tab's stored account, or under a new account of the
    /// page, with the name given in AddAccountWindow.
    /// </summary>
    private async void ButtonWebaccount_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var pageUrl = webview1.Source.ToString();
            var account = TabAccount.Id > 0 ? TabAccount : new WebAccount { Platform = UrlUtil.GetUrlDomain(pageUrl), Url = pageUrl };
            var window = new AddAccountWindow(account) { Owner = GetMainWindow() };
            if (window.ShowDialog() != true)
            {
                return;
            }
            account.AccountName = window.AccountName;
            var cookies = await webview1.CoreWebView2.CookieManager.GetCookiesAsync(pageUrl);
            TabAccount = WebAccountService.SaveAccount(account, cookies.Select(cookie => new CookieItem
            {
                Name = cookie.Name,
                Value = cookie.Value,
                Domain = cookie.Domain,
                Path = cookie.Path,
                Expires = cookie.Expires,
                IsSecure = cookie.IsSecure,
                IsHttpOnly = cookie.IsHttpOnly,
                IsSession = cookie.IsSession
            }).ToList());
            UpdateTabAccountName(TabAccount.AccountName);
        }
        catch (Exception ex)
        {
            MessageWindow.Error(ex.Message);
        }
    }
}
