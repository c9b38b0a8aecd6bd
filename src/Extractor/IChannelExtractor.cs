/*
 * Contract each per-site extractor meets: URL test, script file name, and script execution
 * returning JSON.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace OctoIsBusyApp.Extractor
{
    public interface IChannelExtractor
    {
        bool CanHandle(string url);
        string ScriptFileName { get; }
        Task<JToken> ExtractAsync(WebView2 webview, string scriptContent);
    }
}
