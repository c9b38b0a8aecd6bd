/*
 * Declares delegate signatures only, nested inside DelegateHelper; no instances are created or
 * invoked here, so callers refer to them as, for example, DelegateHelper.AddNewTabDelegate.
 */
using OctoIsBusyApp.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace OctoIsBusyApp.Core
{
    public class DelegateHelper
    {
        /// <summary>
        /// 用于更新选项卡标题的委托
        /// </summary>
        public delegate void UpdateTabTitleDelegate(string title);

        public delegate void UpdateBadgeDelegate();

        /// <summary>
        /// 用于更新选项卡LOGO的委托
        /// </summary>
        public delegate void UpdateTabLogoDelegate(string logo);

        public delegate void UpdateTabAccountNameDelegate(string accountName);

        /// <summary>
        /// Receives a URL, a WebAccount and a caller-chosen tab id string; the delegate returns
        /// nothing.
        /// </summary>
        public delegate void AddNewTabDelegate(string url, WebAccount account, string tabId);

        /// <summary>
        /// Returns the list of WebAccount objects associated with the tabs that are currently open.
        /// </summary>
        public delegate List<WebAccount> GetOpenTabAccountsDelegate();

        public delegate MainWindow GetMainWindowDelegate();

        public delegate TabItem GetTabItemDelegate();

        /// <summary>
        /// 获得当前网页的WebAccount
        /// </summary>
        public delegate WebAccount GetTabWebAccountDelegate();

        /// <summary>
        /// The only result passed back is the awaited bool.
        /// </summary>
        public delegate Task<bool> ShowAlipaymentDialogDelegate(string paymentScript);
    }
}
