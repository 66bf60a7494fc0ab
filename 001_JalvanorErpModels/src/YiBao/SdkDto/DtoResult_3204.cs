/*
 * Request shapes whose fields match the identifiers returned in DtoResult_3203 and
 * DtoResult_S3203.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_3204
    {
        public string clr_appy_evt_id { get; set; } 

    } 

    public class DtoParam_S3204
    {
        public string data_ym { get; set; }

        public string mon_setl_eid { get; set; }
    }
}
