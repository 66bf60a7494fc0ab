using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Blls.CustomRestClient;

namespace Jalvanor.Erp.Blls
{
    /// <summary>
    /// Calls the remote admin service; each method builds a new client against the same base URL.
    /// </summary>
    public class SysRegEntpInfoBll
    {

        /// <summary>
        /// Shared by all four calls; endpoint paths below are relative to it, so it keeps its
        /// trailing slash. The environment variable QWX_ADMIN_SERVICE_URL overrides it.
        /// </summary>
        private string BaseUrl = Environment.GetEnvironmentVariable("QWX_ADMIN_SERVICE_URL") ?? "https://admin.service.example/";

        public string RegEntpInfo(RegEntpInfoDto input)
        {
            // A null input returns null without any remote call, so callers cannot tell that apart
            // from an empty service reply.
            if (input == null)
            {
                return null;
            }
            // Request type RegEntpInfoDto, reply read as a plain string.
            var temp = new CustomRestServiceClient<RegEntpInfoDto, string>
            {
                BaseUrl = BaseUrl,
            };
            // A synchronous call that blocks the calling thread until the service replies.
            return temp.Execute("Sms/RegEntpInfo", input);
        }

        /// <summary>
        /// 企业信息认证
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public EntpLicenseInfo VerifyEntpInfo(RegEntpInfoDto input)
        {
            if (input == null)
            {
                return null;
            }
            // Same request as registration, but the reply is parsed as licence info.
            var temp = new CustomRestServiceClient<RegEntpInfoDto, EntpLicenseInfo>
            {
                BaseUrl = BaseUrl,
            };
            return temp.Execute("Sms/VerifyEntpInfo", input);
        }

        /// <summary>
        /// 完善企业信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public EntpLicenseInfo UpdateEntpInfo(RegEntpInfoDto input)
        {
            if (input == null)
            {
                return null;
            }
            // Same client shape as verification; only the endpoint path differs.
            var temp = new CustomRestServiceClient<RegEntpInfoDto, EntpLicenseInfo>
            {
                BaseUrl = BaseUrl,
            };
            return temp.Execute("Sms/UpdateEntpInfo", input);
        }

        /// <summary>
        /// 获取企业信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public RegEntpInfoDto GetEntpInfo(RegEntpInfoDto input)
        {
            if (input == null)
            {
                return null;
            }
            // Reply is read back as the same Dto type that was sent.
            var temp = new CustomRestServiceClient<RegEntpInfoDto, RegEntpInfoDto>
            {
                BaseUrl = BaseUrl,
            };
            return temp.Execute("Sms/GetEntpInfo", input);
        }
    }
}
