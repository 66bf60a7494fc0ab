/*
 * Queries a remote service for medical enterprise license records, either by license or by
 * corporate name, through CustomRestServiceClient. Each call builds a fresh client pointed at
 * BaseUrl, sends the BaseGetParam to an endpoint path relative to it, and returns the result typed
 * as MedicalEnterpriseLicenseRequestResultDtoJ. A null input returns null before any request is
 * made.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Top;
using Jalvanor.Erp.Dals;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Blls.CustomRestClient;

using Jalvanor.Erp.Models.Params.Common;
namespace Jalvanor.Erp.Blls
{
    public class SysSearchCorpinfoBll
    {

        /// <summary>
        /// Same base URL as SysRegEntpInfoBll (and the same QWX_ADMIN_SERVICE_URL override), held in a separate field here.
        /// </summary>
        private string BaseUrl = Environment.GetEnvironmentVariable("QWX_ADMIN_SERVICE_URL") ?? "https://admin.service.example/";
        /// <summary>
        /// A null input returns null without a network call, so callers cannot tell it apart from
        /// an empty reply by the return value alone.
        /// </summary>
        public MedicalEnterpriseLicenseRequestResultDtoJ SearchByLicense(BaseGetParam input)
    {
        if (input == null)
        {
            return null;
        }
        // A new client per call, so no settings or state carry over between requests made by this
        // class.
        var temp = new CustomRestServiceClient<BaseGetParam, MedicalEnterpriseLicenseRequestResultDtoJ>
        {
            BaseUrl = BaseUrl,
        };
        return temp.Execute("MedicineCorpInfo/SearchByLicense", input);
    }

        /// <summary>
        /// Same flow as SearchByLicense, differing only in the endpoint path; both return the same
        /// result type.
        /// </summary>
        public MedicalEnterpriseLicenseRequestResultDtoJ SearchByCorpname(BaseGetParam input)
        {
            if (input == null)
            {
                return null;
            }
            var temp = new CustomRestServiceClient<BaseGetParam, MedicalEnterpriseLicenseRequestResultDtoJ>
            {
                BaseUrl = BaseUrl,
            };
            // Relies on BaseUrl ending in a slash so that this relative path is appended rather
            // than replacing its last segment.
            return temp.Execute("MedicineCorpInfo/SearchByCorpname", input);
        }
    }
}
