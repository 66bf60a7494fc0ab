using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 本地License吊销列表缓存
    /// </summary>
    [Description("本地License吊销列表缓存")]
    [Table(Name = "qwx_sys_license_revocation")]
    public class LocalLicenseRevocationEntity : BaseEntity
    {
        /// <summary>
        /// License.jti（吊销条目）
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = false)]
        [Description("License.jti")]
        public string Jti { get; set; } = string.Empty;
        /// <summary>
        /// 吊销原因
        /// </summary>
        [Column(DbType = "varchar(255)", IsNullable = true)]
        [Description("吊销原因")]
        public string Reason { get; set; }=string.Empty;
        /// <summary>
        /// 同步时间
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("同步时间")]
        public DateTime? SyncedTime { get; set; }
    }
}
