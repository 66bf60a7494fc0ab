using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 本地License签名公钥缓存
    /// </summary>
    [Description("本地License签名公钥缓存")]
    [Table(Name = "qwx_sys_license_signing_key_cache")]
    public class LocalSigningKeyCacheEntity : BaseEntity
    {
        /// <summary>
        /// 密钥版本（与 License.kid 对应）
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = false)]
        [Description("密钥版本")]
        public string Kid { get; set; } = string.Empty;
        /// <summary>
        /// 算法：RS256
        /// </summary>
        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("算法")]
        public string Algorithm { get; set; } = "RS256";
        /// <summary>
        /// PEM 格式公钥
        /// </summary>
        [Column(DbType = "text", IsNullable = true)]
        [Description("公钥PEM")]
        public string PublicKeyPem { get; set; } = string.Empty;
        /// <summary>
        /// 生效起始日
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("生效起始日")]
        public DateTime? ValidFrom { get; set; }
        /// <summary>
        /// 失效日
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("失效日")]
        public DateTime? ValidUntil { get; set; }
        /// <summary>
        /// 状态：active / retired
        /// </summary>
        [Column(DbType = "varchar(16)", IsNullable = true)]
        [Description("状态")]
        public string Status { get; set; } = "active";
        /// <summary>
        /// 同步时间
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("同步时间")]
        public DateTime? SyncedTime { get; set; }
    }
}
