using System;
using System.Collections.Generic;

namespace OctoIsBusyApp.Util
{
    public class UrlUtil
    {
        /// <summary>
        /// Second-level labels that, under a two-letter country code, form a two-part suffix such
        /// as com.cn or co.uk.
        /// </summary>
        private static readonly HashSet<string> secondLevelLabels = new HashSet<string> { "com", "net", "org", "gov", "edu", "co", "ac" };

        /// <summary>
        /// The host of a URL: "https://www.youtube.com/@a" gives "www.youtube.com".
        /// </summary>
        public static string GetUrlDomain(string url)
        {
            return new Uri(url).Host;
        }

        /// <summary>
        /// The registrable domain of a URL or a bare host: "www.youtube.com" gives "youtube.com",
        /// "www.example.com.cn" gives "example.com.cn".
        /// </summary>
        public static string GetRootDomain(string urlOrHost)
        {
            var host = urlOrHost.Contains("://") ? GetUrlDomain(urlOrHost) : urlOrHost;
            var labels = host.Split('.');
            if (labels.Length < 3)
            {
                return host;
            }
            var count = labels[^1].Length == 2 && secondLevelLabels.Contains(labels[^2]) ? 3 : 2;
            return string.Join(".", labels[^count..]);
        }
    }
}
