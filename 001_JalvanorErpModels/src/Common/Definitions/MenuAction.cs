using System;

namespace Jalvanor.Erp.Models.Common.Definitions
{
    /// <summary>
    /// 菜单可执行动作（Flags）。后端 [EnabledCheck] 按此校验，前端用此绑定按钮可见性。
    /// </summary>
    [Flags]
    public enum MenuAction
    {
        /// <summary>
        /// Flags are combined bitwise, so Add | Edit is 3 and All-but-None would be 63. New values
        /// must be unused powers of two.
        /// </summary>
        None = 0,
        Add = 1,
        Edit = 2,
        Audit = 4,
        Delete = 8,
        Import = 16,
        Export = 32,
        /// <summary>
        /// 查看：只要页面权限，不带附加动作（同 None）
        /// </summary>
        View = None
    }
}
