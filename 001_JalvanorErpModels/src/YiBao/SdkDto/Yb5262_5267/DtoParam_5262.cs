using Newtonsoft.Json;
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb5262_5267
{

    /// <summary>
    /// This class shares the paging and time fields of DtoParam5262_5267 but adds filters. Changes
    /// to those shared fields should be made in both classes.
    /// </summary>
    [Serializable]
    /// <summary>
    ///5262-住院医疗费用审批信息查询接口所需的实体类
    /// </summary>
    public class DtoParam_5262
    {
        /// <summary>
        /// 起始时间(格式：yyyyMMddHHmmss)
        /// </summary>
        public string q_begntime { get; set; }
        /// <summary>
        /// 结束时间(格式：yyyyMMddHHmmss)
        /// </summary>
        public string q_endtime { get; set; }
        /// <summary>
        /// 险种类型
        /// </summary>
        public string insutype { get; set; }
        /// <summary>
        /// 清算类别(Y-住院医保统筹清算单;C-一个生育保险统筹病种清算单;Q-其他情形形成的医药机构基本医疗保险资金(个人负担)清算单;A-一个普通门诊慢性病费用清算单; D - 一个药店购药基金支付清算单)
        /// </summary>
        public string clr_type { get; set; }
        /// <summary>
        /// 人员编码
        /// </summary>
        public string psn_no { get; set; }
        /// <summary>
        /// 申报记录状态
        /// </summary>
        public string refd_setl_flag { get; set; }
        /// <summary>
        /// 医疗类别
        /// 01	普通门诊
        /// 02	门诊慢特病
        /// 03	门诊检查
        /// 04	普通住院
        /// 05	职工生育
        /// 06	门(急)诊特殊疾病
        /// 07	门诊挂号
        /// </summary>
        public string med_type { get; set; }
        /// <summary>
        /// 医药机构对账单标志(0- 本月未结清；1- 已结清；2- 不结清；以外数据均无效)
        /// </summary>
        public string medins_stmt_flag { get; set; }
        /// <summary>
        /// 是否失效结清(0- 否 ；1- 是)
        /// </summary>
        public string is_clred { get; set; }
        /// <summary>
        /// 有效标志
        /// </summary>
        public string vali_flag { get; set; }
        /// <summary>
        /// 当前页码
        /// </summary>
        public int page_num { get; set; }
        /// <summary>
        /// 每页数量
        /// </summary>
        public int page_size { get; set; }

        /// <summary>
        /// [JsonIgnore] keeps this field off the wire, so it exists for local use only and is never
        /// sent to the platform.
        /// </summary>
        [JsonIgnore]
        public string exp_content { get; set; }
    }
}
