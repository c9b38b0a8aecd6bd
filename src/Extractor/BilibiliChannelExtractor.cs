using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    /// <summary>
    /// Selects Bilibili space pages by a case-sensitive URL prefix, names the bundled script to run
    /// there, and returns that script's result parsed as JSON.
    /// </summary>
    public class BilibiliChannelExtractor : IChannelExtractor
    {
        public bool CanHandle(string url) => url.StartsWith("https://space.bilibili.com/");

        public string ScriptFileName => "space.bilibili.com.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            // ExecuteScriptAsync yields the script result JSON-encoded, and an undefined result
            // arrives as "null", which parses to a null JValue.
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            return JToken.Parse(result);
        }
    }
}
