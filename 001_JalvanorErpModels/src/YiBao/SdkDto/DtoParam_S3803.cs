/*
 * Models a paged 3803 query: the request filters by drug code and a begntime/endtime range, and
 * the result holds a list of DtoOutput_S3803 rows, each echoing its upload fields with status and
 * timestamps.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 3803.医药机构查询已上传未确认数据入参
    /// 医药机构查询已上传未确认数据
    /// </summary>
    public class DtoParam_S3803
    {
        /// <summary>
        /// 医药机构药品编号
        /// </summary>
        public string med_list_codg { get; set; }

        public string begntime { get; set; }

        public string endtime { get; set; }

        /// <summary>
        /// page_num is a string, not an int, so it is sent exactly as the caller formats it.
        /// </summary>
        public string page_num { get; set; }
	
    }

     public class DtoResult_S3803
    {
        public List<DtoOutput_S3803> data { get; set; }
        public DtoResult_S3803()
        {

        }
    }

    public class DtoOutput_S3803
    {
        public string medins_list_name { get; set; }
        public string med_list_codg { get; set; }
        public string fixmedins_bchno { get; set; }
        public string begntime { get; set; }
        public string endtime { get; set; }
        public string prodplac_type { get; set; }
        /// <summary>
        /// cnt is a string here, while DtoParam_S3801 declares cnt as decimal; moving a value
        /// between them needs a conversion.
        /// </summary>
        public string cnt { get; set; }
        public string spec { get; set; }
        public string memo { get; set; }
        public string vali_flag { get; set; }
        public string trac_appy_evt_id { get; set; }
        public string appy_time { get; set; }
        public string crte_time { get; set; }
    }
}
