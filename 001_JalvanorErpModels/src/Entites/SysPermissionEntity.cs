using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 系统权限实体
    /// </summary>
    [Table(Name = "qwx_sys_permission")]
    [Index("idx_permission_parent_id", "ParentCode", false)]
    [Index("idx_permission_code", "Code", false)]
    public class SysPermissionEntity : BaseEntity
    {
        /// <summary>
        /// 权限名称
        /// </summary>
        [System.ComponentModel.Description("权限名称")]
        [Column(StringLength = 64, IsNullable = true)]
        [System.ComponentModel.DataAnnotations.Required]
        public string PermissionName { get; set; }
        /// <summary>
        /// 权限编码
        /// </summary>
        [System.ComponentModel.Description("权限编码")]
        [Column(StringLength = 64, IsNullable = true)]
        [System.ComponentModel.DataAnnotations.Required]
        public string Code { get; set; }
        /// <summary>
        /// 上级权限编码
        /// </summary>
        [System.ComponentModel.Description("上级权限编码")]
        [Column(StringLength = 36, IsNullable = true)]
        public string ParentCode { get; set; }
        /// <summary>
        /// 资源URL
        /// </summary>
        [System.ComponentModel.Description("资源URL")]
        [Column(StringLength = 256, IsNullable = true)]
        public string ResourceUrl { get; set; }

        /// <summary>
        /// 图标
        /// </summary>
        [System.ComponentModel.Description("图标")]
        [Column(StringLength = 64, IsNullable = true)]
        public string Icon { get; set; }
        /// <summary>
        /// 排序号
        /// </summary>
        [System.ComponentModel.Description("排序号")]
        [Column(IsNullable = true)]
        public int SortOrder { get; set; }

        /// <summary>
        /// 权限类型 1=菜单 2=按钮 3=数据
        /// </summary>
        [System.ComponentModel.Description("权限类型：1菜单 2按钮 3数据")]
        [Column(IsNullable = true)]
        public int PermissionType { get; set; } = 1;
    }
}
