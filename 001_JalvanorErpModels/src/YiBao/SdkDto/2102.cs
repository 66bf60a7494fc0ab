using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Regional fee line carrying only the in-hospital detail serial number and the approval flag,
    /// where 1 means approved.
    /// </summary>
    public class feedetail_SiChuan
    {
        /// <summary>
        /// 明细项目费用 明细项目费用序号 费用明细流水号 MT020 feedetl_sn 
        /// 收费明细序号，院内系统产生的费用明细流水号
        /// </summary>
        public string feedetl_sn { get; set; }

        /// <summary>
        /// 医院审批标志 1审批 
        /// </summary>
        public string hosp_appr_flag { get; set; }
    }

    /// <summary>
    /// Internal and empty, so it cannot serve as a request shape outside this assembly.
    /// </summary>
    internal class DtoParam_2102
    {

    }

    /// <summary>
    /// Extension content for a drug line. Example: a box of 3 ampoules of 10 each gives min_pac_cnt
    /// 30 with minpacunt_trac_cnt 1.
    /// </summary>
    public class DetailExpContent
    { 
        /// <summary>
        /// 最小制剂总量 N (22,6) 
        /// 比如一盒药品总共 3 支针剂，每支 10ml，则最小制剂总量为 30.000000 （10.000000*3）
        /// </summary>
        public decimal min_pac_cnt { get; set; }

        /// <summary>
        /// Unit of the minimum preparation quantity in min_pac_cnt.
        /// </summary>
        public string min_pacunt { get; set; }

        /// <summary>
        /// 取最小产品数量 N (22,6) 
        /// 如果此药品只有一个最小制剂单位，则取最小产品数量为 1.000000 （取药品最小制剂中 1 个制剂作为最小产品来计算）
        /// </summary>
        public decimal minpacunt_trac_cnt { get; set; }

        /// <summary>
        /// 换算转换率 C(15) 
        /// </summary>
        public string conv { get; set; }

    }

    /// <summary>
    /// 药品追溯码信息表
    /// </summary>
    public class drugtracinfo
    {
        /// <summary>
        /// 收费明细序号 院内系统产生的费用明细流水号
        /// </summary>
        public string feedetl_sn { get; set; }

        /// <summary>
        /// 药品追溯码 
        /// </summary>
        public string drug_trac_codg { get; set; }

        /// <summary>
        /// 代煎标志 0否 1是
        /// </summary>
        public string trdn_flag { get; set; }
    }

    /// <summary>
    /// Same layout as the 2101 result, but with the 2102 element types; the setldetail list holds
    /// no entries when nothing was settled.
    /// </summary>
    public class DtoResult_2102 
    {
        public List<detlcutinfo_2102> detlcutinfo { get; set; }

        public setlinfo_2102 setlinfo { get; set; }

        public List<setldetail_2102> setldetail { get; set; }
    }
}
