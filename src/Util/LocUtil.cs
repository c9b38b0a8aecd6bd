using OctoIsBusyApp.Properties;
using WPFLocalizeExtension.Engine;

namespace OctoIsBusyApp.Util
{
    public class LocUtil
    {
        /// <summary>
        /// The string of Properties/Strings for the interface language that LanguageManager applied.
        /// </summary>
        public static string Get(string key)
        {
            return Strings.ResourceManager.GetString(key, LocalizeDictionary.Instance.Culture);
        }
    }
}
