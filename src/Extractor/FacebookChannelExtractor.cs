using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    /// <summary>
    /// Handles Facebook profile.php pages that begin with an id query, names its script file, and
    /// parses whatever JSON the injected script returns from the page.
    /// </summary>
    public class FacebookChannelExtractor : IChannelExtractor
    {
        /// <summary>
        /// The prefix ends at "id" without "=", so any query name starting with "id" also passes.
        /// </summary>
        public bool CanHandle(string url) => url.StartsWith("https://www.facebook.com/profile.php?id");

        public string ScriptFileName => "www.facebook.com.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            return JToken.Parse(result);
        }
    }
}
