using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    /// <summary>
    /// Handles TikTok "/@" profile URLs, names the matching script file, and evaluates the supplied
    /// script in the page, returning the result as a parsed JToken.
    /// </summary>
    public class TiktokChannelExtractor : IChannelExtractor
    {
        public bool CanHandle(string url) => url.StartsWith("https://www.tiktok.com/@");

        public string ScriptFileName => "www.tiktok.com_@.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            // Needs CoreWebView2 to be initialized before this call.
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            return JToken.Parse(result);
        }
    }
}
