using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using OctoIsBusyApp.Entity;

namespace OctoIsBusyApp.Service
{
    /// <summary>
    /// Cookie 服务：账户 Cookie 的 JSON 与 Netscape 格式，及 Cookie 文件
    /// </summary>
    public class CookieService
    {
        /// <summary>
        /// 保存在 WebAccount.Cookies 中的 JSON
        /// </summary>
        public static string GetCookiesJson(List<CookieItem> cookieItems)
        {
            return JsonConvert.SerializeObject(cookieItems);
        }

        /// <summary>
        /// Netscape Cookie 文件内容，yt-dlp 通过 --cookies 读取
        /// </summary>
        public static string GetCookieInNetscape(List<CookieItem> cookieItems)
        {
            var sb = new StringBuilder("# Netscape HTTP Cookie File\n");
            foreach (var item in cookieItems)
            {
                var domain = item.IsHttpOnly ? "#HttpOnly_" + item.Domain : item.Domain;
                var includeSubdomains = item.Domain.StartsWith(".") ? "TRUE" : "FALSE";
                var secure = item.IsSecure ? "TRUE" : "FALSE";
                var expires = item.IsSession ? 0 : new DateTimeOffset(item.Expires).ToUnixTimeSeconds();
                sb.Append($"{domain}\t{includeSubdomains}\t{item.Path}\t{secure}\t{expires}\t{item.Name}\t{item.Value}\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 写入数据目录下 Cookies 文件夹中的 Cookie 文件
        /// </summary>
        public static void WriteCookieFile(string fileName, string text)
        {
            var path = GetCookieFilePath(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// 账户 FileId 对应的 Cookie 文件路径
        /// </summary>
        public static string GetCookieFilePath(string fileId)
        {
            return Path.Combine(AppDataDirectoryService.GetDataDirectory(), "Cookies", fileId);
        }
    }
}
