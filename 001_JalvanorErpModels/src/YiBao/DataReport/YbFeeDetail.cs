namespace Jalvanor.Erp.Models.YiBao.DataReport
{
    /// <summary>
    /// 上报费用明细
    /// </summary>
    public class YbFeeDetail
    {
        /// <summary>开单科室编码</summary>
        public string bilg_dept_codg { get; set; }
        /// <summary>开单科室名称</summary>
        public string bilg_dept_name { get; set; }
        /// <summary>开单医师姓名</summary>
        public string bilg_dr_name { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>收费批次号</summary>
        public string chrg_bchno { get; set; }
        /// <summary>数量</summary>
        public string cnt { get; set; }
        /// <summary>明细项目费用总额</summary>
        public string det_item_fee_sumamt { get; set; }
        /// <summary>出院带药标志</summary>
        public string dscg_tkdrug_flag { get; set; }
        /// <summary>外检标志</summary>
        public string etip_flag { get; set; }
        /// <summary>费用发生时间</summary>
        public string fee_ocur_time { get; set; }
        /// <summary>费用明细流水号</summary>
        public string feedetl_sn { get; set; }
        /// <summary>住院/门诊号</summary>
        public string ipt_otp_no { get; set; }
        /// <summary>就医流水号</summary>
        public string mdtrt_sn { get; set; }
        /// <summary>医疗收费项目类别</summary>
        public string med_chrgitm_type { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>医药机构目录编码</summary>
        public string medins_list_codg { get; set; }
        /// <summary>医药机构目录名称</summary>
        public string medins_list_name { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>单价</summary>
        public string pric { get; set; }
        /// <summary>通用名</summary>
        public string prodname { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>中药使用方式</summary>
        public string tcmdrug_used_way { get; set; }
    }

    /// <summary>
    /// 上报销售信息
    /// </summary>
    public class YbSelInfo
    {
        /// <summary>条形码</summary>
        public string barcode { get; set; }
        /// <summary>批次号</summary>
        public string bchno { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>药品追溯码信息</summary>
        public List<YbDrugTracCodg> drugtracinfo { get; set; }
        /// <summary>有效期止</summary>
        public string expy_end { get; set; }
        /// <summary>最终成交单价</summary>
        public string finl_trns_pric { get; set; }
        /// <summary>定点医药机构批次流水号</summary>
        public string fixmedins_bchno { get; set; }
        /// <summary>定点医药机构目录编号</summary>
        public string fixmedins_hilist_id { get; set; }
        /// <summary>定点医药机构目录名称</summary>
        public string fixmedins_hilist_name { get; set; }
        /// <summary>生产日期</summary>
        public string manu_date { get; set; }
        /// <summary>生产批号</summary>
        public string manu_lotnum { get; set; }
        /// <summary>就医结算类型</summary>
        public string mdtrt_setl_type { get; set; }
        /// <summary>就医流水号</summary>
        public string mdtrt_sn { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>药师姓名</summary>
        public string phar_name { get; set; }
        /// <summary>药师执业资格证号</summary>
        public string phar_prac_cert_no { get; set; }
        /// <summary>开方医师姓名</summary>
        public string prsc_dr_name { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>零售单据号</summary>
        public string rtal_docno { get; set; }
        /// <summary>处方药标志</summary>
        public string rx_flag { get; set; }
        /// <summary>销售/退货数量</summary>
        public string sel_retn_cnt { get; set; }
        /// <summary>销售/退货经办人姓名</summary>
        public string sel_retn_opter_name { get; set; }
        /// <summary>销售/退货时间</summary>
        public string sel_retn_time { get; set; }
        /// <summary>结算ID</summary>
        public string setl_id { get; set; }
        /// <summary>出库单号</summary>
        public string stoout_no { get; set; }
        /// <summary>拆零标志</summary>
        public string trdn_flag { get; set; }
    }

    /// <summary>
    /// 上报销售退货信息
    /// </summary>
    public class YbSelInfoR
    {
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>药品追溯码信息</summary>
        public List<YbDrugTracCodg> drugtracinfo { get; set; }
        /// <summary>有效期止</summary>
        public string expy_end { get; set; }
        /// <summary>最终成交单价</summary>
        public string finl_trns_pric { get; set; }
        /// <summary>定点医药机构批次流水号</summary>
        public string fixmedins_bchno { get; set; }
        /// <summary>定点医药机构目录编号</summary>
        public string fixmedins_hilist_id { get; set; }
        /// <summary>定点医药机构目录名称</summary>
        public string fixmedins_hilist_name { get; set; }
        /// <summary>生产日期</summary>
        public string manu_date { get; set; }
        /// <summary>生产批号</summary>
        public string manu_lotnum { get; set; }
        /// <summary>就医流水号</summary>
        public string mdtrt_sn { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
        /// <summary>医药机构商品销售流水号</summary>
        public string medins_prod_sel_no { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>处方药标志</summary>
        public string rx_flag { get; set; }
        /// <summary>销售/退货数量</summary>
        public string sel_retn_cnt { get; set; }
        /// <summary>销售/退货经办人姓名</summary>
        public string sel_retn_opter_name { get; set; }
        /// <summary>销售/退货时间</summary>
        public string sel_retn_time { get; set; }
        /// <summary>结算ID</summary>
        public string setl_id { get; set; }
        /// <summary>拆零标志</summary>
        public string trdn_flag { get; set; }
    }
}
