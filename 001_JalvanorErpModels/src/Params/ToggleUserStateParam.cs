using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 切换用户账户禁用/启用状态参数
    /// </summary>
    public class ToggleUserStateParam : BaseParam
    {
        /// <summary>
        /// 用户账户ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 状态：true=启用, false=禁用
        /// </summary>
        public bool State { get; set; }
    }
}
