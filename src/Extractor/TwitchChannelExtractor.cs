using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    public class TwitchChannelExtractor : IChannelExtractor
    {
        /// <summary>
        /// Root pages and non-channel paths pass this prefix test as well.
        /// </summary>
        public bool CanHandle(string url) => url.StartsWith("https://www.twitch.tv/");

        public string ScriptFileName => "www.twitch.tv.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            return JToken.Parse(result);
        }
    }
}
