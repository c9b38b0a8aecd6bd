namespace OctoIsBusyApp.Entity
{
    /// <summary>
    /// 追踪的频道
    /// </summary>
    public class WebWatch
    {
        /// <summary>
        /// 追踪ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 平台域名
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string Avatar { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 平台用户ID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 粉丝数
        /// </summary>
        public int Follower { get; set; }

        /// <summary>
        /// 视频数
        /// </summary>
        public int VideoCount { get; set; }

        /// <summary>
        /// 文章数
        /// </summary>
        public int ArticleCount { get; set; }

        /// <summary>
        /// 频道地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 追踪类型
        /// </summary>
        public int WatchType { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }
    }
}
