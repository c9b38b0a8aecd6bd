namespace OctoIsBusyApp.Entity
{
    /// <summary>
    /// 下载任务状态
    /// </summary>
    public static class DownloadTaskState
    {
        /// <summary>
        /// 排队中
        /// </summary>
        public const int Pending = 0;

        /// <summary>
        /// 下载中
        /// </summary>
        public const int Downloading = 10;

        /// <summary>
        /// 已完成
        /// </summary>
        public const int Done = 20;

        /// <summary>
        /// 已停止
        /// </summary>
        public const int Stopped = 21;

        /// <summary>
        /// 已失败
        /// </summary>
        public const int Failed = 22;
    }
}
