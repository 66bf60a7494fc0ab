/*
 * Maps the system information record to qwx_sys_systeminfo, with the system name, the version text
 * and an integer database version.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    [Description("系统信息表")]
    [Table(Name = "qwx_sys_systeminfo")]
    public class SystemInfoEntity : BaseEntity
    {
        [Description("系统名称")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string Name { get; set; }

        [Description("系统版本号")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string Version { get; set; }

        [Description("数据库版本")]
        [Column(IsNullable = true)]
        public int DbVersion { get; set; }


        /// <summary>
        /// Overrides the inherited key so that each new instance gets a fresh Guid, which MapType
        /// stores as a varchar(36) string.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true, IsNullable = true)]
        public override Guid Id { get; set; } = Guid.NewGuid();
    }
}
