/*
 * Wraps a code and a message string together with a ReadYBCardData_SiChuan payload in data.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
   public  class ReadYBCardResult_SiChuan
    {

        public string code { get; set; }
        public string message { get; set; }

        public ReadYBCardData_SiChuan data{ get; set; }
    }
}
