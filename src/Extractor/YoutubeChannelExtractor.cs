using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    /// <summary>
    /// Handles YouTube "/@" handle URLs, names the matching script file, and evaluates the supplied
    /// script in the WebView2 page, returning its result as a parsed JToken.
    /// </summary>
    public class YoutubeChannelExtractor : IChannelExtractor
    {
        public bool CanHandle(string url) => url.StartsWith("https://www.youtube.com/@");

        public string ScriptFileName => "www.youtube.com_@.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            return JToken.Parse(result);
        }
    }
}
