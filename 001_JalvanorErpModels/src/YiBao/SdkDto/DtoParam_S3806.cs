/*
 * Models the paged 3806 exception query. The request pairs clr_appy_evt_id with a string page_num,
 * and the result is a list of DtoOutput_S3806 rows tying each drug to its fee, settlement and
 * clearing month.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 3806.医药机构查询账本异常数据入参
    /// </summary>
    public class DtoParam_S3806
    {
        /// <summary>
        /// 取3801返
        /// </summary>
        public string clr_appy_evt_id { get; set; }

        public string page_num { get; set; }
    }

    public class DtoResult_S3806
    {
        /// <summary>
        /// Null until assigned, because the empty constructor creates no list.
        /// </summary>
        public List<DtoOutput_S3806> data { get; set; }
        public DtoResult_S3806()
        {

        }
    }

    public class DtoOutput_S3806
    {
        public string clr_appy_evt_id { get; set; }
        /// <summary>
        /// 医药机构药品编号
        /// </summary>
        public string med_list_codg { get; set; }
        public string medins_list_name { get; set; }
        public string feedetl_sn { get; set; }
        public string mdtrt_id { get; set; }
        public string setl_id { get; set; }
        public string clrYm { get; set; }
        /// <summary>
        /// det_item_fee_sumamt and trac_det_sumamt are both strings. Comparing them, for example
        /// "12.50" against "12.5", therefore needs numeric parsing rather than string equality.
        /// </summary>
        public string det_item_fee_sumamt { get; set; }
        public string trac_det_sumamt { get; set; }
        public string det_info { get; set; }
        public string detd_stas { get; set; }
    }
}
