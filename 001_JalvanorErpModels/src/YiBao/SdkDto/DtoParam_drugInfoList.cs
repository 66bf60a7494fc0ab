/*
 * Carries a drug list query: institution code, last-update time, drug codes and paging. pageNum
 * and pageSize are ints that read 0 when unset.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
   public class DtoParam_drugInfoList
    {

        public string fixmedinsCode
        {
            get;set;
        }
        public string lastUpdtTime
        {
            get;set;
        }
        public string medListCodg
        {
            get;set;
        }

        public string fixmedinsHilistId
        {
            get;
            set;
        }
        public int pageNum
        {
            get;set;
        }
        public int pageSize
        {
            get;set;
        }
    }
}
