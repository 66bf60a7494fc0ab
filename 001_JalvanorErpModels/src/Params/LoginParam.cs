/*
 * Login credentials on top of BaseGetParam. Both fields are nullable, and the password is sent as
 * plain text.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class LoginParam : BaseGetParam
    {
        /// <summary>
        /// 登录账号
        /// </summary>
        public string? LoginName { get; set; }

        /// <summary>
        /// 登录密码（明文，后端进行加密处理）
        /// </summary>
        public string? Password { get; set; }
    }
}
