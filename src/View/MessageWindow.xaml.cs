/*
 * Shows a styled modal message dialog that reports whether the user confirmed it, and defines a
 * popup window that hosts a WebView2 control. The static Show, Info, Warning and Error helpers all
 * go through OpenWindow, which builds the dialog, centers it, blocks in ShowDialog and then
 * returns Result. The constructor fills in the text, picks an icon and colour for the message type
 * and starts a countdown that closes the dialog after about five seconds while the mouse is not
 * over it. A timeout or Cancel leaves Result false.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;

namespace OctoIsBusyApp.View
{
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Ticks every 100 ms. Both buttons stop it so that no tick runs after the window has
        /// closed.
        /// </summary>
        private DispatcherTimer? _timer;
        // 默认5秒
        private int _remainingTime = 5000;

        /// <summary>
        /// Only becomes true when Confirm is clicked, and OpenWindow returns it to the caller.
        /// </summary>
        public bool Result { get; private set; }

        public MessageWindow(string message, string title, MessageType type, bool showCancel = false)
        {
            InitializeComponent();
            
            TxtMessage.Text = message;
            TxtTitle.Text = title;
            BtnCancel.Visibility = showCancel ? Visibility.Visible : Visibility.Collapsed;

            ApplyTypeStyle(type);
            StartAutoCloseTimer();
        }

        private void ApplyTypeStyle(MessageType type)
        {
            // FindResource throws if a key is missing, so all four icon resources must exist even
            // though only one is used.
            var BaseIcon = (Geometry)FindResource("IconShow");
            var InfoIcon = (Geometry)FindResource("IconInfo");
            var WarningIcon = (Geometry)FindResource("IconWarning");
            var ErrorIcon = (Geometry)FindResource("IconError");

            Brush BaseBrush = (Brush)new BrushConverter().ConvertFrom("#0F172A")!;
            Brush InfoBrush = (Brush)new BrushConverter().ConvertFrom("#3B82F6")!;
            Brush WarningBrush = (Brush)new BrushConverter().ConvertFrom("#F59E0B")!;
            Brush ErrorBrush = (Brush)new BrushConverter().ConvertFrom("#EF4444")!;
           
            switch (type)
            {
                case MessageType.Info:
                    IconPath.Data = InfoIcon;
                    IconPath.Fill = InfoBrush;
                    break;
                case MessageType.Warning:
                    IconPath.Data = WarningIcon;
                    IconPath.Fill = WarningBrush;
                    break;
                case MessageType.Error:
                    IconPath.Data = ErrorIcon;
                    IconPath.Fill = ErrorBrush;
                    break;
                case MessageType.Show:
                default:
                    IconPath.Data = BaseIcon;
                    IconPath.Fill = BaseBrush;
                    break;
            }
        }

        private void StartAutoCloseTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(100);
            _timer.Tick += (s, e) =>
            {
                // 如果鼠标悬浮在窗体上，暂停关闭倒计时
                if (this.IsMouseOver) return;

                _remainingTime -= 100;
                // Elapsed time drives the bar. After 20 ticks, for example, _remainingTime is 3000
                // and the bar shows 2000. The literal 5000 must match the starting value of
                // _remainingTime.
                AutoCloseProgress.Value = 5000 - _remainingTime;

                if (_remainingTime <= 0)
                {
                    _timer?.Stop();
                    Close();
                }
            };
            _timer.Start();
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            _timer?.Stop();
            // Setting DialogResult throws InvalidOperationException when the window was not shown
            // with ShowDialog, so swallowing it still lets the window close.
            try { DialogResult = true; } catch { }
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            _timer?.Stop();
            try { DialogResult = false; } catch { }
            Close();
        }

        // ---- 提供与 MessageBox.Show 相似的调用方法 ----
        public static bool Show(string message, string title = "提示", bool showCancel = false)
        {
            return OpenWindow(message, title, MessageType.Show, showCancel);
        }

        public static bool Info(string message, string title = "信息", bool showCancel = false)
        {
            return OpenWindow(message, title, MessageType.Info, showCancel);
        }

        public static bool Warning(string message, string title = "警告", bool showCancel = false)
        {
            return OpenWindow(message, title, MessageType.Warning, showCancel);
        }

        public static bool Error(string message, string title = "错误", bool showCancel = false)
        {
            return OpenWindow(message, title, MessageType.Error, showCancel);
        }

        private static bool OpenWindow(string message, string title, MessageType type, bool showCancel)
        {
            var win = new MessageWindow(message, title, type, showCancel);
            
            // 安全获取 MainWindow
            if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
            {
                // WPF rejects an Owner that has never been shown, which is why the visibility
                // check guards this assignment.
                win.Owner = Application.Current.MainWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Blocks until a button or the timer closes the window, and only then is Result read.
            win.ShowDialog();
            return win.Result;
        }
    }

    /// <summary>
    /// 嵌入式 WebView 弹出层
    /// </summary>
    public partial class WebViewPopupWindow : Window
    {
        /// <summary>
        /// Exposes the named WebView2 so callers can navigate it. Its CoreWebView2 stays null until
        /// InitializeAsync has completed.
        /// </summary>
        public Microsoft.Web.WebView2.Wpf.WebView2 WebViewControl => popupWebView;

        public WebViewPopupWindow()
        {
            InitializeComponent();
        }

        public async System.Threading.Tasks.Task InitializeAsync(string userDataFolder)
        {
            // A null browser folder selects the installed WebView2 runtime, while userDataFolder
            // holds the profile data such as cookies and cache.
            var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, userDataFolder);
            await popupWebView.EnsureCoreWebView2Async(env);
        }
    }
}
