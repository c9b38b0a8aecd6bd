using System;

namespace OctoIsBusyApp.Entity
{
    /// <summary>
    /// 会员授权信息，保存状态、有效期、绑定设备和功能矩阵；日期为 DateTime，未赋值时为 DateTime.MinValue。
    /// </summary>
    public class Authorize
    {
        /// <summary>
        /// 许可证状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public int MemberType { get; set; }

        /// <summary>
        /// 会员生效日期
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// 会员过期日期
        /// </summary>
        public DateTime ExpireDate { get; set; }

        /// <summary>
        /// 最后检查授权时间
        /// </summary>
        public DateTime LastCheckTime { get; set; }

        /// <summary>
        /// 许可证密钥
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// 绑定的设备ID
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// 授权的频道
        /// </summary>
        public string AuthrizeChannel { get; set; }

        /// <summary>
        /// 功能矩阵 JSON
        /// </summary>
        public string FeaturesJson { get; set; }

        /// <summary>
        /// 服务端响应消息
        /// </summary>
        public string ServerMessage { get; set; }
    }
}
