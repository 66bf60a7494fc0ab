using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Extension content sent with a reversal; card_token identifies the user card.
    /// </summary>
    public class ExpContent
    {
        /// <summary>
        /// 用户卡id
        /// </summary>
        public string card_token { get; set; }
    }

    /// <summary>
    /// Regional reversal input. setl_id, mdtrt_id and psn_no are required, and expContent may be
    /// left null.
    /// </summary>
    public class DtoParam_2103_SiChuan
    {
        /// <summary>
        /// 结算 ID Y 
        /// </summary>
        public string setl_id { get; set; }

        /// <summary>
        /// 就诊ID Y 
        /// 医疗机构生成的就诊ID
        /// </summary>
        public string mdtrt_id { get; set; }

        /// <summary>
        /// 个人编号 Y 
        /// 就医人员个人编号
        /// </summary>
        public string psn_no { get; set; }

        /// <summary>
        /// 扩展字段 N 
        /// </summary>
        public ExpContent expContent { get; set; }
    }
}
