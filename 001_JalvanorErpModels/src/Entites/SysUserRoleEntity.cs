using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 系统用户角色关联实体
    /// </summary>
    [Table(Name = "qwx_sys_user_role")]
    [Index("idx_user_role_tenant_id", "TenantId", false)]
    [Index("idx_user_role_user_id", "UserId", false)]
    [Index("idx_user_role_role_id", "RoleId", false)]
    [Index("idx_user_role_unique", "UserId,RoleId,TenantId", true)]
    public class SysUserRoleEntity : BaseEntity
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        [System.ComponentModel.Description("用户ID")]
        [Column(StringLength = 36, IsNullable = true)]
        [System.ComponentModel.DataAnnotations.Required]
        public string UserId { get; set; }

        /// <summary>
        /// 角色ID
        /// </summary>
        [System.ComponentModel.Description("角色ID")]
        [Column(StringLength = 36, IsNullable = true)]
        [System.ComponentModel.DataAnnotations.Required]
        public string RoleId { get; set; }

    }
}
