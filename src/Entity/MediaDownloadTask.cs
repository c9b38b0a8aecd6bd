namespace OctoIsBusyApp.Entity
{
    /// <summary>
    /// 媒体下载任务
    /// </summary>
    public class MediaDownloadTask
    {
        /// <summary>
        /// 任务ID
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// 下载所用账户ID
        /// </summary>
        public int WebAccountId { get; set; }

        /// <summary>
        /// 标题（文件名）
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 媒体地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 平台域名
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// 保存路径
        /// </summary>
        public string SaveAs { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 进度（0-100）
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// 状态，见 DownloadTaskState
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// 软删除标记
        /// </summary>
        public int Deleted { get; set; }
    }
}
