/*
 * Request shape carrying only an mdtrt_id and psn_no pair.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoParam_5202
    { 
        public string mdtrt_id { get; set; }   
        
        public string psn_no { get; set; }  
    }  

}
