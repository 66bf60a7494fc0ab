/*
 * Holds a shared constant base address for web API requests.
 */
namespace Jalvanor.Erp.Models.Common
{
    public class CommonGlobal
    {
        public const string TencentWebApiBaseUrl = "https://admin.example/";
    }
}
