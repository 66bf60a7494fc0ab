using System.Net;

namespace Jalvanor.Erp.Windows.Busi.数据库连接配置
{
    /// <summary>
    /// Info and IP are set independently, so nothing here keeps them consistent.
    /// </summary>
    public class IPAddressInfo
    {
        /// <summary>
        /// 网络地址
        /// </summary>
        public IPAddress Info { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 是否锁定的ip
        /// </summary>
        public bool IsLocked { get; set; }
    }
}
