/*
 * Holds the folder where every service keeps its files, built as AppConf.AppDataDir joined with
 * the program name. Initialize must run before the other services ask for paths; until then
 * GetDataDirectory returns an empty string, and paths built from it become relative.
 */
using System.IO;
using OctoIsBusyApp.Core;

namespace OctoIsBusyApp.Service
{
    /// <summary>
    /// 数据目录服务，数据目录为 AppConf.AppDataDir 下以程序名命名的文件夹
    /// </summary>
    public class AppDataDirectoryService
    {
        private static string dataDirectory = "";

        /// <summary>
        /// 创建数据目录及其 Assets、Assets/favicons 子目录
        /// </summary>
        public static void Initialize(string appName)
        {
            dataDirectory = Path.Combine(AppConf.AppDataDir, appName);
            // CreateDirectory also makes every missing parent, so this one call creates the data
            // directory, Assets and Assets/favicons, and does nothing if they already exist.
            Directory.CreateDirectory(Path.Combine(dataDirectory, "Assets", "favicons"));
        }

        /// <summary>
        /// 取得数据目录
        /// </summary>
        public static string GetDataDirectory()
        {
            return dataDirectory;
        }
    }
}
