/*
 * Exercises the storage services against the temporary data folder that TestEnvironment prepares:
 * startup folders and settings, web accounts with their cookie files, download task states,
 * watched pages and user settings. Every test writes to the same database and folder, so each one
 * checks its own rows by id, name or URL instead of expecting empty tables.
 */
using Newtonsoft.Json;
using OctoIsBusyApp.Entity;
using OctoIsBusyApp.Service;
using Xunit;

namespace OctoIsBusyApp.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test; calling
        /// Ensure touches TestEnvironment, whose static constructor sets up the data folder only
        /// once per run.
        /// </summary>
        public StorageTests()
        {
            TestEnvironment.Ensure();
        }

        /// <summary>
        /// Returns new objects on each call so that two saves in one test never share cookie
        /// instances. The first cookie is secure, HttpOnly and expiring; the second is a session
        /// cookie, so the two cover both kinds of Netscape line.
        /// </summary>
        private static List<CookieItem> TwoCookies() => new List<CookieItem>
        {
            new CookieItem { Name = "SID", Value = "abc", Domain = ".youtube.com", Path = "/", IsSecure = true, IsHttpOnly = true, Expires = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc) },
            new CookieItem { Name = "PREF", Value = "x=1", Domain = "www.youtube.com", Path = "/", IsSession = true }
        };

        [Fact]
        public void StartupCreatesDataFolderAndSettings()
        {
            var data = AppDataDirectoryService.GetDataDirectory();
            Assert.True(Directory.Exists(Path.Combine(data, "Assets", "favicons")));
            Assert.True(Directory.Exists(UserSettingService.GetSessionDir()));
            Assert.Equal(Path.Combine(data, "Repository"), UserSettingService.GetRepositoryRoot());
            Assert.True(Directory.Exists(UserSettingService.GetRepositoryRoot()));
            // The value "3" comes from the InitSetting call in TestEnvironment, not from a default
            // in the service.
            Assert.Equal("3", UserSettingService.GetSetting("max-concurrent-task").Value);
        }

        [Fact]
        public void WebAccountIsSavedWithCookiesRenamedAndRemoved()
        {
            var account = new WebAccount { AccountName = "main", Platform = "www.youtube.com", Url = "https://www.youtube.com/@a", FollowCount = 12, LikeCount = 7 };
            var saved = WebAccountService.SaveAccount(account, TwoCookies());
            // A positive Id shows that the save inserted a row and wrote the new key back to the
            // returned account.
            Assert.True(saved.Id > 0);

            var read = WebAccountService.GetAccount(saved.Id);
            Assert.Equal(12, read.FollowCount);
            Assert.Equal(7, read.LikeCount);
            Assert.Equal(saved.FileId, read.FileId);
            // Cookies are stored on the row as a JSON array, and the list order is kept.
            var cookies = JsonConvert.DeserializeObject<List<CookieItem>>(read.Cookies);
            Assert.Equal(new[] { "SID", "PREF" }, cookies.Select(c => c.Name));

            var lines = File.ReadAllLines(CookieService.GetCookieFilePath(read.FileId));
            Assert.Equal("# Netscape HTTP Cookie File", lines[0]);
            // The HttpOnly cookie gets the "#HttpOnly_" prefix, the leading-dot domain gives TRUE
            // in the second field, the secure flag gives TRUE in the fourth, and the expiry
            // becomes Unix seconds, 1893456000.
            Assert.Equal("#HttpOnly_.youtube.com\tTRUE\t/\tTRUE\t1893456000\tSID\tabc", lines[1]);
            // A session cookie is written with expiry 0, and a domain without a leading dot gives
            // FALSE.
            Assert.Equal("www.youtube.com\tFALSE\t/\tFALSE\t0\tPREF\tx=1", lines[2]);

            WebAccountService.RenameAccount((int)saved.Id, "renamed");
            Assert.Equal("renamed", WebAccountService.GetAccount(saved.Id).AccountName);
            Assert.Contains(WebAccountService.ListAccount(), a => a.Id == saved.Id);

            WebAccountService.RemoveAccount((int)saved.Id);
            // Removal is checked by GetAccount returning null for the old Id.
            Assert.Null(WebAccountService.GetAccount(saved.Id));
        }

        [Fact]
        public void SavingAStoredAccountWithoutFileIdReturnsTheFileItWrote()
        {
            var saved = WebAccountService.SaveAccount(new WebAccount { AccountName = "byid", Platform = "x.com" }, TwoCookies());
            // Clears the file id on an account that already has a row, to check that the save does
            // not hand back an empty id.
            saved.FileId = "";
            var again = WebAccountService.SaveAccount(saved, TwoCookies());
            Assert.NotEmpty(again.FileId);
            // The returned id must match the one stored on the row, and the file on disk must
            // exist under it.
            Assert.Equal(WebAccountService.GetAccount(saved.Id).FileId, again.FileId);
            Assert.True(File.Exists(CookieService.GetCookieFilePath(again.FileId)));
        }

        [Fact]
        public void SavingByNameAndPlatformUpdatesTheStoredRow()
        {
            var first = WebAccountService.SaveAccount(new WebAccount { AccountName = "same", Platform = "bilibili.com", Memo = "one" }, TwoCookies());
            // Same AccountName and Platform, so this save is expected to update the first row
            // rather than insert a new one. The empty cookie list is serialised as "[]".
            var second = WebAccountService.SaveAccount(new WebAccount { AccountName = "same", Platform = "bilibili.com", Memo = "two" }, new List<CookieItem>());
            var rows = WebAccountService.ListAccount().Where(a => a.AccountName == "same").ToList();
            Assert.Single(rows);
            Assert.Equal(first.Id, second.Id);
            Assert.Equal("two", rows[0].Memo);
            Assert.Equal("[]", rows[0].Cookies);
        }

        [Fact]
        public void DownloadTasksMoveThroughTheirStates()
        {
            var older = NewTask("a.mp4", DateTime.Now.AddMinutes(-5));
            var newer = NewTask("b.mp4", DateTime.Now);
            // The count is read after the first two tasks are created, so the check below measures
            // only the third task.
            var countBefore = MediaDownloadService.GetTodayDownloadCount();
            var third = NewTask("c.mp4", DateTime.Now);
            Assert.Equal(countBefore + 1, MediaDownloadService.GetTodayDownloadCount());

            var waiting = MediaDownloadService.ListWaitTasks().Select(t => t.Id).ToList();
            // Waiting tasks are expected in start-time order, and the older task started five
            // minutes earlier.
            Assert.True(waiting.IndexOf(older.Id) < waiting.IndexOf(newer.Id));

            MediaDownloadService.UpdateTaskProgress(older.Id, 42.7);
            var task = MediaDownloadService.GetTask(older.Id);
            // A progress of 42.7 is stored as 42, and any progress below 100 moves the task to
            // Downloading with no end time.
            Assert.Equal((DownloadTaskState.Downloading, 42, ""), (task.State, task.Progress, task.EndTime));
            MediaDownloadService.UpdateTaskProgress(older.Id, 100);
            task = MediaDownloadService.GetTask(older.Id);
            // Reaching 100 marks the task Done and sets EndTime.
            Assert.Equal((DownloadTaskState.Done, 100), (task.State, task.Progress));
            Assert.NotEmpty(task.EndTime);

            MediaDownloadService.StopTask(newer.Id);
            Assert.Equal(DownloadTaskState.Stopped, MediaDownloadService.GetTask(newer.Id).State);
            // Queueing a stopped task puts it back on the waiting list.
            MediaDownloadService.QueueTask(newer.Id);
            Assert.Contains(MediaDownloadService.ListWaitTasks(), t => t.Id == newer.Id);

            MediaDownloadService.AbortTask(third.Id, "HTTP Error 404");
            task = MediaDownloadService.GetTask(third.Id);
            Assert.Equal((DownloadTaskState.Failed, "HTTP Error 404"), (task.State, task.Message));

            MediaDownloadService.RemoveTask(newer.Id);
            Assert.DoesNotContain(MediaDownloadService.ListTasks(), t => t.Id == newer.Id);
            Assert.DoesNotContain(MediaDownloadService.ListWaitTasks(), t => t.Id == newer.Id);
            // Removal is a soft delete: the row leaves both lists but GetTask still returns it
            // with Deleted set to 1. An id that matches no row gives null.
            Assert.Equal(1, MediaDownloadService.GetTask(newer.Id).Deleted);
            Assert.Null(MediaDownloadService.GetTask(-5));
        }

        /// <summary>
        /// Relies on CreateTask filling in the Id of the object it is given, since callers read
        /// task.Id afterwards. StartTime is stored as a "yyyy-MM-dd HH:mm:ss" string.
        /// </summary>
        private static MediaDownloadTask NewTask(string title, DateTime start)
        {
            // As HostCaller.CreateMediaDownloadTask makes it.
            var task = new MediaDownloadTask { Url = "https://www.youtube.com/watch?v=1", Title = title, Platform = "www.youtube.com", State = DownloadTaskState.Pending, StartTime = start.ToString("yyyy-MM-dd HH:mm:ss") };
            MediaDownloadService.CreateTask(task);
            return task;
        }

        [Fact]
        public void WebWatchIsSavedOncePerUrlListedAndRemoved()
        {
            var url = "https://www.youtube.com/@watched";
            var first = WebWatchService.Save(new WebWatch { Platform = "www.youtube.com", Title = "Bobcat Daily", Url = url, Follower = 10 });
            // Same URL as the first save, so the row is expected to take the new title and
            // follower count but keep its Id.
            WebWatchService.Save(new WebWatch { Platform = "www.youtube.com", Title = "Bobcat Weekly", Url = url, Follower = 20 });
            WebWatchService.Save(new WebWatch { Platform = "x.com", Title = "Other", Url = "https://x.com/other" });

            var rows = WebWatchService.List(null, url);
            Assert.Single(rows);
            Assert.Equal(("Bobcat Weekly", 20), (rows[0].Title, rows[0].Follower));
            Assert.Equal(first.Id, WebWatchService.Get(url).Id);
            // The keyword filter matches the title: "cat" is in "Bobcat Weekly" but not in
            // "Other".
            Assert.Single(WebWatchService.List("cat", ""));
            // Empty keyword and URL list every watch, and at least the two saved here.
            Assert.True(WebWatchService.List("", "").Count >= 2);

            WebWatchService.Remove(first.Id);
            Assert.Null(WebWatchService.Get(first.Id));
            // Remove and Get have overloads that take the stored Id or the URL.
            WebWatchService.Remove("https://x.com/other");
            Assert.Null(WebWatchService.Get("https://x.com/other"));
        }

        [Fact]
        public void SettingsAreInitialisedOnceAndSaved()
        {
            Assert.Null(UserSettingService.GetSetting("no-such-key"));
            UserSettingService.InitSetting("theme", "light");
            // InitSetting writes only when the key is absent, so "dark" is ignored here;
            // SaveSetting below overwrites the value.
            UserSettingService.InitSetting("theme", "dark");
            Assert.Equal("light", UserSettingService.GetSetting("theme").Value);
            UserSettingService.SaveSetting("theme", "dark");
            Assert.Equal("dark", UserSettingService.GetSetting("theme").Value);
        }
    }
}
