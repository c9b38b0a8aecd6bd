using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

namespace OctoIsBusyApp.Extractor
{
    /// <summary>
    /// Detects X or Twitter profile URLs with a regular expression, names its script file, and runs
    /// the supplied script in the page, parsing the returned JSON.
    /// </summary>
    public class XChannelExtractor : IChannelExtractor
    {
        public bool CanHandle(string url) => Regex.IsMatch(url, @"^https?://(?:www\.|mobile\.)?(?:x\.com|twitter\.com)/(?!(?:home|search|explore|notifications|messages|settings)\b)[a-zA-Z0-9_]{1,15}/?(\?.*)?$", RegexOptions.IgnoreCase);

        public string ScriptFileName => "x.com.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            return JToken.Parse(result);
        }
    }
}
