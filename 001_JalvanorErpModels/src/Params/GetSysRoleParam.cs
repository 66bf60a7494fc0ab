using Jalvanor.Erp.Models.Params.Common;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Params
{
    #region 角色管理参数
    /// <summary>
    /// 获取角色列表参数
    /// </summary>
    public class GetSysRoleParam : BaseGetParam
    {
        /// <summary>
        /// 角色名称
        /// </summary>
        [Description("角色名称")]
        public string? RoleName { get; set; }

        /// <summary>
        /// 角色编码
        /// </summary>
        [Description("角色编码")]
        public string? RoleCode { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        [Description("是否启用")]
        public bool? IsActive { get; set; }
    }
    #endregion
}
