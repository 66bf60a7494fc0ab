using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 系统角色实体
    /// </summary>
    [Table(Name = "qwx_sys_role")]
    [Index("idx_role_tenant_id", "TenantId", false)]
    [Index("idx_role_code", "RoleCode,TenantId", true)]
    public class SysRoleEntity : BaseEntity
    {
        /// <summary>
        /// 角色名称
        /// </summary>
        [System.ComponentModel.Description("角色名称")]
        [Column(StringLength = 64, IsNullable = true)]
        [System.ComponentModel.DataAnnotations.Required]
        public string RoleName { get; set; }

        /// <summary>
        /// 角色编码（唯一标识）
        /// </summary>
        [System.ComponentModel.Description("角色编码")]
        [Column(StringLength = 64, IsNullable = true)]
        [System.ComponentModel.DataAnnotations.Required]
        public string RoleCode { get; set; }

        /// <summary>
        /// 角色描述
        /// </summary>
        [System.ComponentModel.Description("角色描述")]
        [Column(StringLength = 256, IsNullable = true)]
        public string Description { get; set; }

        /// <summary>
        /// 权限ID集合（逗号分隔）
        /// </summary>
        [System.ComponentModel.Description("权限列表")]
        [Column(DbType = "text", IsNullable = true)]
        public string PermissionIds { get; set; }

        /// <summary>
        /// 是否系统用户角色
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsSystemUser { get; set; }

        /// <summary>
        /// 是否内置角色（内置角色不可删除）
        /// </summary>
        [System.ComponentModel.Description("是否内置角色")]
        [Column(IsNullable = true)]
        public bool IsBuiltIn { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Column(StringLength = 500, IsNullable = true)]
        [System.ComponentModel.Description("备注")]
        public string Remark { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        [System.ComponentModel.Description("是否启用")]
        [Column(MapType = typeof(bool), IsNullable = true)]
        public bool IsActive { get; set; } = true;

    }
}
