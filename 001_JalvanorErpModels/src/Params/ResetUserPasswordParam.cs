using System;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// NewPassword falls back to a fixed default when the client sends none.
    /// </summary>
    public class ResetUserPasswordParam : BaseParam
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 新密码（为空时默认"123456"，与旧系统保持一致）
        /// </summary>
        public string NewPassword { get; set; } = "123456";
    }
}
