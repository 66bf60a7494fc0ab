namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Query filter for settlement declarations. Every value is a string, including the dates and
    /// the year-month.
    /// </summary>
    public class DtoParam_listSetlDclaInfo
    {
        /// <summary>
        /// 人员编号
        /// </summary>
        public string psn_no { get; set; }
        /// <summary>
        /// 申报年月
        /// </summary>
        public string dcla_ym { get; set; }
        /// <summary>
        /// 定点医药机构编号
        /// </summary>
        public string fixmedins_code { get; set; }
        /// <summary>
        /// 医疗费定点医药机构所属参保地
        /// </summary>
        public string fix_blng_admdvs { get; set; }
        /// <summary>
        /// 经办标志
        /// </summary>
        public string oprt_flag { get; set; }
        /// <summary>
        /// 入出院类别
        /// </summary>
        public string out_type { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string begndate { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string enddate { get; set; }
        /// <summary>
        /// 申报类型 1-医疗费用申报 2-医药机构费用申报
        /// </summary>
        public string dcla_type { get; set; }
        /// <summary>
        /// 医疗类别
        /// </summary>
        public string med_type { get; set; }
        /// <summary>
        ///就医地医保区划 
        /// </summary>
        public string mdtrtarea_admvs { get; set; }
        /// <summary>
        /// 统筹地区编码
        /// </summary>
        public string insuplc_admdvs { get; set; }
    }
}
