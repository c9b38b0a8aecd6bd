using System;

namespace OctoIsBusyApp.Entity
{
    /// <summary>
    /// 一个 Cookie，字段与 WebView2 的 CookieManager 给出的一致
    /// </summary>
    public class CookieItem
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Domain { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// 过期时间，会话 Cookie 不使用
        /// </summary>
        public DateTime Expires { get; set; }

        public bool IsSecure { get; set; }

        public bool IsHttpOnly { get; set; }

        public bool IsSession { get; set; }
    }
}
