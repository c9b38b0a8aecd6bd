using OctoIsBusyApp.Core;
using OctoIsBusyApp.Service;
using Xunit;

// The services share one data folder and the download worker's state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OctoIsBusyApp.Tests
{
    /// <summary>
    /// A fresh data folder for the run, set up with the data steps of App_OnStartup.
    /// </summary>
    public static class TestEnvironment
    {
        static TestEnvironment()
        {
            AppConf.AppDataDir = Path.Combine(Path.GetTempPath(), "octo-tests-" + Guid.NewGuid().ToString("N"));
            AppDataDirectoryService.Initialize(AppConf.AppName);
            SQLiteService.Initialize();
            UserSettingService.InitRepositoryDir();
            UserSettingService.InitSessionDir();
            UserSettingService.InitSetting("max-concurrent-task", "3");
            UserSettingService.InitSetting("allow-auto-download", "1");
        }

        public static void Ensure()
        {
        }
    }
}
