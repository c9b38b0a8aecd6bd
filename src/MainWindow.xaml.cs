/*
 * Hosts a browser-style tab strip in which every tab's content is a TabContentControl. The home
 * tab's control and each new tab's control get the same set of delegates back into this window, so
 * any page can open tabs, show the payment dialog, refresh the membership badge and list the
 * accounts of open tabs. A new tab's position depends on the tab that asked for it and on its
 * account. Closing a tab picks the next one from a selection history. Tab widths and add-button
 * placement are recomputed at Render priority after size or tab-count changes. A WM_GETMINMAXINFO
 * hook keeps maximize inside the monitor work area, and F11 toggles a full-screen mode that hides
 * the title row and the toolbars.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NLog;
using OctoIsBusyApp.Component;
using OctoIsBusyApp.Core;
using OctoIsBusyApp.Entity;
using OctoIsBusyApp.Service;
using OctoIsBusyApp.Util;
using OctoIsBusyApp.View;

namespace OctoIsBusyApp
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These commands are static so XAML can reference them; InitializeCommands binds them to
        /// the Menu... handlers, which read the target TabItem from the command parameter.
        /// </summary>
        public static RoutedCommand CloseTabCommand = new RoutedCommand();

        public static RoutedCommand CloseAccountTabsCommand = new RoutedCommand();

        public static RoutedCommand CloseAllTabsCommand = new RoutedCommand();

        /// <summary>
        /// Upper clamp for tab width in UpdateTabsLayout; the lower bound there is the literal 150.
        /// </summary>
        private const double TabMaxWidth = 180; // 标签项的最大宽度
        
        // 关闭按钮显示阈值
        private const double CloseButtonHideThreshold = 30; // 当标签宽度小于此值时隐藏关闭按钮

        // 全屏状态
        private bool _isFullScreen = false;

        // 存储窗口原状态
        private WindowState _previousWindowState;
        /// <summary>
        /// Together with _previousWindowState, holds the values captured when entering full screen;
        /// they are meaningful only while _isFullScreen is true and are restored on exit.
        /// </summary>
        private ResizeMode _previousResizeMode;

        /// <summary>
        /// With MONITOR_DEFAULTTONEAREST, Win32 returns the monitor the window overlaps most, or
        /// the nearest one, so WmGetMinMaxInfo always gets a handle for a visible window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        private const int MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

         /// <summary>
         /// Passed by ref to GetMonitorInfo, so the field order must match the Win32 struct, and
         /// cbSize must be set before the call or Windows rejects it.
         /// </summary>
         [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        /// <summary>
        /// Screen coordinates in Win32 order; the field order is part of the marshalled layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;  
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Mirrors the structure Windows points to in lParam for WM_GETMINMAXINFO; it is read and
        /// written back through raw memory, so the field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        /// <summary>
        /// NLog logger; used only for debug traces of title-bar clicks.
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts at 1 to count the home tab; AddNewTab adds one and CloseTabItem subtracts one, so
        /// a value of 1 means only the home tab is left.
        /// </summary>
        private int tabCounter = 1;
        
        // 标签页选择历史记录
        private List<TabItem> _tabSelectionHistory = new List<TabItem>();

        /// <summary>
        /// Commands are bound before the window shows; Loaded and SizeChanged both lead to
        /// UpdateTabsLayout so tab widths follow the window width.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            InitializeCommands();
            Loaded += OnLoaded;
            SizeChanged += OnSizeChanged;
        }

        // 全屏切换
        private void ToggleFullScreen()
        {
            // 操作 WindowTitleBarRow
            RowDefinition rowDefinition = MainTabControl.Template.FindName("TitleBarRow", MainTabControl) as RowDefinition;
            // The title row lives in the TabControl template, so FindName returns null before the
            // template is applied; the toggle then does nothing and _isFullScreen is left
            // unchanged.
            if (rowDefinition == null) return;
            
            if (!_isFullScreen)
            {
                // 切换到全屏,保存状态
                _previousWindowState = WindowState;
                _previousResizeMode = ResizeMode;

                rowDefinition.Height = new GridLength(0);
                // Dropping to Normal first forces a fresh maximize under NoResize; assigning
                // Maximized to an already maximized window would not change the state.
                WindowState = WindowState.Normal; // 先切换到 Normal 状态
                ResizeMode = ResizeMode.NoResize; // 再修改 ResizeMode
                WindowState = WindowState.Maximized; // 再进行最大化
    
                // 隐藏所有标签页的 ToolbarPanel
                foreach (TabItem tab in MainTabControl.Items)
                {
                    // The home tab is skipped, and only TabContentControl content has a toolbar;
                    // tabs created later while in full screen start hidden because AddNewTab
                    // passes !_isFullScreen.
                    if (tab != HomeTab)
                    {
                        var content = tab.Content as TabContentControl;
                        if (content != null)
                        {
                            content.SetToolbarVisibility(false);
                        }
                    }
                }
            }
            else
            {
                // 退出全屏,恢复状态  
                ResizeMode = _previousResizeMode;
                // ResizeMode is restored before WindowState, which undoes the entry steps in
                // reverse; the title row is then set back to a fixed 40, not to a saved height.
                WindowState = _previousWindowState;
                // 操作 WindowTitleBarRow
                rowDefinition.Height = new GridLength(40);
                // 显示所有标签页的 ToolbarPanel
                foreach (TabItem tab in MainTabControl.Items)
                {
                    if (tab != HomeTab)
                    {
                        var content = tab.Content as TabContentControl;
                        if (content != null)
                        {
                            content.SetToolbarVisibility(true);
                        }
                    }
                }
            }
            // Flipped after both branches, so during the toolbar loops the flag still holds the
            // old mode.
            _isFullScreen = !_isFullScreen;
        }

        /// <summary>
        /// Deferred to Render priority so that the template ScrollViewer's ActualWidth already
        /// reflects the new window size when the widths are computed.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // 强制刷新布局（直接更新UI，不依赖事件）
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateTabsLayout();
            }), DispatcherPriority.Render);
        }

        /// <summary>
        /// The badge is filled once at load; the first layout is deferred like the resize path
        /// because the template parts have no size yet.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateBadge();
            // 强制首次更新布局
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                UpdateTabsLayout();
            }), DispatcherPriority.Render);
        }


        /// <summary>
        /// Wires the home tab's control. Its title, logo and account-name callbacks are empty, so
        /// page changes never alter the home tab header. The home tab starts collapsed in the
        /// strip.
        /// </summary>
        private void MainWindow_OnInitialized(object sender, EventArgs e)
        {
            HomeTabControl.UpdateTabTitle += (string title) =>
            {
            };

            HomeTabControl.UpdateTabLogo += (string logo) =>
            {
            };

            HomeTabControl.UpdateTabAccountName += (string accountName) =>
            {
            };

            HomeTabControl.GetTabItem += () =>
            {
                return HomeTab;
            };

            HomeTabControl.AddNewTab += AddNewTab;

            HomeTabControl.ShowAlipaymentDialog += ShowAlipaymentDialog;

            HomeTabControl.UpdateBadge += this.UpdateBadge;

            HomeTabControl.GetMainWindow += () =>
            {
                return this;
            };
            
            HomeTabControl.GetOpenTabAccounts += () =>
            {
                return this.GetOpenTabAccounts();
            };
            HomeTab.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// Creates a tab with a unique Uid of the form "Tab_" plus a GUID; callers can pass such a
        /// Uid back as tabId to place a tab next to the one that opened it. The content starts with
        /// its toolbar hidden while in full screen.
        /// </summary>
        private void AddNewTab(string url, WebAccount account, string tabId)
        {
            var newTab = new TabItem
            {
                Header = LocUtil.Get("TextNewPage"),
                Uid = "Tab_" + Guid.NewGuid()
            };

            var content = new TabContentControl(url, account, !_isFullScreen);

            // Header updates are posted through the Dispatcher, so the callback may be raised from
            // any thread and returns without waiting for the UI.
            content.UpdateTabTitle += title =>
            {
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    newTab.Header = title;
                }));
            };

            content.UpdateTabLogo += (logo) =>
            {
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    try
                    {
                        // An empty logo leaves the tab's current icon in Tag untouched.
                        if (string.IsNullOrEmpty(logo))
                        {
                            return;
                        }
                        // A logo starting with "http" in any case is loaded straight from that
                        // URI; any other value is treated as a file name in the local favicon
                        // cache.
                        if (logo.ToLower().StartsWith("http"))
                        {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            bitmap.UriSource = new Uri(logo);
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();
                            newTab.Tag = bitmap;
                            return;
                        }
                        // For example, a logo "site.png" resolves to the data directory plus
                        // Assets\favicons\site.png; a missing file clears Tag so the template
                        // falls back to its default icon.
                        var path = Path.Combine(Path.Combine(AppDataDirectoryService.GetDataDirectory(), "Assets", "favicons"), logo);
                        if (File.Exists(path))
                        {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.BeginInit();
                            // OnLoad reads the whole file during EndInit, so the file is not kept
                            // open, and the bitmap can be frozen and shared.
                            bitmap.UriSource = new Uri(path, UriKind.Absolute);
                            bitmap.CacheOption = BitmapCacheOption.OnLoad;
                            bitmap.EndInit();
                            bitmap.Freeze(); // 必须先freeze再绑定
                            newTab.Tag = bitmap;
                        }
                        else
                        {
                            newTab.Tag = null; // 默认图标
                        }
                    }
                    catch
                    {
                        // Any failure, such as a malformed URI or an unreadable image, clears the
                        // icon instead of letting the exception escape the dispatcher callback.
                        newTab.Tag = null; // 默认图标
                    }
                }));
            };

            content.UpdateTabAccountName += (accountName) =>
            {
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // The account name is stored as an attached property on the TabItem, where the
                    // tab template can bind to it.
                    TabProps.SetAccountName(newTab, accountName);
                }));
            };

            content.GetTabItem += () =>
            {
                return newTab;
            };

            // Child tabs use this same method, so tabs opened from a page go through the placement
            // rules below.
            content.AddNewTab += AddNewTab;

            content.GetMainWindow += () =>
            {
                return this;
            };

            content.ShowAlipaymentDialog += ShowAlipaymentDialog;

            content.UpdateBadge += this.UpdateBadge;
            
            content.GetOpenTabAccounts += () =>
            {
                return this.GetOpenTabAccounts();
            };


            // The insert position defaults to the end; a tabId takes priority over the current
            // selection.
            newTab.Content = content;
            // 计算插入位置
            int insertIndex = MainTabControl.Items.Count; // 默认插入到末尾

            // 优先处理有tabId的情况
            if (!string.IsNullOrWhiteSpace(tabId))
            {
                int tabIndex = -1;
                WebAccount tabAccount = null;

                // Finds the originating tab by Uid and remembers its account, which decides
                // grouping.
                for (int i = 0; i < MainTabControl.Items.Count; i++)
                {
                    if (MainTabControl.Items[i] is TabItem tab && tab.Uid == tabId)
                    {
                        tabIndex = i;
                        tabAccount = (tab.Content as TabContentControl)?.TabAccount;
                        break;
                    }
                }

                // An unknown tabId leaves insertIndex at the end; the selected-tab rule below
                // applies only when no tabId was given at all.
                if (tabIndex != -1)
                {
                    // When the new account differs from the originating tab's, the new tab goes
                    // after the last tab of the originating account, scanning from the end.
                    // Example: [Home, A1, A2, B1] with origin A1 at 1 and a new account B: j=3 is
                    // B1, j=2 is A2, so insertIndex is 3, giving [Home, A1, A2, new, B1].
                    if (tabAccount != null && account != null && account.Id != tabAccount.Id)
                    {
                        // 保存插入位置
                        int safeInsertPosition = tabIndex;

                        for (int j = MainTabControl.Items.Count - 1; j > tabIndex; j--)
                        {
                            if (MainTabControl.Items[j] is TabItem tab)
                            {
                                var current = tab.Content as TabContentControl;
                                if (current != null && current.TabAccount?.Id == tabAccount.Id)
                                {
                                    safeInsertPosition = j;
                                    break;
                                }
                            }
                        }

                        insertIndex = safeInsertPosition + 1;
                    }
                    else
                    {
                        // Same account, or either account null: the tab goes directly after its
                        // origin.
                        insertIndex = tabIndex + 1;
                    }
                }
            }
            // 处理其他未匹配情况
            else if (MainTabControl.SelectedIndex >= 0)
            {
                // With no tabId, the tab goes after the selected one; SelectedIndex -1 leaves the
                // append at the end.
                insertIndex = MainTabControl.SelectedIndex + 1;
            }

            // 最终边界保护
            if (insertIndex > MainTabControl.Items.Count)
            {
                // Guards Insert, which throws for an index beyond Count.
                insertIndex = MainTabControl.Items.Count;
            }

            MainTabControl.Items.Insert(insertIndex, newTab);
            // Selecting raises MainTabControl_OnSelectionChanged, which records the tab in the
            // history and scrolls it into view.
            MainTabControl.SelectedItem = newTab; // 选中新标签
            tabCounter++;

            // 强制刷新布局
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Deferred so the new item's container exists; ApplyTabWidths only sizes items
                // that already have a generated container.
                UpdateTabsLayout();
            }), DispatcherPriority.Render);
        }
        
        private void AddTabButton_Click(object sender, RoutedEventArgs e)
        {
            // Always opens the default home URL under the root account with no origin tab, so it
            // lands after the selected tab.
            AddNewTab(AppConf.HOME_DEFAULT_URL, WebAccount.GetRootAccount(), null);
        }
        /// <summary>
        /// 点击关闭按钮
        /// </summary>
        private void CloseTabButton_Click(object sender, RoutedEventArgs e)
        {
            // The close button carries its TabItem in CommandParameter; any other sender or
            // parameter is ignored.
            if (sender is Button button && button.CommandParameter is TabItem tabItem)
            {
                CloseTabItem(tabItem);
            }
        }

        /// <summary>
        /// 关闭选项卡
        /// </summary>
        private void CloseTabItem(TabItem tabItem)
        {
            // Removed first so the closing tab can never be picked as the next selection.
            _tabSelectionHistory.Remove(tabItem); // 移除已关闭的选项卡
            
            // 选择下一个活跃选项卡
            if (MainTabControl.SelectedItem == tabItem)
            {
                // A new selection is made only when the closing tab is the selected one. The
                // history is walked newest first for a tab that is still open. Example: history
                // [Home, T1, T3, T2] while closing T2 selects T3. With no usable entry, index 0 is
                // chosen.
                TabItem nextActiveTab = null;
                
                // 从历史记录中查找有效选项卡
                for (int i = _tabSelectionHistory.Count - 1; i >= 0; i--)
                {
                    var historyTab = _tabSelectionHistory[i];
                    if (MainTabControl.Items.Contains(historyTab) && historyTab != tabItem)
                    {
                        nextActiveTab = historyTab;
                        break;
                    }
                }
                
                if (nextActiveTab != null)
                {
                    MainTabControl.SelectedItem = nextActiveTab;
                } 
                else if (MainTabControl.Items.Count > 0)
                {
                    MainTabControl.SelectedIndex = 0; // 默认选择第一个选项卡
                }
            }
            // 关闭WebView
            (tabItem.Content as TabContentControl).Dispose();
            
            // The content is disposed before the tab leaves the collection.
            MainTabControl.Items.Remove(tabItem);
            tabCounter--;

            // Back to only the home tab: it stays collapsed in the strip but becomes the selected
            // tab.
            if (tabCounter == 1)
            {
                HomeTab.Visibility = Visibility.Collapsed;

                if (MainTabControl.SelectedItem != HomeTab)
                {
                    MainTabControl.SelectedItem = HomeTab;
                }
            }
            
            // 强制刷新布局
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Removing a tab frees width, so the remaining tabs and the add button are laid
                // out again.
                UpdateTabsLayout();
            }), DispatcherPriority.Render);
        }

        

        // 最小化按钮点击事件
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        // 最大化按钮点击事件
        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal; the WindowProc hook keeps the maximized size
            // within the monitor work area.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        // 关闭按钮点击事件
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void ButtonHome_Click(object sender, RoutedEventArgs e)
        {
            // Selects whatever item sits at index 0; new tabs are never inserted at index 0 by
            // AddNewTab.
            MainTabControl.SelectedIndex = 0;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Exact equality means Control alone; Ctrl+Shift+N or Ctrl+Alt+W do not match.
            var isCtrlPressed = e.KeyboardDevice.Modifiers == ModifierKeys.Control;
            // Ctrl+N 或 Ctrl+T, 新建标签页
            if (isCtrlPressed)
            {
                if (e.Key == Key.N || e.Key == Key.T)
                {
                    // Ctrl+N and Ctrl+T do not add a tab directly. They ask the selected tab's
                    // content to open account selection, and when the selected content is not a
                    // TabContentControl they do nothing but are still marked handled.
                    ButtonAddTab_Click(sender, e);
                    e.Handled = true;
                    return;
                }
            }
            // Ctrl+W, 关闭当前标签页
            if (isCtrlPressed && e.Key == Key.W)
            {
                // Index 0 is never closed by Ctrl+W, but the key is consumed either way.
                if (MainTabControl.SelectedIndex > 0)
                {
                    CloseTabItem(MainTabControl.SelectedItem as TabItem);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.F11)
            {
                ToggleFullScreen();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape && _isFullScreen)
            {
                ToggleFullScreen();
                e.Handled = true;
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // Turns vertical wheel input into horizontal scrolling: a wheel notch down (Delta
            // -120) raises the offset by 120, moving the strip right.
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        private void UpdateTabsLayout()
        {
            // Before load the template parts have no real size; with no items the division by
            // Count below would be meaningless.
            if (!IsLoaded || MainTabControl.Items.Count == 0) return;

            // 主页按钮可见性设置
            var homeButton = MainTabControl.Template.FindName("HomeTabButton", MainTabControl) as Button;
            if (homeButton != null)
            {
                // The home button appears only when something besides a single item is open;
                // Hidden keeps its space so the strip does not shift.
                homeButton.Visibility = MainTabControl.Items.Count > 1 
                    ? Visibility.Visible 
                    : Visibility.Hidden;
            }

            
            // 获取模板中的元素
            var scrollViewer = MainTabControl.Template.FindName("PART_ScrollViewer", MainTabControl) as ScrollViewer;
            var addButtonLoc1 = MainTabControl.Template.FindName("ButtonAddTab_Loc1", MainTabControl) as Button;
            var addButtonLoc2 = MainTabControl.Template.FindName("ButtonAddTab_Loc2", MainTabControl) as Button;

            if (scrollViewer == null) return;

            // 获取可靠的可用宽度
            double availableWidth = scrollViewer.ActualWidth;
            // ActualWidth can still be 0 before the first layout pass, so RenderSize is tried; if
            // both are small, adjustableWidth goes non-positive and the method returns.
            if (availableWidth < 10) // 异常值处理
            {
                if (scrollViewer.RenderSize.Width > 10)
                    availableWidth = scrollViewer.RenderSize.Width;
            }

            // 预留添加按钮空间
            double buttonReserve = 50;
            // 50 is kept free for the outer add button. The home tab counts in Items.Count even
            // while collapsed.
            double adjustableWidth = availableWidth - buttonReserve;
            if (adjustableWidth <= 0) return;

            // 核心计算逻辑
            double totalWidth = MainTabControl.Items.Count * 150; // 150是最小宽度

            // 判断是否需要切换按钮位置
            if (totalWidth + 40 <= adjustableWidth) // 标签足够放下，40为内部添加按钮的宽度
            {
                // 显示内部按钮
                if(addButtonLoc1 != null) addButtonLoc1.Visibility = MainTabControl.Items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                if(addButtonLoc2 != null) addButtonLoc2.Visibility = Visibility.Collapsed;

                // 计算标签宽度
                double adjustedTabWidth = (adjustableWidth - 40) / MainTabControl.Items.Count;
                double finalTabWidth = Math.Min(TabMaxWidth, Math.Max(150, adjustedTabWidth));

                ApplyTabWidths(finalTabWidth, scrollViewer);

                return;
            }
            else
            {
                // 隐藏内部按钮，显示外部按钮
                if (addButtonLoc1 != null) addButtonLoc1.Visibility = Visibility.Collapsed;
                // Example: adjustable 920 with six items: 900 + 40 does not fit but 900 does, so
                // the outer button shows and each tab gets 920 / 6 ≈ 153.3.
                if (addButtonLoc2 != null) addButtonLoc2.Visibility = Visibility.Visible;

                if (totalWidth <= adjustableWidth)
                {
                    // 按标签数均分宽度（在最小宽度和最大宽度之间）
                    double idealTabWidth = adjustableWidth / MainTabControl.Items.Count;
                    double finalTabWidth = Math.Min(TabMaxWidth, Math.Max(150, idealTabWidth));
                    ApplyTabWidths(finalTabWidth, scrollViewer);
                }
                else
                {
                    // 强制限制150宽，产生滚动条
                    ApplyTabWidths(150, scrollViewer);
                }
            }
        }

        private void ButtonAddTab_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when the selected content is not a TabContentControl.
            if (this.MainTabControl.SelectedContent is TabContentControl tabContent)
            {
                tabContent.OpenAccountSelectWindow();
            }
            
        }

        /// <summary>
        /// Items whose container is not generated yet are skipped, which is why callers defer
        /// layout to Render priority.
        /// </summary>
        private void ApplyTabWidths(double width, ScrollViewer scrollViewer)
        {
            // 遍历可视化标签
            foreach (var item in MainTabControl.Items)
            {
                if (MainTabControl.ItemContainerGenerator.ContainerFromItem(item) is TabItem tab)
                {
                    tab.Width = width;
                }
            }
        }

        // 处理滚动条可见性
        private void UpdateScrollBarVisibility(ScrollViewer scrollViewer)
        {
            if (scrollViewer == null) return;
            
            // 计算实际内容宽度
            double totalContentWidth = 0;
            foreach (var item in MainTabControl.Items)
            {
                if (MainTabControl.ItemContainerGenerator.ContainerFromItem(item) is TabItem tab)
                {
                    totalContentWidth += tab.ActualWidth;
                }
            }
            
            // 动态控制滚动条
            if (totalContentWidth > scrollViewer.ViewportWidth)
            {
                scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
            else
            {
                scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
        }
        
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Same effect as the other home buttons: selects index 0.
            MainTabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Starts a window drag when the press lands on empty parts of the tab strip or title area;
        /// presses on interactive or named elements are left to those elements.
        /// </summary>
        private void MainTabControl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            log.Debug("MainTabControl_OnPreviewMouseLeftButtonDown e.Source "+e.Source);
            if (e.OriginalSource != null)
            {
                // The internal text view of a TextBox reports its full type name through ToString,
                // so the index is positive when the press lands inside text; such presses never
                // start a drag.
                if (e.OriginalSource.ToString().IndexOf("TextBoxView") > 0)
                {
                    return;
                }
            }

            var sourceTabControl = sender as TabControl;
            if (sourceTabControl != null)
            {
                // 检查点击位置
                var hitTest = VisualTreeHelper.HitTest(sourceTabControl, e.GetPosition(sourceTabControl));
                if (hitTest != null)
                {
                    // 遍历命中元素的层级结构
                    var hitElement = hitTest.VisualHit as FrameworkElement;

                    // The walk up the visual tree also stops at the first parent that is not a
                    // FrameworkElement, and the press then falls through to DragMove.
                    while (hitElement != null)
                    {
                        // 检查是否点击到 TabItem 或按钮
                        if (hitElement is TabItem || hitElement is Button || hitElement is TextBox
                            || hitElement is TextBlock
                            || hitElement is Image
                            || hitElement.Name == "PART_CloseButton"
                            || hitElement.Name == "TextAddress"
                            || hitElement.Name == "BorderToolbar"
                           )
                        {
                            log.Debug(" on hitElement " + hitElement.Name + "  . return;");

                            return;
                        }

                        hitElement = VisualTreeHelper.GetParent(hitElement) as FrameworkElement;
                    }
                }

                // DragMove requires the left button to be down, which holds because this runs on
                // the preview left-button-down event.
                this.DragMove();
            }
        }

        /// <summary>
        /// InvokeAsync runs the modal dialog on the UI thread, so tab code on any thread can await
        /// the result; Owner keeps it centered over and modal to this window, and a null ShowDialog
        /// result counts as false.
        /// </summary>
        public async Task<bool> ShowAlipaymentDialog(string paymentScript)
        {
            return await this.Dispatcher.InvokeAsync(() =>
            {
                var dialog = new AlipaymentWindow(paymentScript)
                {
                    Owner = this,
                };
                return dialog.ShowDialog() ?? false;
            });
        }

        /// <summary>
        /// Posted to the dispatcher so any thread can request a refresh. With no authorization the
        /// badge keeps its current text; member type 20 shows SVIP, 10 shows Pro, and any other
        /// type shows the localized upgrade text.
        /// </summary>
        public void UpdateBadge()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                var authorize = AuthorizeService.GetAuthorize();
                
                var badge = GetButtonBadge();
                if (authorize != null)
                {
                    if (authorize.MemberType == 20)
                    {
                        badge.Content = "SVIP";
                    }    
                    else  if (authorize.MemberType == 10)
                    {
                        badge.Content = "Pro";
                    }    
                    else 
                    {
                        badge.Content = LocUtil.Get("TextUpgradeToPro");
                    }    
                }

            }));
        }

        /// <summary>
        /// The badge lives in the TabControl template, so it is looked up by name on each call.
        /// </summary>
        private Button GetButtonBadge()
        {
            // 获取模板中的元素
            var btn = MainTabControl.Template.FindName("ButtonBadge", MainTabControl) as Button;

            return btn;
        }

        private void ButtonBadge_Click(object sender, RoutedEventArgs e)
        {
            MainTabControl.SelectedIndex = 0;

            // Switches to index 0 and points the home control's web view at the home URL with
            // /user appended.
            HomeTabControl.webview1.CoreWebView2.Navigate(AppConf.HOME_DEFAULT_URL + "/user");
        }
        
        /// <summary>
        /// Keeps each tab at most once in the history with the most recent selection last, which is
        /// the order CloseTabItem searches.
        /// </summary>
        private void MainTabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 更新标签页选择历史
            if (MainTabControl.SelectedItem is TabItem currentSelected)
            {
                if (_tabSelectionHistory.Contains(currentSelected))
                {
                    _tabSelectionHistory.Remove(currentSelected); // 移除重复记录
                }
                _tabSelectionHistory.Add(currentSelected);
            }

            
            // 添加自动滚动逻辑
            if (MainTabControl.SelectedItem is TabItem selectedTab)
            {
                // 直接查找模板中的ScrollViewer
                var scrollViewer = MainTabControl.Template.FindName("PART_ScrollViewer", MainTabControl) as ScrollViewer;
                if (scrollViewer != null)
                {
                    // Deferred to Render so the container exists and its position reflects the
                    // current layout.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var tabContainer = MainTabControl.ItemContainerGenerator.ContainerFromItem(selectedTab) as FrameworkElement;
                        if (tabContainer != null)
                        {
                            var tabBounds = tabContainer.TransformToAncestor(scrollViewer)
                                .Transform(new Point(0, 0));
                            
                            // 检查标签是否在可视区域外
                            if (tabBounds.X < 0 || (tabBounds.X + tabContainer.ActualWidth) > scrollViewer.ViewportWidth)
                            {
                                // 精确滚动到目标位置
                                scrollViewer.ScrollToHorizontalOffset(
                                    scrollViewer.HorizontalOffset + tabBounds.X);
                            }
                        }
                    }), DispatcherPriority.Render);
                }
            }
        }

        private void MainTabControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Runs once the template is applied, catching the case where Window.Loaded fired
                // before the tab strip's template parts were available.
                UpdateTabsLayout();
            }), DispatcherPriority.Render);
        }

        
        // 添加主页按钮点击事件处理
        private void HomeTabButton_Click(object sender, RoutedEventArgs e)
        {
            // 始终切换到主页标签
            MainTabControl.SelectedIndex=0;
        }
        
        // 获取当前打开的Tab绑定的账号
        private List<WebAccount> GetOpenTabAccounts()
        {
            // Returns one entry per tab whose content is a TabContentControl, in strip order;
            // duplicates and null accounts are kept as they are.
            var accounts = new List<WebAccount>();
            for (int i = 0; i < MainTabControl.Items.Count; i++)
            {
                if (MainTabControl.Items[i] is TabItem tab)
                {
                    var content = tab.Content as TabContentControl;
                    if (content != null)
                    {
                        accounts.Add(content.TabAccount);
                    }
                }
            }
            return accounts;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // OnSourceInitialized is the first point at which the HWND exists, so the message hook
            // is added here.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source?.AddHook(WindowProc);
        }

        /// <summary>
        /// Only WM_GETMINMAXINFO is handled; every other message keeps handled false and goes on to
        /// WPF.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0024: // WM_GETMINMAXINFO
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }
            return IntPtr.Zero;
        }
        
        
        /// <summary>
        /// Limits the maximized size to the work area of the window's monitor, so a maximized
        /// window leaves the taskbar visible. Example: monitor (0,0)-(1920,1080) with a bottom
        /// taskbar and work area (0,0)-(1920,1040) gives position (0,0) and size 1920 x 1040; a
        /// 60-pixel taskbar on the left gives position X 60.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            // With no monitor, the structure is written back unchanged.
            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                monitorInfo.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
                GetMonitorInfo(monitor, ref monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork; // 获取工作区，排除任务栏
                RECT rcMonitor = monitorInfo.rcMonitor; // 获取完整的显示器区域
                mmi.ptMaxPosition.X = Math.Abs(rcWorkArea.Left - rcMonitor.Left);
                mmi.ptMaxPosition.Y = Math.Abs(rcWorkArea.Top - rcMonitor.Top);
                mmi.ptMaxSize.X = Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                mmi.ptMaxSize.Y = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);
            }

            Marshal.StructureToPtr(mmi, lParam, true);
        }

        private void InitializeCommands()
        {
            CommandBindings.Add(new CommandBinding(CloseTabCommand, MenuCloseTab_Executed, MenuCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(CloseAccountTabsCommand, MenuCloseAccountTabs_Executed, MenuCommand_CanExecute));
            CommandBindings.Add(new CommandBinding(CloseAllTabsCommand, MenuCloseAllTabs_Executed, MenuCommand_CanExecute));
        }

        /// <summary>
        /// Every tab command is always enabled; each handler checks its own parameter instead.
        /// </summary>
        private void MenuCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MenuCloseTab_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is TabItem tabItem)
            {
                CloseTabItem(tabItem);
            }
        }

        /// <summary>
        /// Closes every non-home tab whose account Id matches the target tab's. Tabs are collected
        /// first because CloseTabItem removes items, and removing from Items while enumerating it
        /// would throw. A target without an account closes nothing.
        /// </summary>
        private void MenuCloseAccountTabs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is TabItem targetTab)
            {
                // 获取基准账户
                var tabContent = targetTab.Content as TabContentControl;
                var account = tabContent?.TabAccount;
                if (account != null)
                {
                    // 遍历查找同账户Tab
                    var accountTabs = new List<TabItem>();
                    foreach (var item in MainTabControl.Items)
                    {
                        if (item is TabItem tab && tab != HomeTab &&
                            tab.Content is TabContentControl content &&
                            content.TabAccount != null &&
                            content.TabAccount.Id == account.Id)
                        {
                            accountTabs.Add(tab);
                        }
                    }
                    
                    // 执行批量关闭
                    foreach (var tab in accountTabs)
                    {
                        CloseTabItem(tab);
                    }
                }
            }
        }

        private void MenuCloseAllTabs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Collected before closing for the same reason as above; the home tab is excluded, so
            // tabCounter returns to 1 and the home tab ends up selected.
            var tabsToClose = new List<TabItem>();
            foreach (var item in MainTabControl.Items)
            {
                if (item is TabItem tab && tab != HomeTab)
                {
                    tabsToClose.Add(tab);
                }
            }
            
            foreach (var tab in tabsToClose)
            {
                CloseTabItem(tab);
            }
        }
    }
}
