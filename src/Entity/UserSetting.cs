/*
 * One UserSetting table row: a key and its string value.
 */
namespace OctoIsBusyApp.Entity
{
    /// <summary>
    /// 用户设置（键值对）
    /// </summary>
    public class UserSetting
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
