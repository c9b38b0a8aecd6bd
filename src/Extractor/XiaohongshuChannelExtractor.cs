using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    /// <summary>
    /// Matches Xiaohongshu user profile URLs by prefix, names the script to load for them, and runs
    /// that script in the WebView2 page, returning its parsed JSON.
    /// </summary>
    public class XiaohongshuChannelExtractor : IChannelExtractor
    {
        /// <summary>
        /// Deeper profile paths and query strings after this prefix still match.
        /// </summary>
        public bool CanHandle(string url) => url.StartsWith("https://www.xiaohongshu.com/user/profile/");

        public string ScriptFileName => "www.xiaohongshu.com_user_profile.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            return JToken.Parse(result);
        }
    }
}
