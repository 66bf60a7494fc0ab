namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 数据库连接设置
    /// </summary>
    public class DbConnectionSettingDto
    {
        /// <summary>
        /// 是否为本地服务器
        /// </summary>
        public bool IsServerPC { get; set; } = true;
        /// <summary>
        /// 数据库地址
        /// </summary>
        public string? Host { get; set; }
        /// <summary>
        /// 数据库端口
        /// </summary>
        public string? Port { get; set; }
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string? DataBase { get; set; }
        /// <summary>
        /// 账户
        /// </summary>
        public string? User { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string? Password { get; set; }
        /// <summary>
        /// 加密方式
        /// </summary>
        public string? SslMode { get; set; }
    }
}
