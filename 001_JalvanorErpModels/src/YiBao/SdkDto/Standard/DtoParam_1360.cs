/*
 * Request body with two string fields, left null when unset.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Standard
{
    public class DtoParam_1360
    {
        public string med_list_codg { get; set; }
        public string fee_ocur_time { get; set; }
    }
}
