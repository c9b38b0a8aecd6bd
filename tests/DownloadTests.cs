/*
 * Exercises the download path end to end, against files that MediaServer serves. GetMediaInfoAsync
 * asks yt-dlp about a file; CreateTask stores and queues a task the way the app does; the worker
 * started in the constructor picks up queued tasks while auto download is on. Tests then poll the
 * stored task through WaitFor until it reaches the awaited state, and check its state, progress,
 * message and the file written under the repository root. Cookies saved on a WebAccount reach
 * yt-dlp and decide whether private.mp4 is served. The allow-auto-download setting gates whether
 * pending tasks are taken at all.
 */
using Newtonsoft.Json.Linq;
using OctoIsBusyApp.Entity;
using OctoIsBusyApp.Service;
using OctoIsBusyApp.Util;
using Xunit;

namespace OctoIsBusyApp.Tests
{
    /// <summary>
    /// Downloads through DownloadTaskService and yt-dlp, as HostCaller starts them. The worker,
    /// once started, lives for the whole run; auto download is off again after each test, so it
    /// leaves the queued tasks of other tests alone.
    /// </summary>
    public class DownloadTests : IDisposable
    {
        public DownloadTests()
        {
            TestEnvironment.Ensure();
            DownloadTaskService.Instance.StartMediaDownloadJobWorker();
            // Tests that wait for Done rely on the worker taking their tasks, so auto download is
            // switched on before each one.
            DownloadTaskService.Instance.AllowAutoDownload(true);
        }

        public void Dispose()
        {
            DownloadTaskService.Instance.AllowAutoDownload(false);
        }

        private static WebAccount SaveAccountWithCookie()
        {
            // The cookie's domain matches MediaServer's host and it expires in 30 days, so it is
            // still valid whenever yt-dlp requests private.mp4.
            var cookie = new CookieItem { Name = "SID", Value = "abc", Domain = "127.0.0.1", Path = "/", Expires = DateTime.UtcNow.AddDays(30) };
            return WebAccountService.SaveAccount(new WebAccount { AccountName = "local", Platform = "127.0.0.1" }, new List<CookieItem> { cookie });
        }

        /// <summary>
        /// As HostCaller.CreateMediaDownloadTask: the title is the file name that the media info
        /// gives, and the task is stored, then queued.
        /// </summary>
        private static async Task<MediaDownloadTask> CreateTask(string path, long webAccountId = 0)
        {
            var url = MediaServer.Url + path;
            // With the default id 0, whatever GetAccount returns is passed on; the info tests show
            // that a null account means no cookies.
            var info = await DownloadTaskService.Instance.GetMediaInfoAsync(url, WebAccountService.GetAccount(webAccountId), default);
            var task = new MediaDownloadTask
            {
                Url = url,
                Title = string.Equals("200", (string)info["code"]) ? (string)info["data"]["filename"] : "Untitled.mp4",
                WebAccountId = (int)webAccountId,
                Platform = UrlUtil.GetUrlDomain(url),
                State = DownloadTaskState.Pending,
                StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            };
            // Storing comes first because QueueTask takes only the task's Id, which the test reads
            // after CreateTask.
            MediaDownloadService.CreateTask(task);
            DownloadTaskService.Instance.QueueTask(task.Id);
            return task;
        }

        /// <summary>
        /// Polls the stored task every 100 ms for at most 300 tries, about 30 seconds; on timeout
        /// it returns the latest copy, so the caller's assertion shows the state the task was stuck
        /// in.
        /// </summary>
        private static MediaDownloadTask WaitFor(long id, Func<MediaDownloadTask, bool> done)
        {
            for (var i = 0; i < 300; i++)
            {
                var task = MediaDownloadService.GetTask(id);
                if (done(task))
                {
                    return task;
                }
                Thread.Sleep(100);
            }
            return MediaDownloadService.GetTask(id);
        }

        [Fact]
        public async Task MediaInfoGivesTheFileNameOrTheError()
        {
            var info = await DownloadTaskService.Instance.GetMediaInfoAsync(MediaServer.Url + "clip.mp4", null, default);
            // yt-dlp names clip.mp4 by its title and its id in brackets plus the extension, giving
            // "clip [clip].mp4".
            Assert.Equal((200, "clip [clip].mp4"), ((int)info["code"], (string)info["data"]["filename"]));

            var missing = await DownloadTaskService.Instance.GetMediaInfoAsync(MediaServer.Url + "missing.mp4", null, default);
            // A missing file gives code 500, with the server's 404 inside the message rather than
            // as the code.
            Assert.Equal(500, (int)missing["code"]);
            Assert.Contains("404", (string)missing["message"]);

            // The account's cookie file goes to yt-dlp; without it the server refuses.
            var refused = await DownloadTaskService.Instance.GetMediaInfoAsync(MediaServer.Url + "private.mp4", null, default);
            Assert.Contains("403", (string)refused["message"]);
            var allowed = await DownloadTaskService.Instance.GetMediaInfoAsync(MediaServer.Url + "private.mp4", SaveAccountWithCookie(), default);
            Assert.Equal(200, (int)allowed["code"]);
        }

        [Fact]
        public async Task QueuedTaskIsDownloadedIntoThePlatformFolder()
        {
            var task = await CreateTask("private.mp4", SaveAccountWithCookie().Id);
            // The title comes from the media info, and the downloaded file takes the same name.
            Assert.Equal("private [private].mp4", task.Title);

            // Waiting for Failed as well ends the wait early on an error, and the next assertion
            // then shows the failure message.
            var done = WaitFor(task.Id, t => t.State == DownloadTaskState.Done || t.State == DownloadTaskState.Failed);
            Assert.Equal((DownloadTaskState.Done, 100, ""), (done.State, done.Progress, done.Message));
            Assert.NotEmpty(done.EndTime);
            // The file lands in a folder named after the task's Platform under the repository
            // root, and its length must equal MediaServer.ClipSize.
            var file = Path.Combine(UserSettingService.GetRepositoryRoot(), "127.0.0.1", task.Title);
            Assert.Equal(MediaServer.ClipSize, new FileInfo(file).Length);
        }

        [Fact]
        public async Task StoppedDownloadStaysStopped()
        {
            var task = await CreateTask("slow.mp4");
            // Waiting for progress above 0 ensures the slow transfer has started before it is
            // stopped mid-way.
            var running = WaitFor(task.Id, t => t.State == DownloadTaskState.Downloading && t.Progress > 0);
            Assert.Equal(DownloadTaskState.Downloading, running.State);

            DownloadTaskService.Instance.StopTask(task.Id);
            // The pause gives the worker time to act on the stop; the task must then read Stopped
            // with no message, not Failed, and below 100 percent.
            Thread.Sleep(1500);
            var stopped = MediaDownloadService.GetTask(task.Id);
            Assert.Equal((DownloadTaskState.Stopped, ""), (stopped.State, stopped.Message));
            Assert.True(stopped.Progress < 100);
        }

        [Fact]
        public async Task AddressThatAnswers404EndsFailed()
        {
            var task = await CreateTask("missing.mp4");
            // The info lookup already fails for this address, so the task is titled Untitled.mp4;
            // the worker must then fail it with the 404 in its message.
            var failed = WaitFor(task.Id, t => t.State == DownloadTaskState.Failed || t.State == DownloadTaskState.Done);
            Assert.Equal(DownloadTaskState.Failed, failed.State);
            Assert.Contains("404", failed.Message);
        }

        [Fact]
        public async Task WithAutoDownloadOffQueuedTaskStaysQueued()
        {
            DownloadTaskService.Instance.AllowAutoDownload(false);
            // Switching auto download off must persist as allow-auto-download "0" in the user
            // settings.
            Assert.Equal("0", UserSettingService.GetSetting("allow-auto-download").Value);
            var task = await CreateTask("clip.mp4");
            // After 1.5 s the task must still be Pending while the setting is off; switching the
            // setting on again must then take the same task without another QueueTask.
            Thread.Sleep(1500);
            Assert.Equal(DownloadTaskState.Pending, MediaDownloadService.GetTask(task.Id).State);

            DownloadTaskService.Instance.AllowAutoDownload(true);
            Assert.Equal(DownloadTaskState.Done, WaitFor(task.Id, t => t.State == DownloadTaskState.Done).State);
        }
    }
}
