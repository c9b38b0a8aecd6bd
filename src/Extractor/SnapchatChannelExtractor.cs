using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    /// <summary>
    /// Matches Snapchat pages under the "/@" path, names its script file, and runs the given script
    /// in the WebView2 page, parsing its JSON-encoded result.
    /// </summary>
    public class SnapchatChannelExtractor : IChannelExtractor
    {
        public bool CanHandle(string url) => url.StartsWith("https://www.snapchat.com/@");

        public string ScriptFileName => "www.snapchat.com_@.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            // If the script result is not valid JSON text, JToken.Parse throws.
            return JToken.Parse(result);
        }
    }
}
