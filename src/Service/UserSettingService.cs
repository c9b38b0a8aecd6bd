/*
 * Reads and writes string settings in the UserSetting table, one row per key, and builds the
 * repository and session folder paths from the settings and the data directory. Each method opens
 * and disposes its own connection, so calls do not depend on one another.
 * AppDataDirectoryService.Initialize and SQLiteService.Initialize must have run before these
 * methods are used.
 */
using System.Data.SQLite;
using System.IO;
using OctoIsBusyApp.Entity;

namespace OctoIsBusyApp.Service
{
    /// <summary>
    /// 用户设置服务
    /// </summary>
    public class UserSettingService
    {
        /// <summary>
        /// 下载仓库目录的设置键
        /// </summary>
        public const string REPOSITORY_DIR = "repository-dir";

        /// <summary>
        /// 仅在键不存在时保存默认值
        /// </summary>
        public static void InitSetting(string key, string value)
        {
            // Key is the primary key, so OR IGNORE skips the insert when the key exists and keeps
            // the user's value.
            const string sql = "INSERT OR IGNORE INTO UserSetting (Key, Value) VALUES (@Key, @Value)";
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@Key", key);
                command.Parameters.AddWithValue("@Value", value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 取得设置，不存在时返回 null
        /// </summary>
        public static UserSetting GetSetting(string key)
        {
            const string sql = "SELECT Key, Value FROM UserSetting WHERE Key = @Key";
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@Key", key);
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A NULL column is read as an empty string, so a stored row never gives a
                        // null Value.
                        return new UserSetting
                        {
                            Key = reader["Key"] as string ?? "",
                            Value = reader["Value"] as string ?? ""
                        };
                    }
                }
            }
            // Callers use ?. on the result, so a missing key reads as null, not as an empty
            // setting.
            return null;
        }

        /// <summary>
        /// 新增或替换设置
        /// </summary>
        public static void SaveSetting(string key, string value)
        {
            // OR REPLACE overwrites the row with the same key, so saving twice keeps one row with
            // the last value.
            const string sql = "INSERT OR REPLACE INTO UserSetting (Key, Value) VALUES (@Key, @Value)";
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@Key", key);
                command.Parameters.AddWithValue("@Value", value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 未设置时以数据目录下的 Repository 为下载仓库，并创建该目录
        /// </summary>
        public static void InitRepositoryDir()
        {
            // The default is stored only on first run; the directory is then created from the
            // stored value, so a user-chosen folder is created too.
            InitSetting(REPOSITORY_DIR, Path.Combine(AppDataDirectoryService.GetDataDirectory(), "Repository"));
            Directory.CreateDirectory(GetRepositoryRoot());
        }

        /// <summary>
        /// 取得下载仓库目录
        /// </summary>
        public static string GetRepositoryRoot()
        {
            // Gives "" when the setting is missing, and Path.Combine then builds relative paths
            // from it.
            return GetSetting(REPOSITORY_DIR)?.Value ?? "";
        }

        /// <summary>
        /// 创建会话目录
        /// </summary>
        public static void InitSessionDir()
        {
            Directory.CreateDirectory(GetSessionDir());
        }

        /// <summary>
        /// 会话目录，每个 WebView2 会话目录的上级
        /// </summary>
        public static string GetSessionDir()
        {
            // Tabs add session_ plus the account id under this folder, for example session_0 for
            // the browser's own account.
            return Path.Combine(AppDataDirectoryService.GetDataDirectory(), "Sessions");
        }
    }
}
