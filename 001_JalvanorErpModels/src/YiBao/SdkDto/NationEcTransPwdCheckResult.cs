/*
 * Holds a password-check reply: the status flag, an ecToken and an extra field, all kept as
 * strings.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class NationEcTransPwdCheckResult
    {
        /// <summary>
        /// 密码校验状态： 1：通过 9：不通过
        /// </summary>
        public string pwdFlag { get; set; }
        public string ecToken { get; set; }

        public string extra { get; set; }
    }

}
