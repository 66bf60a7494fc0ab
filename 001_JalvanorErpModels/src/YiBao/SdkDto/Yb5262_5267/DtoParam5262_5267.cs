using Newtonsoft.Json;
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb5262_5267
{

    /// <summary>
    /// [Serializable] has no effect on JSON output. Property names are the wire keys.
    /// </summary>
    [Serializable]
    /// <summary>
    ///5262-住院医疗费用审批信息查询、5267-自动核定征询单推送反馈接口共用的接口参数
    /// </summary>
    public class DtoParam5262_5267
    {
        /// <summary>
        /// 申报记录状态
        /// </summary>
        public string refd_setl_flag { get; set; }
        /// <summary>
        /// 起始时间(格式：yyyyMMddHHmmss)
        /// </summary>
        public string q_begntime { get; set; }
        /// <summary>
        /// 结束时间(格式：yyyyMMddHHmmss)
        /// </summary>
        public string q_endtime { get; set; }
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
        /// 当前页码
        /// </summary>
        public int page_num { get; set; }
        /// <summary>
        /// 每页数量
        /// </summary>
        public int page_size { get; set; }
    }
}
