/*
 * Runs queued media downloads through the yt-dlp command-line tool on one background thread, and
 * fetches media info for a single address. QueueTask and AllowAutoDownload record their change and
 * then signal wakeUp. The worker loop then calls StartWaitingTasks, which starts processes up to
 * the max-concurrent-task setting and hands each one to WatchDownload on the thread pool. The
 * downloads map is both the set of live processes and the lock around starting, stopping and
 * watcher updates. A watcher writes its result only while its own process is still the one in the
 * map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NLog;
using OctoIsBusyApp.Entity;

namespace OctoIsBusyApp.Service
{
    /// <summary>
    /// 下载任务调度服务：后台线程按设置用 yt-dlp 下载排队中的任务
    /// </summary>
    public class DownloadTaskService
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Matches yt-dlp progress lines such as "[download]  42.5% of 10MiB" and captures 42.5.
        /// </summary>
        private static readonly Regex progressRegex = new Regex(@"^\[download\]\s+(\d+(?:\.\d+)?)%");

        public static DownloadTaskService Instance { get; } = new DownloadTaskService();

        /// <summary>
        /// 正在下载的 yt-dlp 进程，键为任务ID；任务状态只在此锁内写入，停止后不再写
        /// </summary>
        private readonly Dictionary<long, Process> downloads = new Dictionary<long, Process>();

        /// <summary>
        /// Auto-reset, so one Set wakes the worker once; the worker also wakes by itself every 10
        /// seconds.
        /// </summary>
        private readonly AutoResetEvent wakeUp = new AutoResetEvent(false);

        private Thread worker;

        /// <summary>
        /// 启动下载队列调度器（仅一次）；上次运行中断的下载标记为已停止
        /// </summary>
        public void StartMediaDownloadJobWorker()
        {
            lock (downloads)
            {
                // Checked under the lock, so a second call returns without starting another thread
                // or running StopTasks again.
                if (worker != null)
                {
                    return;
                }
                MediaDownloadService.StopTasks();
                worker = new Thread(Work) { IsBackground = true, Name = "MediaDownloadJobWorker" };
                worker.Start();
            }
        }

        /// <summary>
        /// 任务排队，并唤醒调度器
        /// </summary>
        public void QueueTask(long id)
        {
            MediaDownloadService.QueueTask(id);
            // The task is queued in the database before the signal, so the woken worker can see
            // it.
            wakeUp.Set();
        }

        /// <summary>
        /// 结束任务的 yt-dlp 进程（如在运行），任务标记为已停止
        /// </summary>
        public void StopTask(long id)
        {
            lock (downloads)
            {
                // Removing the process before killing it makes IsRunning false for its watcher, so
                // the watcher can't overwrite the stopped state with done or failed.
                if (downloads.Remove(id, out var process))
                {
                    // Kill(true) also ends the process's child processes.
                    process.Kill(true);
                }
                MediaDownloadService.StopTask(id);
            }
        }

        /// <summary>
        /// 打开或关闭自动下载
        /// </summary>
        public void AllowAutoDownload(bool allow)
        {
            // StartWaitingTasks starts tasks only when this value is exactly "1".
            UserSettingService.SaveSetting("allow-auto-download", allow ? "1" : "0");
            wakeUp.Set();
        }

        /// <summary>
        /// 用 yt-dlp -j 取得媒体信息：成功时 data 为 yt-dlp 输出的 JSON，失败时 code 为 500
        /// </summary>
        public async Task<JObject> GetMediaInfoAsync(string url, WebAccount account, CancellationToken cancellationToken)
        {
            var args = new List<string> { "-j", "--no-playlist" };
            AddCookies(args, account);
            args.Add(url);
            try
            {
                using (var process = StartYtDlp(args))
                {
                    // Stdout and stderr are read at the same time, so neither pipe can fill up and
                    // stall yt-dlp.
                    var output = process.StandardOutput.ReadToEndAsync(cancellationToken);
                    var error = ReadLastLineAsync(process.StandardError);
                    await process.WaitForExitAsync(cancellationToken);
                    if (process.ExitCode != 0)
                    {
                        return new JObject { ["code"] = 500, ["message"] = await error };
                    }
                    // Only the first line is parsed; with --no-playlist, -j prints one JSON object
                    // for the single video.
                    return new JObject { ["code"] = 200, ["message"] = "Ok", ["data"] = JObject.Parse((await output).Split('\n')[0]) };
                }
            }
            catch (Exception ex)
            {
                // Cancellation, a missing yt-dlp or invalid JSON all end up here as code 500.
                return new JObject { ["code"] = 500, ["message"] = ex.Message };
            }
        }

        private void Work()
        {
            while (true)
            {
                try
                {
                    // Exceptions are logged and the loop continues, so one bad pass does not stop
                    // the thread.
                    StartWaitingTasks();
                }
                catch (Exception ex)
                {
                    log.Error(ex, "下载调度出错");
                }
                wakeUp.WaitOne(TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// 允许自动下载时，按开始时间启动排队的任务，直到达到最大并发数
        /// </summary>
        private void StartWaitingTasks()
        {
            lock (downloads)
            {
                // A missing setting gives null, which is not "1", so nothing starts.
                if (UserSettingService.GetSetting("allow-auto-download")?.Value != "1")
                {
                    return;
                }
                // A missing or non-numeric value leaves max at 0.
                int.TryParse(UserSettingService.GetSetting("max-concurrent-task")?.Value, out var max);
                // Example: with max 3 and one download running, at most 2 waiting tasks start;
                // when the count is zero or negative, Take returns nothing.
                foreach (var task in MediaDownloadService.ListWaitTasks().Take(max - downloads.Count))
                {
                    Start(task);
                }
            }
        }

        /// <summary>
        /// 下载到仓库目录下以平台命名的文件夹，文件名为 yt-dlp 的默认文件名
        /// </summary>
        private void Start(MediaDownloadTask task)
        {
            // Example: repository root D:\Repo and platform youtube.com give the output folder
            // D:\Repo\youtube.com.
            var args = new List<string> { "--newline", "--no-playlist", "-P", Path.Combine(UserSettingService.GetRepositoryRoot(), task.Platform) };
            AddCookies(args, WebAccountService.GetAccount(task.WebAccountId));
            args.Add(task.Url);
            MediaDownloadService.UpdateTaskProgress(task.Id, 0);
            try
            {
                var process = StartYtDlp(args);
                // Called from StartWaitingTasks, so the process enters the map under the lock
                // before its watcher can check IsRunning.
                downloads[task.Id] = process;
                _ = Task.Run(() => WatchDownload(task.Id, process));
            }
            catch (Exception ex)
            {
                // If the process can't start, for example because yt-dlp is not found, the task is
                // marked failed with the exception message.
                MediaDownloadService.AbortTask(task.Id, ex.Message);
            }
        }

        /// <summary>
        /// 把进度写入任务；退出码 0 为完成，其他为失败并记下 yt-dlp 最后一行错误
        /// </summary>
        private async Task WatchDownload(long id, Process process)
        {
            var error = ReadLastLineAsync(process.StandardError);
            string line;
            while ((line = await process.StandardOutput.ReadLineAsync()) != null)
            {
                var match = progressRegex.Match(line);
                if (!match.Success)
                {
                    continue;
                }
                var progress = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                lock (downloads)
                {
                    // A 100% line is not written here; 100 is written only after the process exits
                    // with code 0.
                    if (progress < 100 && IsRunning(id, process))
                    {
                        MediaDownloadService.UpdateTaskProgress(id, progress);
                    }
                }
            }
            await process.WaitForExitAsync();
            var message = await error;
            lock (downloads)
            {
                // Fails if StopTask removed this process or the id now maps to another process;
                // either way the final state is left alone.
                if (IsRunning(id, process))
                {
                    downloads.Remove(id);
                    if (process.ExitCode == 0)
                    {
                        MediaDownloadService.UpdateTaskProgress(id, 100);
                    }
                    else
                    {
                        MediaDownloadService.AbortTask(id, message);
                    }
                }
            }
            process.Dispose();
            // Wakes the worker so the freed slot can take the next waiting task.
            wakeUp.Set();
        }

        private bool IsRunning(long id, Process process)
        {
            // Compares the process instance, not just the id, so an old watcher can't write over a
            // newer download of the same task.
            return downloads.TryGetValue(id, out var current) && current == process;
        }

        /// <summary>
        /// 账户有 Cookie 文件时交给 yt-dlp
        /// </summary>
        private static void AddCookies(List<string> args, WebAccount account)
        {
            // A null account or an empty FileId sends no cookies.
            if (!string.IsNullOrEmpty(account?.FileId))
            {
                args.Add("--cookies");
                args.Add(CookieService.GetCookieFilePath(account.FileId));
            }
        }

        /// <summary>
        /// 启动 PATH 中的 yt-dlp
        /// </summary>
        private static Process StartYtDlp(List<string> args)
        {
            var startInfo = new ProcessStartInfo("yt-dlp")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            // yt-dlp is a Python program; this makes it write UTF-8, which matches the decoding
            // set above.
            startInfo.Environment["PYTHONIOENCODING"] = "utf-8";
            foreach (var arg in args)
            {
                // ArgumentList passes each item as one argument, so paths and addresses with
                // spaces need no quoting.
                startInfo.ArgumentList.Add(arg);
            }
            return Process.Start(startInfo);
        }

        private static async Task<string> ReadLastLineAsync(StreamReader reader)
        {
            var text = await reader.ReadToEndAsync();
            // Empty and whitespace-only lines are dropped: "ERROR: x\n\n" gives "ERROR: x", and no
            // output gives "".
            return text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault() ?? "";
        }
    }
}
