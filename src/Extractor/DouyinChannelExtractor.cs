using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    /// <summary>
    /// Handles Douyin user-page URLs by exact prefix, names its matching script file, and runs the
    /// given script text in the WebView2 page, parsing the returned JSON.
    /// </summary>
    public class DouyinChannelExtractor : IChannelExtractor
    {
        /// <summary>
        /// Plain StartsWith is case-sensitive, so an uppercase scheme or host does not match.
        /// </summary>
        public bool CanHandle(string url) => url.StartsWith("https://www.douyin.com/user/");

        public string ScriptFileName => "www.douyin.com_user.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            return JToken.Parse(result);
        }
    }
}
