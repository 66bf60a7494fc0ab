/*
 * PullRegisteredParam carries the tenant id, mobile number and verification code used to pull a
 * registration, each defaulting to an empty string. PullRegisteredResult pairs the registered
 * company info with its license info.
 */
using Jalvanor.Erp.Models.Dtos;
using System.ComponentModel.DataAnnotations;

namespace Jalvanor.Erp.Models.Params
{
    public class PullRegisteredParam
    {
        /// <summary>
        /// 账套号
        /// </summary>
        public string TenantId { get; set; } = string.Empty;

        /// <summary>
        /// 手机号
        /// </summary>
        public string Mobile { get; set; } = string.Empty;

        /// <summary>
        /// 验证码
        /// </summary>
        public string VerifyCode { get; set; } = string.Empty;
    }

    /// <summary>
    /// 拉取注册并授权后返回的汇总
    /// </summary>
    public class PullRegisteredResult
    {
        public RegEntpInfoDto RegInfo { get; set; }
        public EntpLicenseInfo License { get; set; }
    }
}
