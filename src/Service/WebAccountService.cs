/*
 * Stores and reads web account records in the SQLite table WebAccount, and keeps each account's
 * cookies both as a JSON column and as a Netscape-format file named by FileId. Every method opens
 * its own connection from SQLiteService.CreateConnection, runs parameterized SQL, and disposes
 * connection, command and reader through using blocks, so calls share no connection or
 * transaction. The three readers map rows to WebAccount with identical conversions. SaveAccount
 * chooses between update-by-Id, update-by-name-and-platform and insert, then writes the cookie
 * file and returns the same object with Id and FileId filled in.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using OctoIsBusyApp.Entity;

namespace OctoIsBusyApp.Service;

/// <summary>
/// Holds no fields, so callers may invoke the static methods in any order.
/// </summary>
public class WebAccountService
{
	/// <summary>
	/// Returns every row of WebAccount in whatever order SQLite yields them, since the query has no
	/// ORDER BY. An empty table gives an empty list, never null.
	/// </summary>
	public static List<WebAccount> ListAccount()
	{
		var accounts = new List<WebAccount>();

		const string sql = @"SELECT Id, AccountName, Platform, Cookies, Avatar, FileId, 
                              Url, UserId, FollowCount, VideoCount, ArticleCount, LikeCount,
                              Description, Memo, LoginName, LoginPassword, LoginPhone, LoginEmail 
                       FROM WebAccount";

		// No Open call is made anywhere in this class, so each method depends on CreateConnection
		// returning a connection that can execute commands at once.
		using (var connection = SQLiteService.CreateConnection())
		{
			using (var command = new SQLiteCommand(sql, connection))
			{
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// Text columns use the as-string-or-empty pattern, so a NULL column
						// (DBNull) becomes an empty string rather than null. The four counts go
						// through the same fallback and then Convert.ToInt32: a stored "42"
						// becomes 42, a NULL becomes "0" and so 0, and text that is not a whole
						// number throws FormatException.
						var account = new WebAccount
						{
							Id = Convert.ToInt64(reader["Id"]),
							AccountName = reader["AccountName"] as string ?? "",
							Platform = reader["Platform"] as string ?? "",
							Cookies = reader["Cookies"] as string ?? "",
							Avatar = reader["Avatar"] as string ?? "",
							FileId = reader["FileId"] as string ?? "",
							Url = reader["Url"] as string ?? "",
							UserId = reader["UserId"] as string ?? "",
							FollowCount = Convert.ToInt32(reader["FollowCount"] as string ?? "0"),
							VideoCount = Convert.ToInt32(reader["VideoCount"] as string ?? "0"),
							ArticleCount = Convert.ToInt32(reader["ArticleCount"] as string ?? "0"),
							LikeCount = Convert.ToInt32(reader["LikeCount"] as string ?? "0"),
							Description = reader["Description"] as string ?? "",
							Memo = reader["Memo"] as string ?? "",
							LoginName = reader["LoginName"] as string ?? "",
							LoginPassword = reader["LoginPassword"] as string ?? "",
							LoginPhone = reader["LoginPhone"] as string ?? "",
							LoginEmail = reader["LoginEmail"] as string ?? ""
						};

						accounts.Add(account);
					}
				}
			}
		}

		return accounts;
	}

	/// <summary>
	/// Looks up one account by Id and returns null when no row has that Id.
	/// </summary>
	public static WebAccount? GetAccount(long id)
	{
		const string sql = @"SELECT Id, AccountName, Platform, Cookies, Avatar, FileId, 
                              Url, UserId, FollowCount, VideoCount, ArticleCount, LikeCount,
                              Description, Memo, LoginName, LoginPassword, LoginPhone, LoginEmail 
                       FROM WebAccount WHERE Id = @Id";

		using (var connection = SQLiteService.CreateConnection())
		{
			using (var command = new SQLiteCommand(sql, connection))
			{
				// Binding the value as a parameter keeps it out of the SQL text. The same pattern
				// is used for every value in this class.
				command.Parameters.AddWithValue("@Id", id);
				using (var reader = command.ExecuteReader())
				{
					// Read is called once, so only the first row is mapped. Returning from inside
					// the using blocks still disposes the reader, command and connection.
					if (reader.Read())
					{
						return new WebAccount
						{
							Id = Convert.ToInt64(reader["Id"]),
							AccountName = reader["AccountName"] as string ?? "",
							Platform = reader["Platform"] as string ?? "",
							Cookies = reader["Cookies"] as string ?? "",
							Avatar = reader["Avatar"] as string ?? "",
							FileId = reader["FileId"] as string ?? "",
							Url = reader["Url"] as string ?? "",
							UserId = reader["UserId"] as string ?? "",
							FollowCount = Convert.ToInt32(reader["FollowCount"] as string ?? "0"),
							VideoCount = Convert.ToInt32(reader["VideoCount"] as string ?? "0"),
							ArticleCount = Convert.ToInt32(reader["ArticleCount"] as string ?? "0"),
							LikeCount = Convert.ToInt32(reader["LikeCount"] as string ?? "0"),
							Description = reader["Description"] as string ?? "",
							Memo = reader["Memo"] as string ?? "",
							LoginName = reader["LoginName"] as string ?? "",
							LoginPassword = reader["LoginPassword"] as string ?? "",
							LoginPhone = reader["LoginPhone"] as string ?? "",
							LoginEmail = reader["LoginEmail"] as string ?? ""
						};
					}
				}
			}
		}

		// Reached only when the query produced no row.
		return null;
	}

	/// <summary>
	/// Matches on the exact name and platform pair. If several rows share the pair, only the first
	/// one the reader yields is returned, with no ORDER BY deciding which.
	/// </summary>
	public static WebAccount? GetAccount(string accountName, string platform)
	{
		const string sql = @"SELECT Id, AccountName, Platform, Cookies, Avatar, FileId, 
                              Url, UserId, FollowCount, VideoCount, ArticleCount, LikeCount,
                              Description, Memo, LoginName, LoginPassword, LoginPhone, LoginEmail 
                       FROM WebAccount WHERE AccountName = @AccountName AND Platform = @Platform";

		using (var connection = SQLiteService.CreateConnection())
		{
			using (var command = new SQLiteCommand(sql, connection))
			{
				command.Parameters.AddWithValue("@AccountName", accountName);
				command.Parameters.AddWithValue("@Platform", platform);
				using (var reader = command.ExecuteReader())
				{
					if (reader.Read())
					{
						return new WebAccount
						{
							Id = Convert.ToInt64(reader["Id"]),
							AccountName = reader["AccountName"] as string ?? "",
							Platform = reader["Platform"] as string ?? "",
							Cookies = reader["Cookies"] as string ?? "",
							Avatar = reader["Avatar"] as string ?? "",
							FileId = reader["FileId"] as string ?? "",
							Url = reader["Url"] as string ?? "",
							UserId = reader["UserId"] as string ?? "",
							FollowCount = Convert.ToInt32(reader["FollowCount"] as string ?? "0"),
							VideoCount = Convert.ToInt32(reader["VideoCount"] as string ?? "0"),
							ArticleCount = Convert.ToInt32(reader["ArticleCount"] as string ?? "0"),
							LikeCount = Convert.ToInt32(reader["LikeCount"] as string ?? "0"),
							Description = reader["Description"] as string ?? "",
							Memo = reader["Memo"] as string ?? "",
							LoginName = reader["LoginName"] as string ?? "",
							LoginPassword = reader["LoginPassword"] as string ?? "",
							LoginPhone = reader["LoginPhone"] as string ?? "",
							LoginEmail = reader["LoginEmail"] as string ?? ""
						};
					}
				}
			}
		}

		return null;
	}


	/// <summary>
	/// Persists an account and its cookies. With Id above zero, the row is updated by Id. Otherwise
	/// the name and platform pair decides between updating an existing row and inserting a new one.
	/// The cookieItems are serialized twice, to JSON for the Cookies column and to Netscape text
	/// for the file. The Cookies property already on webAccount is not read. The caller's object is
	/// changed in place and returned.
	/// </summary>
	public static WebAccount SaveAccount(WebAccount webAccount, List<CookieItem> cookieItems)
	{
		// A fresh name is built from the current tick count, an underscore, Random.Next(1, 10000)
		// (which yields 1 to 9999) and ".dat". For example, ticks T and a draw of 4321 give
		// "T_4321.dat". An existing FileId may replace it below.
		var fileName = DateTime.Now.Ticks.ToString() + "_" + new Random().Next(1, 10000) + ".dat";
		var cookie= CookieService.GetCookiesJson(cookieItems);
		var netcookie = CookieService.GetCookieInNetscape(cookieItems);

		// An Id of zero or below, such as the default on a new object, falls through to the name
		// and platform path.
		if (webAccount.Id > 0)
		{

			// Reusing the stored FileId means each save overwrites the same cookie file instead of
			// creating a new one.
			if (!string.IsNullOrEmpty(webAccount.FileId))
			{
				fileName = webAccount.FileId;
			}

			//update
			const string sql = @"UPDATE WebAccount SET 
                                    AccountName = @AccountName, 
                                    Platform = @Platform, 
                                    Cookies = @Cookies, 
                                    Avatar = @Avatar,
                                    FileId = @FileId,
                                    Url = @Url,
                                    UserId = @UserId,
                                    FollowCount = @FollowCount,
                                    VideoCount = @VideoCount,
                                    ArticleCount = @ArticleCount,
                                    LikeCount = @LikeCount,
                                    Description = @Description,
                                    Memo = @Memo,
                                    LoginName = @LoginName,
                                    LoginPassword = @LoginPassword,
                                    LoginPhone = @LoginPhone,
                                    LoginEmail = @LoginEmail
                                    WHERE Id = @Id";

			// If no row has this Id, the update changes nothing and raises no error, and the
			// cookie file is still written below.
			using (var connection = SQLiteService.CreateConnection())
			{
				using (var command = new SQLiteCommand(sql, connection))
				{
					command.Parameters.AddWithValue("@AccountName", webAccount.AccountName);
					command.Parameters.AddWithValue("@Platform", webAccount.Platform);
					command.Parameters.AddWithValue("@Cookies", cookie);
					command.Parameters.AddWithValue("@Avatar", webAccount.Avatar);
					command.Parameters.AddWithValue("@FileId", fileName);
					command.Parameters.AddWithValue("@Url", webAccount.Url);
					command.Parameters.AddWithValue("@UserId", webAccount.UserId);
					command.Parameters.AddWithValue("@FollowCount", webAccount.FollowCount);
					command.Parameters.AddWithValue("@VideoCount", webAccount.VideoCount);
					command.Parameters.AddWithValue("@ArticleCount", webAccount.ArticleCount);
					command.Parameters.AddWithValue("@LikeCount", webAccount.LikeCount);
					command.Parameters.AddWithValue("@Description", webAccount.Description);
					command.Parameters.AddWithValue("@Memo", webAccount.Memo);
					command.Parameters.AddWithValue("@LoginName", webAccount.LoginName);
					command.Parameters.AddWithValue("@LoginPassword", webAccount.LoginPassword);
					command.Parameters.AddWithValue("@LoginPhone", webAccount.LoginPhone);
					command.Parameters.AddWithValue("@LoginEmail", webAccount.LoginEmail);
					command.Parameters.AddWithValue("@Id", webAccount.Id);
					command.ExecuteNonQuery();
				}
			}
			// Save the cookie file.
			CookieService.WriteCookieFile(fileName, netcookie);
			// The cookie file is written only after the update has run, so a database exception
			// leaves the file untouched. The returned object carries the stored FileId.
			webAccount.FileId = fileName;
			return webAccount;
		}



		// With no usable Id, the name and platform pair identifies the account. A matching row
		// selects the update, otherwise an insert runs.
		const string sqlCheck = "SELECT MIN(Id) FROM WebAccount WHERE AccountName = @AccountName AND Platform = @Platform";
		// This update filters by name and platform rather than by the Id found below, so every row
		// sharing the pair receives the new values. AccountName and Platform appear only in the
		// WHERE clause and are not changed.
		const string sqlUpdate = @"UPDATE WebAccount SET 
                            Cookies = @Cookies,
                            Avatar = @Avatar,
                            FileId = @FileId,
                            Url = @Url,
                            UserId = @UserId,
                            FollowCount = @FollowCount,
                            VideoCount = @VideoCount,
                            ArticleCount = @ArticleCount,
                            LikeCount = @LikeCount,
                            Description = @Description,
                            Memo = @Memo,
                            LoginName = @LoginName,
                            LoginPassword = @LoginPassword,
                            LoginPhone = @LoginPhone,
                            LoginEmail = @LoginEmail
                            WHERE AccountName = @AccountName AND Platform = @Platform";
		const string sqlInsert = @"INSERT INTO WebAccount 
                            (AccountName, Platform, Cookies, Avatar, FileId, Url, UserId, 
                             FollowCount,VideoCount, ArticleCount, LikeCount, Description, Memo, 
                             LoginName, LoginPassword, LoginPhone, LoginEmail) 
                            VALUES 
                            (@AccountName, @Platform, @Cookies, @Avatar, @FileId, @Url, @UserId,
                             @FollowCount, @VideoCount, @ArticleCount, @LikeCount, @Description, @Memo,
                             @LoginName, @LoginPassword, @LoginPhone, @LoginEmail)";


		using (var connection = SQLiteService.CreateConnection())
		{
			using (var checkCommand = new SQLiteCommand(sqlCheck, connection))
			{
				checkCommand.Parameters.AddWithValue("@AccountName", webAccount.AccountName);
				checkCommand.Parameters.AddWithValue("@Platform", webAccount.Platform);
				// MIN over a filter with no matching rows still returns one row holding NULL,
				// which ExecuteScalar gives back as DBNull.Value. That is why the test compares
				// against DBNull rather than null. With several matches, the smallest Id is taken.
				var existingId = checkCommand.ExecuteScalar();
				var exists = existingId != DBNull.Value;

				if (exists)
				{
					// The returned object carries the Id of the stored row.
					webAccount.Id = Convert.ToInt64(existingId);
					using (var updateCommand = new SQLiteCommand(sqlUpdate, connection))
					{
						updateCommand.Parameters.AddWithValue("@AccountName", webAccount.AccountName);
						updateCommand.Parameters.AddWithValue("@Platform", webAccount.Platform);
						updateCommand.Parameters.AddWithValue("@Cookies", cookie);
						updateCommand.Parameters.AddWithValue("@Avatar", webAccount.Avatar);
						// On this path, FileId is always the freshly generated name, so any file
						// name the row held before is replaced by a new one.
						updateCommand.Parameters.AddWithValue("@FileId", fileName);
						updateCommand.Parameters.AddWithValue("@Url", webAccount.Url);
						updateCommand.Parameters.AddWithValue("@UserId", webAccount.UserId);
						updateCommand.Parameters.AddWithValue("@FollowCount", webAccount.FollowCount);
						updateCommand.Parameters.AddWithValue("@VideoCount", webAccount.VideoCount);
						updateCommand.Parameters.AddWithValue("@ArticleCount", webAccount.ArticleCount);
						updateCommand.Parameters.AddWithValue("@LikeCount", webAccount.LikeCount);
						updateCommand.Parameters.AddWithValue("@Description", webAccount.Description);
						updateCommand.Parameters.AddWithValue("@Memo", webAccount.Memo);
						updateCommand.Parameters.AddWithValue("@LoginName", webAccount.LoginName);
						updateCommand.Parameters.AddWithValue("@LoginPassword", webAccount.LoginPassword);
						updateCommand.Parameters.AddWithValue("@LoginPhone", webAccount.LoginPhone);
						updateCommand.Parameters.AddWithValue("@LoginEmail", webAccount.LoginEmail);
						updateCommand.ExecuteNonQuery();
					}
				}
				else
				{
					using (var insertCommand = new SQLiteCommand(sqlInsert, connection))
					{
						insertCommand.Parameters.AddWithValue("@AccountName", webAccount.AccountName);
						insertCommand.Parameters.AddWithValue("@Platform", webAccount.Platform);
						insertCommand.Parameters.AddWithValue("@Cookies", cookie);
						insertCommand.Parameters.AddWithValue("@Avatar", webAccount.Avatar);
						insertCommand.Parameters.AddWithValue("@FileId", fileName);
						insertCommand.Parameters.AddWithValue("@Url", webAccount.Url);
						insertCommand.Parameters.AddWithValue("@UserId", webAccount.UserId);
						insertCommand.Parameters.AddWithValue("@FollowCount", webAccount.FollowCount);
						insertCommand.Parameters.AddWithValue("@VideoCount", webAccount.VideoCount);
						insertCommand.Parameters.AddWithValue("@ArticleCount", webAccount.ArticleCount);
						insertCommand.Parameters.AddWithValue("@LikeCount", webAccount.LikeCount);
						insertCommand.Parameters.AddWithValue("@Description", webAccount.Description);
						insertCommand.Parameters.AddWithValue("@Memo", webAccount.Memo);
						insertCommand.Parameters.AddWithValue("@LoginName", webAccount.LoginName);
						insertCommand.Parameters.AddWithValue("@LoginPassword", webAccount.LoginPassword);
						insertCommand.Parameters.AddWithValue("@LoginPhone", webAccount.LoginPhone);
						insertCommand.Parameters.AddWithValue("@LoginEmail", webAccount.LoginEmail);
						insertCommand.ExecuteNonQuery();

						// LastInsertRowId belongs to this connection, so it is read right after
						// the insert and before the connection is disposed.
						webAccount.Id = Convert.ToInt64(connection.LastInsertRowId);
					}
				}
			}
		}



		// Both branches of the name and platform path end here, so the returned object carries the
		// same FileId that was stored in the row.
		webAccount.FileId = fileName;
		// Save the cookie file.
		CookieService.WriteCookieFile(fileName, netcookie);

		return webAccount;
	}

	/// <summary>
	/// Changes only the AccountName column of the row with this Id, leaving Platform and the cookie
	/// file as they are. A new name equal to another row's name on the same platform makes both
	/// rows match the pair lookups in GetAccount and SaveAccount.
	/// </summary>
	public static void RenameAccount(int id, string accountName)
	{
		const string sqlUpdate = "UPDATE WebAccount SET AccountName = @AccountName WHERE Id = @Id";


		using (var connection = SQLiteService.CreateConnection())
		{

			using (var updateCommand = new SQLiteCommand(sqlUpdate, connection))
			{
				updateCommand.Parameters.AddWithValue("@AccountName", accountName);
				updateCommand.Parameters.AddWithValue("@Id", id);
				// Nothing reports whether a row was changed.
				updateCommand.ExecuteNonQuery();
			}


		}

	}

	/// <summary>
	/// Deletes the row with this Id. An unknown Id deletes nothing and raises no error. No cookie
	/// file is removed here, so the file named by the row's FileId stays where it is.
	/// </summary>
	public static void RemoveAccount(int id)
	{
		const string sqlDelete = "DELETE FROM WebAccount WHERE Id = @Id";


		using (var connection = SQLiteService.CreateConnection())
		{

			using (var deleteCommand = new SQLiteCommand(sqlDelete, connection))
			{
				deleteCommand.Parameters.AddWithValue("@Id", id);
				deleteCommand.ExecuteNonQuery();
			}


		}

	}

}
