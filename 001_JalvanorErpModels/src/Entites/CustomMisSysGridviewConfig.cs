/*
 * Maps the tenant-scoped form of MisSysGridviewConfig to qwx_sys_gridview_cfg. It adds TenantId
 * through ITenant, hides the base Id with a Guid stored as varchar(36), and redeclares TplId as an
 * override.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using System;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 表格的自定义配置模型
    /// </summary>
    [Table(Name = "qwx_sys_gridview_cfg")]
    public class CustomMisSysGridviewConfig : MisSysGridviewConfig, ITenant
    {
        /// <summary>
        /// Declaring the copying constructor below removes C#'s implicit parameterless one, so this
        /// restores it for code that uses new().
        /// </summary>
        public CustomMisSysGridviewConfig() { }

        /// <summary>
        /// Id is declared with new, so it is a separate property from the base Id and stays
        /// Guid.Empty after this call until it is set.
        /// </summary>
        public CustomMisSysGridviewConfig(MisSysGridviewConfig model) : base(model) { }

        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true, IsNullable = true)]
        public new Guid Id { get; set; }

        /// <summary>
        /// 连锁门店Id
        /// </summary>
        [System.ComponentModel.Description("连锁门店Id")]
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string TenantId { get; set; }

        /// <summary>
        /// 配置项Id
        /// </summary>
        [System.ComponentModel.Description("配置项Id")]
        public override int TplId { get; set; }


    }
}
