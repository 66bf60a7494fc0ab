namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 本机启动方式
    /// </summary>
    public enum StartupMode
    {
        /// <summary>未配置</summary>
        NotConfigured = 0,
        /// <summary>主机：本机运行服务</summary>
        Host = 1,
        /// <summary>客户端：连接其它主机</summary>
        Client = 2,
        /// <summary>网络服务</summary>
        NetworkService = 3
    }
}
