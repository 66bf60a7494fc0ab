/*
 * Models the 3802 request, keyed by a drug code plus the trac_appy_evt_id that DtoOutput_S3801
 * also carries, and a result holding a list of DtoOutput_S3802 rows.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 3802.医药机构获取账本最新数据 入参
    /// 定点零售药店上传药品追溯信息
    /// </summary>
    public class DtoParam_S3802
    {
        /// <summary>
        /// 医药机构药品编号
        /// </summary>
        public string med_list_codg { get; set; }

        public string trac_appy_evt_id { get; set; }

        public string endtime { get; set; }

        public string fixmedins_bchno { get; set; }
    }

    public class DtoResult_S3802
    {
        public List<DtoOutput_S3802> data { get; set; }
        /// <summary>
        /// data stays null until assigned, because the constructor creates no list.
        /// </summary>
        public DtoResult_S3802()
        {

        }
    }
}
