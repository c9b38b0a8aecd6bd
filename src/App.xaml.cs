/*
 * Sets up the application at startup. It first hooks three global exception handlers that write
 * details to a crash log. It then takes the data directory from a -root= argument or a
 * per-platform default, creates the directory, and initializes the services in a fixed order. The
 * two fatal handlers also show a dialog, while the task handler only logs.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using OctoIsBusyApp.Core;
using OctoIsBusyApp.Service;

namespace OctoIsBusyApp;

public partial class App : Application {
    private void App_OnStartup(object sender, StartupEventArgs e) {
        DispatcherUnhandledException += App_DispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

        // If several -root= arguments are given, the last non-blank one wins. For example, "-root=
        // D:\data " becomes D:\data after trimming, while a value of only spaces is ignored.
        foreach (var arg in e.Args) {
            if (!arg.StartsWith("-root=")) {
                continue;
            }

            var dir = arg["-root=".Length..];
            if (!string.IsNullOrWhiteSpace(dir)) {
                AppConf.AppDataDir = dir.Trim();
            }
        }

        if (string.IsNullOrWhiteSpace(AppConf.AppDataDir)) {
            AppConf.AppDataDir = GetPlatformConfigBaseDir();
        }

        if (!Directory.Exists(AppConf.AppDataDir)) {
            Directory.CreateDirectory(AppConf.AppDataDir);
        }

        // Service setup runs only after the data directory has been resolved and created.
        AppDataDirectoryService.Initialize(AppConf.AppName);
        SQLiteService.Initialize();
        UserSettingService.InitRepositoryDir();
        UserSettingService.InitSessionDir();
        UserSettingService.InitSetting("max-concurrent-task", "3");
        UserSettingService.InitSetting("allow-auto-download", "1");
        // 启动下载队列调度器
        DownloadTaskService.Instance.StartMediaDownloadJobWorker();
        AppConf.MachineId = HardwareService.GetMachineId();
        InitLang();
        AuthorizeService.Initialize();
    }

    /// <summary>
    /// e.Handled is left unset, so after the log entry and dialog WPF still treats the exception as
    /// unhandled.
    /// </summary>
    private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
        var msg = $"[UI线程异常] {e.Exception.Message}\r\n{e.Exception.StackTrace}";
        LogCrash(msg); // 写日志
        MessageBox.Show($"程序遇到严重错误即将停止:\n{msg}", "UI Fatal Error"); // 弹窗
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
        // ExceptionObject need not be an Exception, so the message falls back to "Unknown Error"
        // with an empty stack trace.
        var exception = e.ExceptionObject as Exception;
        var msg = $"[非UI线程异常] {exception?.Message ?? "Unknown Error"}\r\n{exception?.StackTrace}";
        LogCrash(msg);
        MessageBox.Show($"程序遇到致命错误 (非UI):\n{msg}", "Fatal Error");
    }

    private void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e) {
        var msg = $"[Task异步异常] {e.Exception.Message}\r\n{e.Exception.StackTrace}";
        LogCrash(msg);
        // Marks the exception as observed so it is not escalated further, and no dialog is shown.
        e.SetObserved();
    }

    /// <summary>
    /// Appends a timestamped entry to crash.log next to the executable. Any write failure is
    /// swallowed so that logging cannot throw from inside a crash handler.
    /// </summary>
    private void LogCrash(string message) {
        try {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crash.log");
            var content = $"[{DateTime.Now}] =========================\r\n{message}\r\n\r\n";
            File.AppendAllText(path, content, System.Text.Encoding.UTF8);
        } catch {
        }
    }

    private void InitLang() {
        var ui = LanguageManager.LoadLanguageConfig();
        LanguageManager.ApplyLanguage(ui);
    }

    private string GetPlatformConfigBaseDir() {
        if (OperatingSystem.IsWindows()) {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        if (OperatingSystem.IsMacOS()) {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Library",
                "Application Support");
        }

        if (OperatingSystem.IsLinux()) {
            // When XDG_CONFIG_HOME is unset, this falls back to .config under the user profile.
            return Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
        }

        // Any other platform uses the current working directory.
        return Environment.CurrentDirectory;
    }
}
