// Stand-in for WPFLocalizeExtension, which is not served: only LocalizeDictionary.Instance.Culture,
// the one member the program calls, which LanguageManager sets and LocUtil reads.
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;
    }
}
