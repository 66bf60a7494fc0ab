using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// The lower-case class name deliberately matches the JSON property it fills. Every amount is a
    /// string, so totals must be parsed, not concatenated. For example, "12.50" + "3.00" as strings
    /// gives "12.503.00", while parsing both as decimals gives 15.50.
    /// </summary>
    public  class fmi_declare_pay_sum_d_t_o_s
    {
        /// <summary>
        /// 统筹区医保高值基金结算金额
        /// </summary>
        public string uebmi_hifcs_hund_pay { get; set; }
        /// <summary>
        /// 特病统筹医药费支出
        /// </summary>
        public string sp_subs_hosp_pay { get; set; }
        /// <summary>
        /// 统筹区医保统筹基金结算金额
        /// </summary>
        public string uebmi_hifcs_fund_pay { get; set; }
        /// <summary>
        /// 基本医疗保险统筹基金支出
        /// </summary>
        public string all_fund_pay { get; set; }
        /// <summary>
        /// 基本医疗保险统筹基金支出合计
        /// </summary>
        public string acct_fund_pay { get; set; }
        /// <summary>
        /// 个人账户共济支付金额
        /// </summary>
        public string hi_matn_fund_pay { get; set; }
        /// <summary>
        /// 大病救助基金支出
        /// </summary>
        public string acc_trum_pay { get; set; }
        /// <summary>
        /// 医疗救助基金支出
        /// </summary>
        public string hifmi_fund_pay { get; set; }
        /// <summary>
        /// 厅管县市乡镇级公务员医疗补助基金支出
        /// </summary>
        public string care_fund_pay { get; set; }
        /// <summary>
        /// 医疗补助资金（伤残人员）支出
        /// </summary>
        public string hurt_fund_pay { get; set; }
        /// <summary>
        /// 公务员医疗补助基金超限额基金支出
        /// </summary>
        public string splm_fund_pay { get; set; }
        /// <summary>
        /// 结算时间
        /// </summary>
        public string psntime { get; set; }
        /// <summary>
        /// 特病统筹基金支出
        /// </summary>
        public string sp_subs_hifcs_fund_pay { get; set; }
        /// <summary>
        /// 综合起付线以上统筹范围以外个人现金支付合计
        /// </summary>
        public string all_self_pay { get; set; }
        /// <summary>
        /// 公务员医疗补助超限额部分
        /// </summary>
        public string sup_splm_fund_pay { get; set; }
        /// <summary>
        /// 综合起付线以上统筹范围内个人现金支付合计
        /// </summary>
        public string all_hifcs_self_pay { get; set; }
        /// <summary>
        /// 医疗救助统筹基金支出
        /// </summary>
        public string mihi_hifcs_fund_pay { get; set; }
        /// <summary>
        /// 医疗救助个人负担总费用
        /// </summary>
        public string mihi_self_pay { get; set; }
        /// <summary>
        /// 个人部分标化自付
        /// </summary>
        public string part_self_pay { get; set; }
        /// <summary>
        /// 医保费用基金结算金额
        /// </summary>
        public string uebmi_hifp_fund_pay { get; set; }
        /// <summary>
        /// 生育保险统筹基金支出
        /// </summary>
        public string matn_fund_pay { get; set; }
        /// <summary>
        /// 公务员医疗补助基金支出
        /// </summary>
        public string civaff_fund_pay { get; set; }
        /// <summary>
        /// 统筹区特病个人支付数
        /// </summary>
        public string sp_subs_self_pay { get; set; }
        /// <summary>
        /// 公务员医疗补助统筹基金支出
        /// </summary>
        public string hifcs_fund_pay { get; set; }
        /// <summary>
        /// 结算地区名称
        /// </summary>
        public string insuplc_name { get; set; }
        /// <summary>
        /// 统筹区个人自付标化
        /// </summary>
        public string hifcs_part_self_pay { get; set; }
        /// <summary>
        /// 大病保险统筹基金支出
        /// </summary>
        public string cap_fund_pay { get; set; }
        /// <summary>
        /// 统筹区自费自理费用标化数
        /// </summary>
        public string pre_self_pay { get; set; }
        /// <summary>
        /// 公务员医疗补助超限额个人自费支出
        /// </summary>
        public string splm_fund_self_pay { get; set; }
        /// <summary>
        /// 医疗救助超限额费用医保基金结算部分(市统筹费用)
        /// </summary>
        public string uebmi_self_pay { get; set; }
        /// <summary>
        /// 医药机构申报医疗费
        /// </summary>
        public string medfee_sumamt { get; set; }
        /// <summary>
        /// 超限额部分医院负担
        /// </summary>
        public string sup_hosp_pay { get; set; }
        /// <summary>
        /// 公务员补助起付线合计
        /// </summary>
        public string splm_dedc_pay { get; set; }
        /// <summary>
        /// 特病统筹基金超限额基金支出
        /// </summary>
        public string sp_subs_splm_fund_pay { get; set; }
        /// <summary>
        /// 大病保险超限额基金支出
        /// </summary>
        public string mihi_splm_fund_pay { get; set; }
        /// <summary>
        /// 医疗救助费用医保基金结算部分（医院负担）
        /// </summary>
        public string uebmi_hosp_fund_pay { get; set; }
        /// <summary>
        /// 超限额部分个人负担
        /// </summary>
        public string sup_self_pay { get; set; }
        /// <summary>
        /// 剂型差别自负
        /// </summary>
        public string dedc_selfpay_pay { get; set; }
        /// <summary>
        /// 历年累计医院负担部分
        /// </summary>
        public string hosp_pay { get; set; }
        /// <summary>
        /// 起付线金额
        /// </summary>
        public string hifcs_dedc_pay { get; set; }
        /// <summary>
        /// 大病保险个人自付自理费用
        /// </summary>
        public string cap_self_pay { get; set; }
        /// <summary>
        /// 公务员医疗补助高额医疗补助基金支出
        /// </summary>
        public string hifrh_fund_pay { get; set; }
        /// <summary>
        /// 统筹区公务员个人支付个数
        /// </summary>
        public string splm_part_self_pay { get; set; }
        /// <summary>
        /// 大病保险统筹结算个人自付
        /// </summary>
        public string mihi_fund_pay { get; set; }
        /// <summary>
        /// 结算时限（定时结算、定点结算）
        /// </summary>
        public string quot_psntime { get; set; }
        /// <summary>
        /// 医疗救助费用医保基金结算部分(省统筹费用)
        /// </summary>
        public string uebmi_splm_fund_pay { get; set; }
        /// <summary>
        /// 其他基金支出
        /// </summary>
        public string oth_fund_pay { get; set; }

        /// <summary>
        /// 药品费
        /// </summary>

        public string drugfee { get; set; }

    }

    /// <summary>
    /// One entry per settlement in the declaration detail. It repeats many of the sum fields, but
    /// the summary comments on a few same-named fields differ, for example hifrh_fund_pay and
    /// care_fund_pay. Map by name, not by position.
    /// </summary>
    public class fmi_dcla_detail_pay_d_t_o_s
    {
        /// <summary>
        /// 医疗类型
        /// </summary>
        public string med_type { get; set; }
        /// <summary>
        /// 入院日期
        /// </summary>
        public string adm_date { get; set; }
        /// <summary>
        /// 统筹区医保高值基金结算金额
        /// </summary>
        public string uebmi_hifcs_fund_pay { get; set; }
        /// <summary>
        /// 基本医疗保险统筹基金支出合计
        /// </summary>
        public string acct_fund_pay { get; set; }
        /// <summary>
        /// 个人账户共济支付金额
        /// </summary>
        public string hi_matn_fund_pay { get; set; }
        /// <summary>
        /// 人员编号
        /// </summary>
        public string psn_no { get; set; }
        /// <summary>
        /// 医疗救助基金支出
        /// </summary>
        public string hifmi_fund_pay { get; set; }
        /// <summary>
        ///公务员医疗补助基金支出
        /// </summary>
        public string care_fund_pay { get; set; }
        /// <summary>
        /// 住院天数
        /// </summary>
        public string ip_days { get; set; }
        /// <summary>
        /// 城乡居民大病保险基金支出
        /// </summary>
        public string urbmi_fund_pay { get; set; }
        /// <summary>
        /// 医疗补助资金（伤残人员）支出
        /// </summary>
        public string hurt_fund_pay { get; set; }
        /// <summary>
        /// 住院号
        /// </summary>
        public string ipt_no { get; set; }
        /// <summary>
        /// 公务员医疗补助基金超限额基金支出
        /// </summary>
        public string splm_fund_pay { get; set; }
        /// <summary>
        /// 出院日期
        /// </summary>
        public string dscg_date { get; set; }
        /// <summary>
        /// 综合起付线以上统筹范围以外个人现金支付合计
        /// </summary>
        public string all_self_pay { get; set; }
        /// <summary>
        /// 医药机构就诊结束结算时间
        /// </summary>
        public string mdtrt_setl_time { get; set; }
        /// <summary>
        /// 公务员医疗补助超限额部分
        /// </summary>
        public string sup_splm_fund_pay { get; set; }
        /// <summary>
        /// 超限额部分医疗救助负担/超限额部分大病保险负担
        /// </summary>
        public string sup_hifmi_hifcs_pay { get; set; }
        /// <summary>
        /// 综合起付线以上统筹范围内个人现金支付合计
        /// </summary>
        public string all_hifcs_self_pay { get; set; }
        /// <summary>
        /// 医疗救助统筹基金支出
        /// </summary>
        public string mihi_hifcs_fund_pay { get; set; }
        /// <summary>
        /// 医疗救助个人负担总费用
        /// </summary>
        public string mihi_self_pay { get; set; }
        /// <summary>
        /// 病种编码
        /// </summary>
        public string dise { get; set; }
        /// <summary>
        /// 个人部分标化自付
        /// </summary>
        public string part_self_pay { get; set; }
        /// <summary>
        /// 医保费用基金结算金额
        /// </summary>
        public string uebmi_hifp_fund_pay { get; set; }
        /// <summary>
        /// 生育保险统筹基金支出
        /// </summary>
        public string matn_fund_pay { get; set; }
        /// <summary>
        /// 公务员医疗补助统筹基金支出
        /// </summary>
        public string hifcs_fund_pay { get; set; }
        /// <summary>
        /// 结算地区名称
        /// </summary>
        public string insuplc_name { get; set; }
        /// <summary>
        /// 统筹区个人自付标化
        /// </summary>
        public string hifcs_part_self_pay { get; set; }
        /// <summary>
        /// 大病保险统筹基金支出
        /// </summary>
        public string cap_fund_pay { get; set; }
        /// <summary>
        /// 身份证
        /// </summary>
        public string certno { get; set; }
        /// <summary>
        /// 统筹区自费自理费用标化数
        /// </summary>
        public string pre_self_pay { get; set; }
        /// <summary>
        /// 是否下乡返乡标志
        /// </summary>
        public string prov_flag { get; set; }
        /// <summary>
        /// 公务员医疗补助超限额个人自费支出
        /// </summary>
        public string splm_fund_self_pay { get; set; }
        /// <summary>
        /// 医疗救助超限额费用医保基金结算部分(市统筹费用)
        /// </summary>
        public string uebmi_self_pay { get; set; }
        /// <summary>
        /// 医药机构申报医疗费
        /// </summary>
        public string medfee_sumamt { get; set; }
        /// <summary>
        /// 超限额部分医院负担
        /// </summary>
        public string sup_hosp_pay { get; set; }
        /// <summary>
        /// 公务员补助起付线合计
        /// </summary>
        public string splm_dedc_pay { get; set; }
        /// <summary>
        /// 人员类型名称
        /// </summary>
        public string psn_type_name { get; set; }
        /// <summary>
        /// 就诊id
        /// </summary>
        public string mdtrt_regno { get; set; }
        /// <summary>
        /// 超限额部分大病保险负担
        /// </summary>
        public string mihi_splm_fund_pay { get; set; }
        /// <summary>
        /// 结算id
        /// </summary>
        public string setl_id { get; set; }
        /// <summary>
        /// 预备拨付自付自理部分标准化数
        /// </summary>
        public string pre_self_hifcs_pay { get; set; }
        /// <summary>
        /// 被保险人姓名
        /// </summary>
        public string psn_name { get; set; }
        /// <summary>
        /// 医疗救助费用医保基金结算部分（医院负担）
        /// </summary>
        public string uebmi_hosp_fund_pay { get; set; }
        /// <summary>
        /// 超限额部分个人负担
        /// </summary>
        public string sup_self_pay { get; set; }
        /// <summary>
        /// 剂型差别自负
        /// </summary>
        public string dedc_selfpay_pay { get; set; }
        /// <summary>
        /// 统筹区编号
        /// </summary>
        public string insuplc { get; set; }
        /// <summary>
        /// 起付线金额
        /// </summary>
        public string hifcs_dedc_pay { get; set; }
        /// <summary>
        /// 大病保险个人自付自理费用
        /// </summary>
        public string cap_self_pay { get; set; }
        /// <summary>
        /// 公务员医疗补助超限额基金支出
        /// </summary>
        public string hifrh_fund_pay { get; set; }
        /// <summary>
        /// 统筹区公务员个人支付个数
        /// </summary>
        public string splm_part_self_pay { get; set; }
        /// <summary>
        /// 大病保险统筹结算个人自付
        /// </summary>
        public string mihi_fund_pay { get; set; }
        /// <summary>
        /// 医疗救助费用医保基金结算部分(省统筹费用)
        /// </summary>
        public string uebmi_splm_fund_pay { get; set; }
        /// <summary>
        /// 其他基金支出
        /// </summary>
        public string oth_fund_pay { get; set; }
    }
    /// <summary>
    /// Either list is null when the response omits it, so check before iterating.
    /// </summary>
    public class DtoResult_listSetlDclaInfo
    {
        /// <summary>
        /// 历年累计申请支付金额
        /// </summary>
        public List<fmi_declare_pay_sum_d_t_o_s> fmi_declare_pay_sum_d_t_o_s { get; set; }
        /// <summary>
        /// 本次申请支付金额
        /// </summary>
        public List<fmi_dcla_detail_pay_d_t_o_s> fmi_dcla_detail_pay_d_t_o_s { get; set; }
    }
}
