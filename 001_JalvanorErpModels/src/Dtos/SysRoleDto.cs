using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 角色 DTO，用于数据传输（继承 BaseDto 保留审计字段）
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class SysRoleDto : BaseDto
    {
        /// <summary>
        /// 角色名称
        /// </summary>
        [Description("角色名称")]
        public string RoleName { get; set; }

        /// <summary>
        /// 角色编码
        /// </summary>
        [Description("角色编码")]
        public string RoleCode { get; set; }

        /// <summary>
        /// 角色描述
        /// </summary>
        [Description("角色描述")]
        public string Description { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        [Description("是否启用")]
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// 权限列表（逗号分隔的权限ID）
        /// </summary>
        [Description("权限列表")]
        public string PermissionIds { get; set; }

        /// <summary>
        /// These two flags have no Description attribute, unlike the other members, so anything
        /// that builds labels from Description gets none for them.
        /// </summary>
        public bool IsSystemUser { get; set; }
        /// <summary>
        /// Defaults to false, while IsActive above defaults to true, so a new role is active but
        /// not built-in.
        /// </summary>
        public bool IsBuiltIn { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Description("备注")]
        public string Remark { get; set; }
    }
}
