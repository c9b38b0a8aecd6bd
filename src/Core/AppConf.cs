/*
 * Holds process-wide settings as static members: two compile-time home URL constants and several
 * mutable static strings that any code can read or reassign at run time.
 */
using OctoIsBusyApp.Entity;

namespace OctoIsBusyApp.Core
{
    public static class AppConf
    {
        public const string HOME_DEFAULT_URL = "http://home.example";
        public const string HOME_URL_PATTERN = HOME_DEFAULT_URL + "/*";
        public static string SERVICE_URL = "https://service.example";

        public static string AppName = "OctoIsBusyApp";
        public static string AppDataDir = "";
        public static string MachineId = string.Empty;
        public static string DOWNLOAD_MAX = "KT2a8rjlLpSomq9AcERQmw==";
        public static string ACCOUNT_MAX = "ozIeE5UIY4gPJr4CMRQQ9A==";
        /// <summary>
        /// LanguageManager returns this when Settings.ini or its Language key is absent.
        /// </summary>
        public static string Lang = "zh-CN";
    }
}
