/*
 * Checks three parts of the interface layer. The first is LanguageManager: reading and writing the
 * Language key of the [General] section of Settings.ini beside the executable, and applying a
 * culture whose strings LocUtil then returns. The second is the host and root-domain rules of
 * UrlUtil, and the third is the add and close tab commands of MainViewModel. The language test
 * deletes Settings.ini in finally, so a run leaves no file behind.
 */
using OctoIsBusyApp.Core;
using OctoIsBusyApp.Util;
using Xunit;

namespace OctoIsBusyApp.Tests
{
    public class InterfaceTests
    {
        private static readonly string iniPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.ini");

        [Fact]
        public void LanguageIsSavedIntoSettingsIniAndApplied()
        {
            try
            {
                File.Delete(iniPath);
                // With no Settings.ini the language falls back to zh-CN.
                Assert.Equal("zh-CN", LanguageManager.LoadLanguageConfig());

                File.WriteAllLines(iniPath, new[] { "[Window]", "Width=1280", "[General]", "Theme=dark", "Language=zh-CN", "[Other]", "Language=fr-FR" });
                LanguageManager.SaveLanguageConfig("en-US");
                // Only Language under [General] changes; the same key under [Other] and every
                // other line stay as they were, in order.
                Assert.Equal(new[] { "[Window]", "Width=1280", "[General]", "Theme=dark", "Language=en-US", "[Other]", "Language=fr-FR" }, File.ReadAllLines(iniPath));
                Assert.Equal("en-US", LanguageManager.LoadLanguageConfig());

                File.WriteAllLines(iniPath, new[] { "[Window]", "Width=1280" });
                LanguageManager.SaveLanguageConfig("en-US");
                // Without a [General] section, a blank line, the section header and the key are
                // appended at the end.
                Assert.Equal(new[] { "[Window]", "Width=1280", "", "[General]", "Language=en-US" }, File.ReadAllLines(iniPath));

                // ApplyLanguage sets the culture that LocUtil reads, so the same key gives the
                // English or the Chinese string.
                LanguageManager.ApplyLanguage(LanguageManager.LoadLanguageConfig());
                Assert.Equal("Refresh", LocUtil.Get("ButtonRefresh"));
                LanguageManager.ApplyLanguage("zh-CN");
                Assert.Equal("刷新", LocUtil.Get("ButtonRefresh"));
            }
            finally
            {
                File.Delete(iniPath);
            }
        }

        [Fact]
        public void UrlRulesGiveHostAndRootDomain()
        {
            Assert.Equal("www.youtube.com", UrlUtil.GetUrlDomain("https://www.youtube.com/@a"));
            Assert.Equal("youtube.com", UrlUtil.GetRootDomain("www.youtube.com"));
            // space.bilibili.com keeps two labels because bilibili is not a listed second-level
            // label; news.bbc.co.uk keeps three because uk has two letters and co is listed; x.com
            // has fewer than three labels and comes back whole.
            Assert.Equal("bilibili.com", UrlUtil.GetRootDomain("https://space.bilibili.com/123"));
            Assert.Equal("example.com.cn", UrlUtil.GetRootDomain("www.example.com.cn"));
            Assert.Equal("bbc.co.uk", UrlUtil.GetRootDomain("https://news.bbc.co.uk/x"));
            Assert.Equal("x.com", UrlUtil.GetRootDomain("x.com"));
            // GetUrlDomain needs an absolute URI and throws on anything else.
            Assert.Throws<UriFormatException>(() => UrlUtil.GetUrlDomain("not a url"));
        }

        [Fact]
        public void MainViewModelAddsAndClosesTabs()
        {
            var model = new MainViewModel();
            Assert.Single(model.Tabs);
            // Adding appends a tab and selects it; the second tab is headed 新标签页 2.
            model.AddTabCommand.Execute(null);
            Assert.Equal(2, model.Tabs.Count);
            Assert.Same(model.Tabs[1], model.SelectedTab);
            Assert.Equal("新标签页 2", model.SelectedTab.Header);

            // Closing accepts only a tab of the list; after the first tab is closed, the added tab
            // keeps its header 新标签页 2 rather than being renumbered.
            Assert.False(model.CloseTabCommand.CanExecute("not a tab"));
            Assert.True(model.CloseTabCommand.CanExecute(model.Tabs[0]));
            model.CloseTabCommand.Execute(model.Tabs[0]);
            Assert.Single(model.Tabs);
            Assert.Equal("新标签页 2", model.Tabs[0].Header);
        }
    }
}
