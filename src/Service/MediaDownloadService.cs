/*
 * Stores media download tasks in the SQLite table MediaDownloadTask, opening a new connection from
 * SQLiteService for every call. Tasks move between integer State values through these methods:
 * CreateTask inserts with the caller's State, QueueTask sets 0, UpdateTaskProgress sets 10 while
 * below 100 and 20 at 100, StopTask and StopTasks set 21, and AbortTask sets 22. Removal is soft:
 * RemoveTask sets Deleted to 1, and both list queries skip such rows. Every read maps a row the
 * same way, turning null text columns into empty strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using OctoIsBusyApp.Entity;

namespace OctoIsBusyApp.Service {
    public class MediaDownloadService {
        /// <summary>
        /// Returns tasks in State 0 that are not deleted, oldest StartTime first. StartTime is
        /// compared as stored text, so the order is chronological only when all values share a
        /// sortable layout such as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static List<MediaDownloadTask> ListWaitTasks() {
            var list = new List<MediaDownloadTask>();
            string sql = "SELECT * FROM MediaDownloadTask WHERE Deleted = 0 AND State = 0 ORDER BY StartTime ASC";
            
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // "as string ?? """ turns DBNull into an empty string, but the integer columns
                    // must hold values, because Convert.ToInt32 throws on DBNull.
                    var task = new MediaDownloadTask {
                        Id = Convert.ToInt32(reader["id"]),
                        WebAccountId = Convert.ToInt32(reader["WebAccountId"]),
                        Title = reader["Title"] as string ?? "",
                        Url = reader["Url"] as string ?? "",
                        Platform = reader["Platform"] as string ?? "",
                        SaveAs = reader["SaveAs"] as string ?? "",
                        StartTime = reader["StartTime"] as string ?? "",
                        EndTime = reader["EndTime"] as string ?? "",
                        Message = reader["Message"] as string ?? "",
                        Progress = Convert.ToInt32(reader["Progress"]),
                        State = Convert.ToInt32(reader["State"]),
                        Deleted = Convert.ToInt32(reader["Deleted"])
                    };
                    list.Add(task);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns every task that is not deleted, in any state, with the newest StartTime first.
        /// </summary>
        public static List<MediaDownloadTask> ListTasks() {
            var list = new List<MediaDownloadTask>();
            string sql = "SELECT * FROM MediaDownloadTask WHERE Deleted = 0 ORDER BY StartTime DESC";
            
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var task = new MediaDownloadTask {
                        Id = Convert.ToInt32(reader["id"]),
                        WebAccountId = Convert.ToInt32(reader["WebAccountId"]),
                        Title = reader["Title"] as string ?? "",
                        Url = reader["Url"] as string ?? "",
                        Platform = reader["Platform"] as string ?? "",
                        SaveAs = reader["SaveAs"] as string ?? "",
                        StartTime = reader["StartTime"] as string ?? "",
                        EndTime = reader["EndTime"] as string ?? "",
                        Message = reader["Message"] as string ?? "",
                        Progress = Convert.ToInt32(reader["Progress"]),
                        State = Convert.ToInt32(reader["State"]),
                        Deleted = Convert.ToInt32(reader["Deleted"])
                    };
                    list.Add(task);
                }
            }

            return list;
        }

        /// <summary>
        /// Has no Deleted filter, so a removed task is still returned. It returns null when no row
        /// has the id.
        /// </summary>
        public static MediaDownloadTask? GetTask(long id) {
            string sql = "SELECT * FROM MediaDownloadTask WHERE Id = @Id";
            
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection)) {
                command.Parameters.AddWithValue("@Id", id);
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        // Returning inside the loop means only the first matching row is ever
                        // mapped.
                        return new MediaDownloadTask {
                            Id = Convert.ToInt32(reader["id"]),
                            WebAccountId = Convert.ToInt32(reader["WebAccountId"]),
                            Title = reader["Title"] as string ?? "",
                            Url = reader["Url"] as string ?? "",
                            Platform = reader["Platform"] as string ?? "",
                            SaveAs = reader["SaveAs"] as string ?? "",
                            StartTime = reader["StartTime"] as string ?? "",
                            EndTime = reader["EndTime"] as string ?? "",
                            Message = reader["Message"] as string ?? "",
                            Progress = Convert.ToInt32(reader["Progress"]),
                            State = Convert.ToInt32(reader["State"]),
                            Deleted = Convert.ToInt32(reader["Deleted"])
                        };
                    }
                }
            }
            return null;
        }

        public static void CreateTask(MediaDownloadTask task) {
            // Id is left out so that SQLite assigns it, and Deleted is fixed at 0 whatever the
            // object holds.
            string sql = "INSERT INTO MediaDownloadTask (WebAccountId, Title, Url, Platform, SaveAs, StartTime, EndTime, Message, Progress, State, Deleted) VALUES (@WebAccountId, @Title, @Url, @Platform, @SaveAs, @StartTime, @EndTime, @Message, @Progress, @State, 0)";
            
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@WebAccountId", task.WebAccountId);
                command.Parameters.AddWithValue("@Title", task.Title);
                command.Parameters.AddWithValue("@Url", task.Url);
                command.Parameters.AddWithValue("@Platform", task.Platform);
                command.Parameters.AddWithValue("@SaveAs", task.SaveAs);
                command.Parameters.AddWithValue("@StartTime", task.StartTime);
                command.Parameters.AddWithValue("@EndTime", task.EndTime);
                command.Parameters.AddWithValue("@Message", task.Message);
                command.Parameters.AddWithValue("@Progress", task.Progress);
                command.Parameters.AddWithValue("@State", task.State);
                command.ExecuteNonQuery();
                
                // LastInsertRowId is read on the same connection just after the insert. It writes
                // the generated key back into the caller's object, so later calls such as
                // UpdateTaskProgress can use task.Id.
                task.Id = connection.LastInsertRowId;
            }
        }

        public static int GetTodayDownloadCount() {
            // Counts tasks started today that are waiting, running or finished (0, 10, 20), so
            // stopped (21) and aborted (22) tasks are left out. Deleted rows still count. SQLite's
            // DATE('now') is the UTC date, and DATE(StartTime) is NULL for text it cannot parse,
            // so such rows never match.
            string sql = @"
                SELECT 
                    count(id) as amount
                FROM MediaDownloadTask
                WHERE State in (0, 10, 20) AND DATE(StartTime) = DATE('now')
            ";

            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection)) {

                using (var reader = command.ExecuteReader()) {
                    if (reader.Read()) {
                        // A COUNT query always yields one row, so the zero fallback is reached
                        // only if that read returns nothing.
                        return reader.GetInt32(0);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Only State changes, so Progress and Message from an earlier run stay as they were. The
        /// row is listed again by ListWaitTasks only if it is not deleted.
        /// </summary>
        public static void QueueTask(long id) {
            string sql = "UPDATE MediaDownloadTask SET State = 0 WHERE Id = @id";
            
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();
            }
        }

        public static void StopTask(long id) {
            string sql = "UPDATE MediaDownloadTask SET State = 21 WHERE Id = @id";
            
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();
            }
        }

        public static void StopTasks() {
            // Only rows at State 10 are stopped. Waiting rows at 0 stay queued.
            string sql = "UPDATE MediaDownloadTask SET State = 21 WHERE State = 10";
            
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection)) {
                command.ExecuteNonQuery();
            }
        }

        public static void UpdateTaskProgress(long id, double progress) {
            string sql;
            // The cast truncates toward zero. For example, 99.9 becomes 99 and keeps State 10,
            // while 100.7 becomes 100 and completes with State 20. 101 becomes 101, which is not
            // 100, so it stays at 10.
            if ((int)progress == 100) {
                sql = "UPDATE MediaDownloadTask SET Progress = @Progress, EndTime = @EndTime, State = 20 WHERE Id = @Id";
            } else {
                sql = "UPDATE MediaDownloadTask SET Progress = @Progress, State = 10 WHERE Id = @Id";
            }

            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@Id", id);

                // @EndTime is bound only on the completion path, because only that statement names
                // the parameter.
                if ((int)progress == 100) {
                    command.Parameters.AddWithValue("@EndTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }

                // The stored progress is the truncated integer, so 42.7 is saved as 42.
                command.Parameters.AddWithValue("@Progress", (int)progress);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The row is only flagged, so GetTask can still load it and GetTodayDownloadCount can
        /// still count it.
        /// </summary>
        public static void RemoveTask(long id) {
            string sql = "UPDATE MediaDownloadTask SET Deleted = 1 WHERE Id = @id";
            
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();
            }
        }

        public static void AbortTask(long id, string errorMessage) {
            // Sets State 22 and replaces any earlier Message with errorMessage. Progress is left
            // at its last value.
            string sql = "UPDATE MediaDownloadTask SET State = 22, Message = @errorMessage WHERE Id = @id";
            
            using (var connection = SQLiteService.CreateConnection())
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@id", id);
                command.Parameters.AddWithValue("@errorMessage", errorMessage);
                command.ExecuteNonQuery();
            }
        }
    }
}
