namespace OctoIsBusyApp.Entity
{
    /// <summary>
    /// 网站账户，每个账户有自己的 Cookie 与会话目录
    /// </summary>
    public class WebAccount
    {
        /// <summary>
        /// 账户ID，0 为浏览器自身账户，-1 为临时账户，保存的账户大于 0
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 账户名称
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// 平台域名
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Cookie JSON
        /// </summary>
        public string Cookies { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string Avatar { get; set; }

        /// <summary>
        /// Cookie 文件名
        /// </summary>
        public string FileId { get; set; }

        /// <summary>
        /// 主页地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 平台用户ID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 关注数
        /// </summary>
        public int FollowCount { get; set; }

        /// <summary>
        /// 视频数
        /// </summary>
        public int VideoCount { get; set; }

        /// <summary>
        /// 文章数
        /// </summary>
        public int ArticleCount { get; set; }

        /// <summary>
        /// 点赞数
        /// </summary>
        public int LikeCount { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// 登录密码
        /// </summary>
        public string LoginPassword { get; set; }

        /// <summary>
        /// 登录手机
        /// </summary>
        public string LoginPhone { get; set; }

        /// <summary>
        /// 登录邮箱
        /// </summary>
        public string LoginEmail { get; set; }

        /// <summary>
        /// 浏览器自身账户（主页与普通新标签页），不保存
        /// </summary>
        public static WebAccount GetRootAccount()
        {
            return new WebAccount { Id = 0, AccountName = "" };
        }

        /// <summary>
        /// 临时账户（无账户或账户不存在时），不保存
        /// </summary>
        public static WebAccount GetTempAccount()
        {
            return new WebAccount { Id = -1, AccountName = "" };
        }
    }
}
