/*
 * Creates the four tables of the app's SQLite database, data.db in the data directory, and opens
 * connections to it. Initialize runs each schema statement on one connection; the other services
 * open their own short-lived connection through CreateConnection for each call.
 */
using System.Data.SQLite;
using System.IO;

namespace OctoIsBusyApp.Service
{
    /// <summary>
    /// SQLite 数据库服务，数据库文件位于数据目录
    /// </summary>
    public class SQLiteService
    {
        /// <summary>
        /// 建表语句，列名与各服务中的 SQL 一致
        /// </summary>
        private static readonly string[] schema =
        {
            @"CREATE TABLE IF NOT EXISTS WebAccount (
                Id INTEGER PRIMARY KEY AUTOINCREMENT, AccountName TEXT, Platform TEXT, Cookies TEXT,
                Avatar TEXT, FileId TEXT, Url TEXT, UserId TEXT, FollowCount TEXT, VideoCount TEXT,
                ArticleCount TEXT, LikeCount TEXT, Description TEXT, Memo TEXT, LoginName TEXT,
                LoginPassword TEXT, LoginPhone TEXT, LoginEmail TEXT)",
            @"CREATE TABLE IF NOT EXISTS MediaDownloadTask (
                Id INTEGER PRIMARY KEY AUTOINCREMENT, WebAccountId INTEGER NOT NULL DEFAULT 0,
                Title TEXT, Url TEXT, Platform TEXT, SaveAs TEXT, StartTime TEXT, EndTime TEXT,
                Message TEXT, Progress INTEGER NOT NULL DEFAULT 0, State INTEGER NOT NULL DEFAULT 0,
                Deleted INTEGER NOT NULL DEFAULT 0)",
            @"CREATE TABLE IF NOT EXISTS WebWatch (
                Id INTEGER PRIMARY KEY AUTOINCREMENT, Platform TEXT, Avatar TEXT, Title TEXT, UserId TEXT,
                Follower INTEGER, VideoCount INTEGER, ArticleCount INTEGER, Url TEXT, WatchType INTEGER,
                Description TEXT, Memo TEXT)",
            @"CREATE TABLE IF NOT EXISTS UserSetting (Key TEXT PRIMARY KEY, Value TEXT)"
        };

        /// <summary>
        /// 创建数据表
        /// </summary>
        public static void Initialize()
        {
            // Every statement uses IF NOT EXISTS, so running this on each start is harmless and
            // leaves existing tables and rows unchanged.
            using (var connection = CreateConnection())
            {
                foreach (var sql in schema)
                {
                    // Statements are run one at a time, each with its own command.
                    using (var command = new SQLiteCommand(sql, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 打开一个连接；下载线程也会写库，所以遇锁时等待
        /// </summary>
        public static SQLiteConnection CreateConnection()
        {
            // Relies on AppDataDirectoryService.Initialize having run; before that the directory
            // is empty and the file resolves against the working directory.
            var dbFile = Path.Combine(AppDataDirectoryService.GetDataDirectory(), "data.db");
            // BusyTimeout is in milliseconds: a locked database is retried for up to 10 seconds
            // before the command fails.
            var connection = new SQLiteConnection($"Data Source={dbFile};BusyTimeout=10000");
            connection.Open();
            // Returned open; the caller owns the connection and must dispose it.
            return connection;
        }
    }
}
