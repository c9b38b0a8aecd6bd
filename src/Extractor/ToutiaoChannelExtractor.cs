using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    /// <summary>
    /// Matches Toutiao "/c/user/" URLs, supplies the script file name for them, and runs the given
    /// script in the WebView2, parsing the JSON string it returns.
    /// </summary>
    public class ToutiaoChannelExtractor : IChannelExtractor
    {
        /// <summary>
        /// Only the https www host form matches; a bare "toutiao.com" URL does not.
        /// </summary>
        public bool CanHandle(string url) => url.StartsWith("https://www.toutiao.com/c/user/");

        public string ScriptFileName => "www.toutiao.com_c_user.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            return JToken.Parse(result);
        }
    }
}
