using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 权限点 DTO
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class SysPermissionDto : BaseDto
    {
        /// <summary>
        /// 权限名称
        /// </summary>
        [Description("权限名称")]
        public string PermissionName { get; set; }

        /// <summary>
        /// 权限编码，如 user:list, user:create
        /// </summary>
        [Description("权限编码")]
        public string Code { get; set; }

        /// <summary>
        /// 权限类型：1菜单 2按钮 3数据
        /// </summary>
        [Description("权限类型：1菜单 2按钮 3数据")]
        public int PermissionType { get; set; } = 1;

        /// <summary>
        /// 上级权限编码
        /// </summary>
        [Description("上级权限编码")]
        public string ParentCode { get; set; }

        /// <summary>
        /// 资源URL
        /// </summary>
        [Description("资源URL")]
        public string ResourceUrl { get; set; }

        /// <summary>
        /// 图标
        /// </summary>
        [Description("图标")]
        public string Icon { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        [Description("排序号")]
        public int SortOrder { get; set; }

        /// <summary>
        /// 上级权限名称 — 冗余，避免查询时重复关联
        /// </summary>
        [Description("上级权限名称")]
        public string ParentName { get; set; }

        /// <summary>
        /// 权限类型名称 — 冗余
        /// </summary>
        [Description("权限类型名称")]
        public string PermissionTypeName { get; set; }
    }
}
