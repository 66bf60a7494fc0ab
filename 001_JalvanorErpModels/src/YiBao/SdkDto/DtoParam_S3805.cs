/*
 * Wraps a single trac_appy_evt_id string as the 3805 request body.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_S3805
    {
        public string trac_appy_evt_id { get; set; }
    }
}
