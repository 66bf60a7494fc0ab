/*
 * Carries the system's name, its version string and an integer database version. FreeSql will not
 * sync a table for this type.
 */
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// DbVersion is an int and compares numerically, whereas Version is a free-form string.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class SystemInfoDto : BaseDto
    {
        /// <summary>
        /// 系统名称（如 ERP系统）
        /// </summary>
        [Description("系统名称")]
        public string Name { get; set; }

        /// <summary>
        /// 系统版本号（如 1.0.0）
        /// </summary>
        [Description("系统版本号")]
        public string Version { get; set; }

        /// <summary>
        /// 数据库版本
        /// </summary>
        [Description("数据库版本")]
        public int DbVersion { get; set; }
    }
}
