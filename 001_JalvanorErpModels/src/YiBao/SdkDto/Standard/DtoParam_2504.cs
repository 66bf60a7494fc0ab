using Newtonsoft.Json;
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Standard
{
    /// <summary>
    /// trt_dcla_detl_sn here carries the serial that comes back in DtoResult_2503.result. Its name
    /// must stay the same so the value can be copied across unchanged.
    /// </summary>
    [Serializable]
    /// <summary>
    /// 2504-处方外配药品明细信息销售反馈接口
    /// </summary>
    public class DtoParam_2504
    {
        /// <summary>
        /// 门诊大病/慢性病申报记录流水号
        /// </summary>
        public string trt_dcla_detl_sn { get; set; }
        /// <summary>
        /// 人员编号
        /// </summary>
        public string psn_no { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
