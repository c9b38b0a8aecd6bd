/*
 * Parses date text, logging and returning null on a format error instead of throwing.
 */
using NLog;

namespace OctoIsBusyApp.Util
{
    public class DateTimeUtil
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static DateTime? ParseDateTime(string val)
        {
            try
            {
                // Only FormatException is caught, so a null argument still throws.
                return DateTime.Parse(val);
            }
            catch (FormatException)
            {
                log.Error("日期格式不正确，无法使用 DateTime.Parse 转换。" + val);
            }
            return null;
        }
    }
}
