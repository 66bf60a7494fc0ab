using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 2701申请A
    /// </summary>
    public class DtoParam_2701_A
    {
        /// <summary>
        /// 清算类别 Y 1 0201 C(4) 
        /// </summary>
        public string clr_type { get; set; }


        /// <summary>
        /// 清算方式 Y 1 2000 C(4) 
        /// </summary>
        public string clr_way { get; set; }

        /// <summary>
        /// 二级清算类别 N 1 300000 C(6) 
        /// </summary>
        public string clr_type_lv2 { get; set; }

        /// <summary>
        /// 起始时间 Y 1 14 C(6) 
        /// </summary>
        public string begndate { get; set; }

        /// <summary>
        /// 结束时间 Y 1 14 C(6) 
        /// </summary>
        public string enddate { get; set; }
    }

    /// <summary>
    /// Holds the same single field as DtoResult_2701_A.
    /// </summary>
    public class result_2701_A
    {
        /// <summary>
        /// 清算申请事件id
        /// </summary>
        public string clr_appy_evt_id { get; set; }
    }

    /// <summary>
    /// Returned event ID for a clearing application, needed for later follow-up calls.
    /// </summary>
    public class DtoResult_2701_A 
    {
        /// <summary>
        /// 清算申请事件id
        /// </summary>
        public string clr_appy_evt_id { get; set; }
    }
}
