using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    public class InstagramChannelExtractor : IChannelExtractor
    {
        public bool CanHandle(string url) => url.StartsWith("https://www.instagram.com/");

        public string ScriptFileName => "www.instagram.com.js";

        public async Task<JToken> ExtractAsync(WebView2 webview, string scriptContent)
        {
            // ExecuteScriptAsync hands back JSON text of the script's result for parsing here.
            var result = await webview.CoreWebView2.ExecuteScriptAsync(scriptContent);
            return JToken.Parse(result);
        }
    }
}
