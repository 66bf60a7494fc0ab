/*
 * Request envelope that pairs an organisation ID and a transaction type with an untyped data
 * payload.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class NationEcTransParam
    {
        public object data { get; set; }
        public string orgId { get; set; }
        public string transType { get; set; }
    }

}
