/*
 * Reads and writes rows of the SQLite WebWatch table, one record per watched URL. Each method gets
 * its own connection from SQLiteService.CreateConnection and disposes it before returning, so
 * calls share no state. Reads map columns into WebWatch objects, turning NULL text into empty
 * strings and NULL numbers into 0. Save uses Url as the key for insert-or-update. The single-row
 * lookups return null when no row matches, while List returns an empty list.
 */
using OctoIsBusyApp.Entity;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace OctoIsBusyApp.Service
{
    /// <summary>
    /// WebWatch 服务类
    /// </summary>
    public class WebWatchService
    {
        /// <summary>
        /// 查询所有 WebWatch 数据
        /// </summary>
        /// <param name="title">数据标题</param>
        /// <param name="url">URL</param>
        /// <returns>WebWatch 数据列表</returns>
        public static List<WebWatch> List(string title, string url)
        {
            // The result list, which stays empty when no row matches.
            var webWatches = new List<WebWatch>();

            // 构造 SQL 查询语句
            var query = "SELECT * FROM WebWatch WHERE 1=1";
            // WHERE 1=1 lets each optional filter be appended with AND without tracking which one
            // comes first; parameter names and values are collected here and bound later.
            var parameters = new List<SQLiteParameter>();

            if (!string.IsNullOrEmpty(title))
            {
                query += " AND Title LIKE @Title";
                // The value is wrapped in % for a substring match, so title "cat" matches "Black
                // cat"; a % or _ in the input still acts as a LIKE wildcard. With both filters
                // null or empty, every row is returned.
                parameters.Add(new SQLiteParameter("@Title", $"%{title}%"));
            }

            if (!string.IsNullOrEmpty(url))
            {
                query += " AND Url LIKE @Url";
                parameters.Add(new SQLiteParameter("@Url", $"%{url}%"));
            }

            try
            {
                // The connection and command are disposed when the block ends, even when an
                // exception is thrown.
                using (var connection = SQLiteService.CreateConnection())
                using (var command = new SQLiteCommand(query, connection))
                {
                    // 添加参数
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Id is converted without a DBNull check; NULL text columns become ""
                            // and NULL numeric columns become 0.
                            var webWatch = new WebWatch
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Platform = reader["Platform"] as string ?? "",
                                Avatar = reader["Avatar"] as string ?? "",
                                Title = reader["Title"] as string ?? "",
                                UserId = reader["UserId"] as string ?? "",
                                Follower = reader["Follower"] != DBNull.Value ? Convert.ToInt32(reader["Follower"]) : 0,
                                VideoCount = reader["VideoCount"] != DBNull.Value ? Convert.ToInt32(reader["VideoCount"]) : 0,
                                ArticleCount = reader["ArticleCount"] != DBNull.Value ? Convert.ToInt32(reader["ArticleCount"]) : 0,
                                Url = reader["Url"] as string ?? "",
                                WatchType = reader["WatchType"] != DBNull.Value ? Convert.ToInt32(reader["WatchType"]) : 0,
                                Description = reader["Description"] as string ?? "",
                                Memo = reader["Memo"] as string ?? ""
                            };

                            webWatches.Add(webWatch);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 日志或异常处理
                Console.WriteLine($"查询WebWatch数据时出错: {ex.Message}");
                // The bare throw rethrows after logging and keeps the original stack trace.
                throw;
            }

            return webWatches;
        }

        /// <summary>
        /// 根据 ID 查询
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>追踪</returns>
        public static WebWatch Get(long id)
        {
            // The id is a long here, but it is read into WebWatch.Id with Convert.ToInt32.
            string sqlQuery = "SELECT * FROM WebWatch WHERE Id = @Id";
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sqlQuery, connection))
            {
                command.Parameters.AddWithValue("@Id", id);
                using (var reader = command.ExecuteReader())
                {
                    // Only the first row is read; null is returned when the id matches nothing.
                    if (reader.Read())
                    {
                        var webWatch = new WebWatch
                        {
                            Id = Convert.ToInt32(reader["Id"]),
                            Platform = reader["Platform"] as string ?? "",
                            Avatar = reader["Avatar"] as string ?? "",
                            Title = reader["Title"] as string ?? "",
                            UserId = reader["UserId"] as string ?? "",
                            Follower = reader["Follower"] != DBNull.Value ? Convert.ToInt32(reader["Follower"]) : 0,
                            VideoCount = reader["VideoCount"] != DBNull.Value ? Convert.ToInt32(reader["VideoCount"]) : 0,
                            ArticleCount = reader["ArticleCount"] != DBNull.Value ? Convert.ToInt32(reader["ArticleCount"]) : 0,
                            Url = reader["Url"] as string ?? "",
                            WatchType = reader["WatchType"] != DBNull.Value ? Convert.ToInt32(reader["WatchType"]) : 0,
                            Description = reader["Description"] as string ?? "",
                            Memo = reader["Memo"] as string ?? ""
                        };

                        return webWatch;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 根据 URL 查询追踪
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns>追踪</returns>
        public static WebWatch Get(string url)
        {
            string sqlQuery = "SELECT * FROM WebWatch WHERE Url = @Url";
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sqlQuery, connection))
            {
                command.Parameters.AddWithValue("@Url", url);
                using (var reader = command.ExecuteReader())
                {
                    // When several rows share a Url, only the first one read is returned.
                    if (reader.Read())
                    {
                        var webWatch = new WebWatch
                        {
                            Id = Convert.ToInt32(reader["Id"]),
                            Platform = reader["Platform"] as string ?? "",
                            Avatar = reader["Avatar"] as string ?? "",
                            Title = reader["Title"] as string ?? "",
                            UserId = reader["UserId"] as string ?? "",
                            Follower = reader["Follower"] != DBNull.Value ? Convert.ToInt32(reader["Follower"]) : 0,
                            VideoCount = reader["VideoCount"] != DBNull.Value ? Convert.ToInt32(reader["VideoCount"]) : 0,
                            ArticleCount = reader["ArticleCount"] != DBNull.Value ? Convert.ToInt32(reader["ArticleCount"]) : 0,
                            Url = reader["Url"] as string ?? "",
                            WatchType = reader["WatchType"] != DBNull.Value ? Convert.ToInt32(reader["WatchType"]) : 0,
                            Description = reader["Description"] as string ?? "",
                            Memo = reader["Memo"] as string ?? ""
                        };

                        return webWatch;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 增加或更新
        /// </summary>
        /// <param name="webWatch">对象</param>
        /// <returns>追踪</returns>
        public static WebWatch Save(WebWatch webWatch)
        {
            // Url serves as the key: a positive count selects UPDATE and zero selects INSERT.
            string checkQuery = "SELECT COUNT(*) FROM WebWatch WHERE Url = @Url";

            // Id is not in the SET list, so an update keeps the row's id and leaves webWatch.Id as
            // the caller set it.
            string sqlUpdate = @"UPDATE WebWatch SET 
                        Avatar = @Avatar, 
                        Title = @Title, 
                        UserId = @UserId, 
                        Follower = @Follower, 
                        VideoCount = @VideoCount, 
                        ArticleCount = @ArticleCount, 
                        Platform = @Platform, 
                        WatchType = @WatchType, 
                        Description = @Description, 
                        Memo = @Memo 
                        WHERE Url = @Url";
            string sqlInsert = @"INSERT INTO WebWatch 
                        (Avatar, Title, UserId, Follower, VideoCount, ArticleCount, Url, Platform, WatchType, Description, Memo) 
                        VALUES 
                        (@Avatar, @Title, @UserId, @Follower, @VideoCount, @ArticleCount, @Url, @Platform, @WatchType, @Description, @Memo)";

            using (SQLiteConnection connection = SQLiteService.CreateConnection())
            {
                using (SQLiteCommand checkCommand = new SQLiteCommand(checkQuery, connection))
                {
                    checkCommand.Parameters.AddWithValue("@Url", webWatch.Url);
                    // ExecuteScalar returns the COUNT(*) value, which is converted to int.
                    int count = Convert.ToInt32(checkCommand.ExecuteScalar());
                    if (count > 0)
                    {
                        // Each parameter name matches a placeholder in sqlUpdate, and @Url binds
                        // the WHERE clause, so every row with that Url is updated.
                        using (SQLiteCommand updateCommand = new SQLiteCommand(sqlUpdate, connection))
                        {
                            updateCommand.Parameters.AddWithValue("@Avatar", webWatch.Avatar);
                            updateCommand.Parameters.AddWithValue("@Title", webWatch.Title);
                            updateCommand.Parameters.AddWithValue("@UserId", webWatch.UserId);
                            updateCommand.Parameters.AddWithValue("@Follower", webWatch.Follower);
                            updateCommand.Parameters.AddWithValue("@VideoCount", webWatch.VideoCount);
                            updateCommand.Parameters.AddWithValue("@ArticleCount", webWatch.ArticleCount);
                            updateCommand.Parameters.AddWithValue("@Url", webWatch.Url);
                            updateCommand.Parameters.AddWithValue("@Platform", webWatch.Platform);
                            updateCommand.Parameters.AddWithValue("@WatchType", webWatch.WatchType);
                            updateCommand.Parameters.AddWithValue("@Description", webWatch.Description);
                            updateCommand.Parameters.AddWithValue("@Memo", webWatch.Memo);
                            updateCommand.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // The insert binds the same eleven values; Id is not in the column list,
                        // so SQLite assigns it.
                        using (SQLiteCommand insertCommand = new SQLiteCommand(sqlInsert, connection))
                        {
                            insertCommand.Parameters.AddWithValue("@Avatar", webWatch.Avatar);
                            insertCommand.Parameters.AddWithValue("@Title", webWatch.Title);
                            insertCommand.Parameters.AddWithValue("@UserId", webWatch.UserId);
                            insertCommand.Parameters.AddWithValue("@Follower", webWatch.Follower);
                            insertCommand.Parameters.AddWithValue("@VideoCount", webWatch.VideoCount);
                            insertCommand.Parameters.AddWithValue("@ArticleCount", webWatch.ArticleCount);
                            insertCommand.Parameters.AddWithValue("@Url", webWatch.Url);
                            insertCommand.Parameters.AddWithValue("@Platform", webWatch.Platform);
                            insertCommand.Parameters.AddWithValue("@WatchType", webWatch.WatchType);
                            insertCommand.Parameters.AddWithValue("@Description", webWatch.Description);
                            insertCommand.Parameters.AddWithValue("@Memo", webWatch.Memo);
                            insertCommand.ExecuteNonQuery();

                            // LastInsertRowId is read on the same connection right after the
                            // insert, so it is the new row's id; Convert.ToInt32 throws
                            // OverflowException above int.MaxValue.
                            webWatch.Id = Convert.ToInt32(connection.LastInsertRowId);
                        }
                    }
                }
            }

            // The same object is returned, with Id filled in only on the insert path.
            return webWatch;
        }

        /// <summary>
        /// 删除追踪
        /// </summary>
        /// <param name="id">Id</param>
        public static void Remove(int id)
        {
            string sqlDelete = "DELETE FROM WebWatch WHERE Id = @Id";

            using (SQLiteConnection connection = SQLiteService.CreateConnection())
            using (SQLiteCommand deleteCommand = new SQLiteCommand(sqlDelete, connection))
            {
                deleteCommand.Parameters.AddWithValue("@Id", id);
                // Deletes the row with that id; when nothing matches, the call does nothing and
                // throws nothing.
                deleteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 删除追踪
        /// </summary>
        /// <param name="url">追踪 URL</param>
        public static void Remove(string url)
        {
            string sqlDelete = "DELETE FROM WebWatch WHERE Url = @Url";

            using (SQLiteConnection connection = SQLiteService.CreateConnection())
            using (SQLiteCommand deleteCommand = new SQLiteCommand(sqlDelete, connection))
            {
                deleteCommand.Parameters.AddWithValue("@Url", url);
                // Removes every row whose Url matches exactly, so duplicates are deleted together.
                deleteCommand.ExecuteNonQuery();
            }
        }
    }
}
