using Jalvanor.Erp.Models.Params.Common;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Params
{
    #region 用户管理参数
    /// <summary>
    /// 获取用户列表参数
    /// </summary>
    public class GetSysUserParam : BaseGetParam
    {
        /// <summary>
        /// 用户姓名
        /// </summary>
        [Description("用户姓名")]
        public string? UserName { get; set; }

        /// <summary>
        /// 登录账号
        /// </summary>
        [Description("登录账号")]
        public string? LoginName { get; set; }

        /// <summary>
        /// 邮箱地址
        /// </summary>
        [Description("邮箱地址")]
        public string? Email { get; set; }

        /// <summary>
        /// 手机号码
        /// </summary>
        [Description("手机号码")]
        public string? Phone { get; set; }

        /// <summary>
        /// 所属部门ID
        /// </summary>
        [Description("所属部门ID")]
        public string? DepartmentId { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        [Description("是否启用")]
        public bool? IsActive { get; set; }

        /// <summary>
        /// 角色ID
        /// </summary>
        [Description("角色ID")]
        public string? RoleId { get; set; }
    }
    #endregion
}
