namespace Jalvanor.Erp.Models.YiBao.SdkDto.Yb5205
{
    /// <summary>
    /// 5205 慢特病用药明细
    /// </summary>
    public class feedetail
    {
        /// <summary>基本药物标志</summary>
        public string bas_medn_flag { get; set; }
        /// <summary>儿童用药标志</summary>
        public string chld_medc_flag { get; set; }
        /// <summary>收费项目等级</summary>
        public string chrgitm_lv { get; set; }
        /// <summary>数量</summary>
        public string cnt { get; set; }
        /// <summary>剂型名称</summary>
        public string dosform_name { get; set; }
        /// <summary>费用发生时间</summary>
        public string fee_ocur_time { get; set; }
        /// <summary>费用明细流水号</summary>
        public string feedetl_sn { get; set; }
        /// <summary>定点医药机构编号</summary>
        public string fixmedins_code { get; set; }
        /// <summary>定点医药机构名称</summary>
        public string fixmedins_name { get; set; }
        /// <summary>医保谈判药品标志</summary>
        public string hi_nego_drug_flag { get; set; }
        /// <summary>医保目录编码</summary>
        public string hilist_code { get; set; }
        /// <summary>医保目录名称</summary>
        public string hilist_name { get; set; }
        /// <summary>限制使用标志</summary>
        public string lmt_used_flag { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>单价</summary>
        public string pric { get; set; }
        /// <summary>通用名</summary>
        public string prodname { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>处方/医嘱号</summary>
        public string rx_drord_no { get; set; }
        /// <summary>规格</summary>
        public string spec { get; set; }
    }
}
