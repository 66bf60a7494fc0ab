/*
 * Property-only classes that mirror the nodes of medical-insurance interface messages: the common
 * request header DtoParam with its input body, inputs for transactions such as 2101 and 3201, and
 * output nodes for personnel, settlement, diagnosis, fee and card-reading data. Data moves through
 * them only by assigning and reading properties, since no class has methods or constructors. Money
 * is decimal in setlinfo, insuinfo, DtoResult_5204 and DtoParam_3201 but string in setlinfo_2101,
 * setlinfo_2102 and DtoParamInput_3202_SichuanYD, so copying amounts between them needs explicit
 * conversion. This namespace and Yb5205 each declare a feedetail class, so code importing both
 * must qualify the name.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 人员基本信息（1101 等返回节点）
    /// </summary>
    public class baseinfo
    {
        /// <summary>年龄</summary>
        public string age { get; set; }
        /// <summary>出生日期</summary>
        public string brdy { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>性别</summary>
        public string gend { get; set; }
        /// <summary>就诊凭证编号</summary>
        public string mdtrt_cert_no { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>民族</summary>
        public string naty { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
    }

    /// <summary>
    /// 参保信息
    /// </summary>
    public class insuinfo
    {
        /// <summary>余额</summary>
        public decimal balc { get; set; }
        /// <summary>公务员标志</summary>
        public string cvlserv_flag { get; set; }
        /// <summary>单位名称</summary>
        public string emp_name { get; set; }
        /// <summary>参保地医保区划</summary>
        public string insuplc_admdvs { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>暂停参保日期</summary>
        public string paus_insu_date { get; set; }
        /// <summary>个人参保日期</summary>
        public string psn_insu_date { get; set; }
        /// <summary>参保状态</summary>
        public string psn_insu_stas { get; set; }
        /// <summary>人员类别</summary>
        public string psn_type { get; set; }
        /// <summary>异地标志</summary>
        public string ydflag { get; set; }
    }

    /// <summary>
    /// 身份信息
    /// </summary>
    public class idetinfo
    {
        /// <summary>开始时间</summary>
        public string begntime { get; set; }
        /// <summary>结束时间</summary>
        public string endtime { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>人员身份类别</summary>
        public string psn_idet_type { get; set; }
        /// <summary>人员类型等级</summary>
        public string psn_type_lv { get; set; }
    }

    /// <summary>
    /// 结算信息
    /// </summary>
    public class setlinfo
    {
        /// <summary>个人账户支出</summary>
        public decimal acct_pay { get; set; }
        /// <summary>年龄</summary>
        public string age { get; set; }
        /// <summary>余额</summary>
        public decimal balc { get; set; }
        /// <summary>现金支付金额</summary>
        public decimal cash_payamt { get; set; }
        /// <summary>清算类别</summary>
        public string clr_type { get; set; }
        /// <summary>基金支付总额</summary>
        public decimal fund_pay_sumamt { get; set; }
        /// <summary>性别</summary>
        public string gend { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>发票号</summary>
        public string invono { get; set; }
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>医疗费总额</summary>
        public decimal medfee_sumamt { get; set; }
        /// <summary>经办时间</summary>
        public string opt_time { get; set; }
        /// <summary>经办人姓名</summary>
        public string opter_name { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>个人支付金额</summary>
        public decimal psn_pay { get; set; }
        /// <summary>退费结算标志</summary>
        public string refd_setl_flag { get; set; }
        /// <summary>结算ID</summary>
        public string setl_id { get; set; }
        /// <summary>结算时间</summary>
        public string setl_time { get; set; }
    }

    /// <summary>
    /// 结算基金分项
    /// </summary>
    public class setldetail
    {
    }

    /// <summary>
    /// 2101 结算信息
    /// </summary>
    public class setlinfo_2101
    {
        /// <summary>个人账户共济支付金额</summary>
        public string acct_mulaid_pay { get; set; }
        /// <summary>个人账户支出</summary>
        public string acct_pay { get; set; }
        /// <summary>实际支付起付线</summary>
        public string act_pay_dedc { get; set; }
        /// <summary>余额</summary>
        public string balc { get; set; }
        /// <summary>公务员医疗补助资金支出</summary>
        public string cvlserv_pay { get; set; }
        /// <summary>全自费金额</summary>
        public string fulamt_ownpay_amt { get; set; }
        /// <summary>基金支付总额</summary>
        public string fund_pay_sumamt { get; set; }
        /// <summary>企业补充医疗保险基金支出</summary>
        public string hifes_pay { get; set; }
        /// <summary>居民大病保险资金支出</summary>
        public string hifmi_pay { get; set; }
        /// <summary>职工大额医疗费用补助基金支出</summary>
        public string hifob_pay { get; set; }
        /// <summary>基本医疗保险统筹基金支出</summary>
        public string hifp_pay { get; set; }
        /// <summary>符合政策范围金额</summary>
        public string inscp_scp_amt { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>医疗救助基金支出</summary>
        public string maf_pay { get; set; }
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>医疗费总额</summary>
        public string medfee_sumamt { get; set; }
        /// <summary>医药机构结算ID</summary>
        public string medins_setl_id { get; set; }
        /// <summary>其他支出</summary>
        public string oth_pay { get; set; }
        /// <summary>超限价自费费用</summary>
        public string overlmt_selfpay { get; set; }
        /// <summary>先行自付金额</summary>
        public string preselfpay_amt { get; set; }
        /// <summary>个人现金支出</summary>
        public string psn_cash_pay { get; set; }
        /// <summary>个人负担总金额</summary>
        public string psn_part_amt { get; set; }
        /// <summary>结算时间</summary>
        public string setl_time { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
    }

    /// <summary>
    /// 2101 结算基金分项
    /// </summary>
    public class setldetail_2101
    {
    }

    /// <summary>
    /// 2101 明细分割信息
    /// </summary>
    public class detlcutinfo_2101
    {
    }

    /// <summary>
    /// 2102 结算信息
    /// </summary>
    public class setlinfo_2102
    {
        /// <summary>个人账户共济支付金额</summary>
        public string acct_mulaid_pay { get; set; }
        /// <summary>个人账户支出</summary>
        public string acct_pay { get; set; }
        /// <summary>余额</summary>
        public string balc { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>清算经办机构</summary>
        public string clr_optins { get; set; }
        /// <summary>清算类别</summary>
        public string clr_type { get; set; }
        /// <summary>清算方式</summary>
        public string clr_way { get; set; }
        /// <summary>公务员医疗补助资金支出</summary>
        public string cvlserv_pay { get; set; }
        /// <summary>基金支付总额</summary>
        public string fund_pay_sumamt { get; set; }
        /// <summary>性别</summary>
        public string gend { get; set; }
        /// <summary>伤残人员医疗保障基金支出</summary>
        public string hifdm_pay { get; set; }
        /// <summary>企业补充医疗保险基金支出</summary>
        public string hifes_pay { get; set; }
        /// <summary>居民大病保险资金支出</summary>
        public string hifmi_pay { get; set; }
        /// <summary>职工大额医疗费用补助基金支出</summary>
        public string hifob_pay { get; set; }
        /// <summary>基本医疗保险统筹基金支出</summary>
        public string hifp_pay { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>医疗救助基金支出</summary>
        public string maf_pay { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>医疗费总额</summary>
        public string medfee_sumamt { get; set; }
        /// <summary>医药机构结算ID</summary>
        public string medins_setl_id { get; set; }
        /// <summary>其他支出</summary>
        public string oth_pay { get; set; }
        /// <summary>基本医疗保险统筹基金支付比例</summary>
        public string pool_prop_selfpay { get; set; }
        /// <summary>个人现金支出</summary>
        public string psn_cash_pay { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>个人负担总金额</summary>
        public string psn_part_amt { get; set; }
        /// <summary>人员类别</summary>
        public string psn_type { get; set; }
        /// <summary>结算ID</summary>
        public string setl_id { get; set; }
        /// <summary>结算时间</summary>
        public string setl_time { get; set; }
    }

    /// <summary>
    /// 2102 结算基金分项
    /// </summary>
    public class setldetail_2102
    {
    }

    /// <summary>
    /// 2102 明细分割信息
    /// </summary>
    public class detlcutinfo_2102
    {
        /// <summary>费用明细流水号</summary>
        public string feedetl_sn { get; set; }
        /// <summary>数量</summary>
        public string cnt { get; set; }
    }

    /// <summary>
    /// 5102 医执人员信息（输出节点名为 feedetail）
    /// </summary>
    public class feedetail
    {
        /// <summary>开始时间</summary>
        public string begntime { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>变更原因</summary>
        public string chg_rea { get; set; }
        /// <summary>结束时间</summary>
        public string endtime { get; set; }
        /// <summary>医保医师标志</summary>
        public string hi_dr_flag { get; set; }
        /// <summary>执业证书编号</summary>
        public string prac_cert_no { get; set; }
        /// <summary>执业人员证件号码</summary>
        public string prac_psn_cert { get; set; }
        /// <summary>执业人员代码</summary>
        public string prac_psn_code { get; set; }
        /// <summary>执业人员姓名</summary>
        public string prac_psn_name { get; set; }
        /// <summary>执业人员编号</summary>
        public string prac_psn_no { get; set; }
        /// <summary>执业人员分类</summary>
        public string prac_psn_type { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
    }

    /// <summary>
    /// 诊断信息
    /// </summary>
    public class diseinfo
    {
        /// <summary>入院病情</summary>
        public string adm_cond { get; set; }
        /// <summary>诊断代码</summary>
        public string diag_code { get; set; }
        /// <summary>诊断科室</summary>
        public string diag_dept { get; set; }
        /// <summary>诊断信息ID</summary>
        public string diag_info_id { get; set; }
        /// <summary>诊断名称</summary>
        public string diag_name { get; set; }
        /// <summary>诊断排序号</summary>
        public string diag_srt_no { get; set; }
        /// <summary>诊断时间</summary>
        public string diag_time { get; set; }
        /// <summary>诊断类别</summary>
        public string diag_type { get; set; }
        /// <summary>诊断医生姓名</summary>
        public string dise_dor_name { get; set; }
        /// <summary>诊断医生编码</summary>
        public string dise_dor_no { get; set; }
        /// <summary>出入院诊断类别</summary>
        public string inout_diag_type { get; set; }
        /// <summary>主诊断标志</summary>
        public string maindiag_flag { get; set; }
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>经办时间</summary>
        public string opt_time { get; set; }
        /// <summary>经办人姓名</summary>
        public string opter_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
    }

    /// <summary>
    /// 就诊信息
    /// </summary>
    public class mdtrtinfo
    {
        /// <summary>入院科室编码</summary>
        public string adm_dept_codg { get; set; }
        /// <summary>入院科室名称</summary>
        public string adm_dept_name { get; set; }
        /// <summary>年龄</summary>
        public string age { get; set; }
        /// <summary>主治医生编码</summary>
        public string atddr_no { get; set; }
        /// <summary>开始时间</summary>
        public string begntime { get; set; }
        /// <summary>主诊医师姓名</summary>
        public string chfpdr_name { get; set; }
        /// <summary>公务员标志</summary>
        public string cvlserv_flag { get; set; }
        /// <summary>住院主诊断代码</summary>
        public string dscg_maindiag_code { get; set; }
        /// <summary>住院主诊断名称</summary>
        public string dscg_maindiag_name { get; set; }
        /// <summary>结束时间</summary>
        public string endtime { get; set; }
        /// <summary>灵活就业标志</summary>
        public string flxempe_flag { get; set; }
        /// <summary>性别</summary>
        public string gend { get; set; }
        /// <summary>在院状态</summary>
        public string inhosp_stas { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>住院天数</summary>
        public string ipt_days { get; set; }
        /// <summary>住院/门诊号</summary>
        public string ipt_otp_no { get; set; }
        /// <summary>救助对象标志</summary>
        public string maf_psn_flag { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>病历号</summary>
        public string medrcdno { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>新生儿标志</summary>
        public string nwb_flag { get; set; }
        /// <summary>经办时间</summary>
        public string opt_time { get; set; }
        /// <summary>经办人姓名</summary>
        public string opter_name { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>人员类别</summary>
        public string psn_type { get; set; }
    }

    /// <summary>
    /// 医药机构信息
    /// </summary>
    public class medinsinfo
    {
        /// <summary>定点医药机构编号</summary>
        public string fixmedins_code { get; set; }
        /// <summary>定点医药机构名称</summary>
        public string fixmedins_name { get; set; }
        /// <summary>定点医疗服务机构类型</summary>
        public string fixmedins_type { get; set; }
        /// <summary>医院等级</summary>
        public string hosp_lv { get; set; }
        /// <summary>统一社会信用代码</summary>
        public string uscc { get; set; }
    }

    /// <summary>
    /// 人员定点信息
    /// </summary>
    public class psnfixmedin
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>定点排序号</summary>
        public string fix_srt_no { get; set; }
        /// <summary>定点医药机构编号</summary>
        public string fixmedins_code { get; set; }
        /// <summary>定点医药机构名称</summary>
        public string fixmedins_name { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
    }

    /// <summary>
    /// 人员累计信息
    /// </summary>
    public class cuminfo
    {
        /// <summary>累计值</summary>
        public string cum { get; set; }
        /// <summary>累计类别代码</summary>
        public string cum_type_code { get; set; }
        /// <summary>累计年月</summary>
        public string cum_ym { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>年度</summary>
        public string year { get; set; }
    }

    /// <summary>
    /// 治疗信息
    /// </summary>
    public class trtinfo
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>基金支付类型</summary>
        public string fund_pay_type { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>审批结果</summary>
        public string trt_chk_rslt { get; set; }
        /// <summary>审批类别</summary>
        public string trt_chk_type { get; set; }
        /// <summary>待遇享受标志</summary>
        public string trt_enjymnt_flag { get; set; }
    }

    /// <summary>
    /// 处方明细
    /// </summary>
    public class rxDetlList
    {
    }

    /// <summary>
    /// 处方门诊信息
    /// </summary>
    public class rxOtpinfo
    {
        /// <summary>病情描述</summary>
        public string diseCondDscr { get; set; }
        /// <summary>性别</summary>
        public string gend { get; set; }
        /// <summary>主诊断代码</summary>
        public string maindiagCode { get; set; }
        /// <summary>主诊断名称</summary>
        public string maindiagName { get; set; }
        /// <summary>医疗类别</summary>
        public string medType { get; set; }
        /// <summary>患者年龄</summary>
        public string patnAge { get; set; }
    }

    /// <summary>
    /// 文件信息
    /// </summary>
    public class fileinfo
    {
        /// <summary>文件查询号</summary>
        public string file_qury_no { get; set; }
        /// <summary>文件名</summary>
        public string filename { get; set; }
    }

    /// <summary>
    /// 分页列表行
    /// </summary>
    public class list
    {
    }

    /// <summary>
    /// 事前事中审核患者信息
    /// </summary>
    public class patient_dto
    {
        /// <summary>出生日期</summary>
        public string brdy { get; set; }
        /// <summary>当前就诊ID</summary>
        public string curr_mdtrt_id { get; set; }
        /// <summary>就诊信息</summary>
        public List<fsi_encounter_dto> fsi_encounter_dtos { get; set; }
        /// <summary>性别</summary>
        public string gend { get; set; }
        /// <summary>患者ID</summary>
        public string patn_id { get; set; }
        /// <summary>患者姓名</summary>
        public string patn_name { get; set; }
        /// <summary>统筹区</summary>
        public string poolarea { get; set; }
    }

    /// <summary>
    /// 事前事中审核患者信息（黑龙江）
    /// </summary>
    public class patient_dto_hlj
    {
        /// <summary>出生日期</summary>
        public string brdy { get; set; }
        /// <summary>当前就诊ID</summary>
        public string curr_mdtrt_id { get; set; }
        /// <summary>就诊信息</summary>
        public fsi_encounter_dto_hlj encounter_dtos { get; set; }
        /// <summary>性别</summary>
        public string gend { get; set; }
        /// <summary>患者ID</summary>
        public string patn_id { get; set; }
        /// <summary>患者姓名</summary>
        public string patn_name { get; set; }
        /// <summary>统筹区</summary>
        public string poolarea { get; set; }
    }

    /// <summary>
    /// 3101/3102 审核结果
    /// </summary>
    public class Output_3101_3102
    {
        /// <summary>规则名称</summary>
        public string rule_name { get; set; }
        /// <summary>违规内容</summary>
        public string vola_cont { get; set; }
    }

    /// <summary>
    /// 医保接口公共入参（报文头）
    /// </summary>
    public class DtoParam
    {
        /// <summary>
        /// None of the header properties from here through serv_sign has a JSON attribute. Under
        /// default Newtonsoft settings, each is written under its exact property name, and a null
        /// one is written as an explicit null rather than skipped. Changing the name or its casing
        /// changes the key sent in the request. Every header property here is a string and stays
        /// null until assigned, because the class has no constructor or initializers to fill
        /// defaults.
        /// </summary>
        public string infno { get; set; }
        /// <summary>
        /// This msgid is separate from the msgid property of DtoParamInput_3202_SichuanYD, which
        /// that class documents as the message ID. Nothing in these classes copies one into the
        /// other. A caller that needs the header and that input to carry the same value must assign
        /// both itself.
        /// </summary>
        public string msgid { get; set; }
        /// <summary>
        /// insuinfo and ReadYBCardData_SiChuan use the same property name, documented there as the
        /// insured place's medical-insurance division. The header keeps its own copy, with no link
        /// to those nodes. A value obtained from card data or an insuinfo result reaches the
        /// request only if it is assigned here explicitly.
        /// </summary>
        public string insuplc_admdvs { get; set; }
        /// <summary>
        /// The serialized key is exactly mdtrtarea_admvs, which differs from insuplc_admdvs by more
        /// than its prefix. A search for the admdvs ending will not find this property. The two are
        /// independent strings, so setting one never fills the other.
        /// </summary>
        public string mdtrtarea_admvs { get; set; }
        /// <summary>
        /// Like every header string, this has no default and no validation. An unset value stays
        /// null, and under default settings it is sent as a null key rather than being left out.
        /// </summary>
        public string recer_sys_code { get; set; }
        /// <summary>
        /// The class only holds this value: nothing here fills, checks or encodes it. Any content
        /// or encoding it needs must already be in the string when it is assigned.
        /// </summary>
        public string cainfo { get; set; }
        /// <summary>
        /// Kept as text, so a value made only of digits keeps any leading zeros that a numeric
        /// property would drop.
        /// </summary>
        public string dev_no { get; set; }
        /// <summary>
        /// Independent of dev_no, since the class ties no two properties together. Assigning or
        /// clearing one leaves the other as it was.
        /// </summary>
        public string dev_safe_info { get; set; }
        /// <summary>
        /// Typed as plain string, not an enum, so the compiler accepts any text. Nothing in this
        /// class restricts it to a fixed set of values.
        /// </summary>
        public string signtype { get; set; }
        /// <summary>
        /// Stored as a string, so any comparison done on it directly is textual, not numeric. Under
        /// ordinal comparison "10" sorts before "9". Parse it first if numeric order matters.
        /// </summary>
        public string infver { get; set; }
        /// <summary>
        /// One of three operator-related header properties, with opter and opter_name below. Each
        /// is set on its own, so replacing one leaves the other two unchanged; update all three
        /// together when they must describe the same person.
        /// </summary>
        public string opter_type { get; set; }
        /// <summary>
        /// A string key with no link to opter_name. Setting it does not look up or fill the name.
        /// </summary>
        public string opter { get; set; }
        /// <summary>
        /// setlinfo, diseinfo and mdtrtinfo also have an opter_name property, documented there as
        /// the handler's name. Those output nodes hold their own values, and nothing in this file
        /// links them to this header field.
        /// </summary>
        public string opter_name { get; set; }
        /// <summary>
        /// A string rather than DateTime, so this class applies no formatting. The caller builds
        /// the text in whatever format the message needs. The time fields in this file's output
        /// nodes, such as setl_time and opt_time, are strings too and likewise carry no parsing.
        /// </summary>
        public string inf_time { get; set; }
        /// <summary>
        /// medinsinfo, psnfixmedin and the 5205 feedetail also use this property name, documented
        /// there as the designated institution's code. Those node values are separate from this
        /// header copy, which has to be assigned on its own.
        /// </summary>
        public string fixmedins_code { get; set; }
        public string fixmedins_name { get; set; }
        /// <summary>
        /// No link to signtype or serv_sign exists in this class. Each of these is assigned
        /// independently, and none is computed from the others.
        /// </summary>
        public string sign_no { get; set; }
        /// <summary>
        /// The class computes nothing, so a value that depends on other header fields must be
        /// worked out before it is assigned here. Later changes to those fields do not update it.
        /// </summary>
        public string serv_code { get; set; }
        /// <summary>
        /// Last of the attribute-free header strings. The two properties after it behave
        /// differently: input is an object that nests the transaction body under its own key, and
        /// pw_ecToken is the one property in this class carrying a null-handling attribute.
        /// </summary>
        public string serv_sign { get; set; }
        /// <summary>交易输入（各渠道序列化后发送）</summary>
        public DtoParamInput input { get; set; }
        /// <summary>电子凭证令牌（密码校验）；为空时不写入报文</summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string pw_ecToken { get; set; }
    }

    /// <summary>
    /// 5301 人员慢特病备案信息
    /// </summary>
    public class DtoOutput_5301
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>门慢门特病种目录代码</summary>
        public string opsp_dise_code { get; set; }
        /// <summary>门慢门特病种名称</summary>
        public string opsp_dise_name { get; set; }
    }

    /// <summary>
    /// S3802 输出行
    /// </summary>
    public class DtoOutput_S3802
    {
    }

    /// <summary>
    /// 2103 退费结算结果
    /// </summary>
    public class DtoResult_2103
    {
        /// <summary>结算信息</summary>
        public setlinfo_2102 setlinfo { get; set; }
    }

    /// <summary>
    /// 5204 费用明细查询结果
    /// </summary>
    public class DtoResult_5204
    {
        /// <summary>基本药物标志</summary>
        public string bas_medn_flag { get; set; }
        /// <summary>开单医师姓名</summary>
        public string bilg_dr_name { get; set; }
        /// <summary>儿童用药标志</summary>
        public string chld_medc_flag { get; set; }
        /// <summary>收费项目等级</summary>
        public string chrgitm_lv { get; set; }
        /// <summary>数量</summary>
        public string cnt { get; set; }
        /// <summary>明细项目费用总额</summary>
        public decimal det_item_fee_sumamt { get; set; }
        /// <summary>费用发生时间</summary>
        public string fee_ocur_time { get; set; }
        /// <summary>费用明细流水号</summary>
        public string feedetl_sn { get; set; }
        /// <summary>医保谈判药品标志</summary>
        public string hi_nego_drug_flag { get; set; }
        /// <summary>医保目录编码</summary>
        public string hilist_code { get; set; }
        /// <summary>医保目录名称</summary>
        public string hilist_name { get; set; }
        /// <summary>限制使用标志</summary>
        public string lmt_used_flag { get; set; }
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>经办时间</summary>
        public string opt_time { get; set; }
        /// <summary>经办人姓名</summary>
        public string opter_name { get; set; }
        /// <summary>超限价金额</summary>
        public decimal overlmt_amt { get; set; }
        /// <summary>先行自付金额</summary>
        public decimal preselfpay_amt { get; set; }
        /// <summary>单价</summary>
        public string pric { get; set; }
        /// <summary>通用名</summary>
        public string prodname { get; set; }
        /// <summary>处方/医嘱号</summary>
        public string rx_drord_no { get; set; }
        /// <summary>结算ID</summary>
        public string setl_id { get; set; }
        /// <summary>规格</summary>
        public string spec { get; set; }
    }

    /// <summary>
    /// 9101 文件上传结果
    /// </summary>
    public class DtoResult_9101
    {
        /// <summary>文件查询号</summary>
        public string file_qury_no { get; set; }
    }

    /// <summary>
    /// 1901 字典查询入参（重庆）
    /// </summary>
    public class DtoParam_1901_ChongQing
    {
        /// <summary>医保区划</summary>
        public string admdvs { get; set; }
        /// <summary>日期</summary>
        public string date { get; set; }
        /// <summary>父字典键值</summary>
        public string parentValue { get; set; }
        /// <summary>字典类型</summary>
        public string type { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
    }

    /// <summary>
    /// 2101 结算入参
    /// </summary>
    public class DtoParam_2101_Main
    {
        /// <summary>个人账户使用标志</summary>
        public string acct_used_flag { get; set; }
        /// <summary>开始时间</summary>
        public string begntime { get; set; }
        /// <summary>病种编码</summary>
        public string dise_codg { get; set; }
        /// <summary>病种名称</summary>
        public string dise_name { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>就诊凭证编号</summary>
        public string mdtrt_cert_no { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>医疗费总额</summary>
        public decimal medfee_sumamt { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
    }

    /// <summary>
    /// 3201 对总账入参
    /// </summary>
    public class DtoParam_3201
    {
        /// <summary>个人账户支出</summary>
        public decimal acct_pay { get; set; }
        /// <summary>清算类别</summary>
        public string clr_type { get; set; }
        /// <summary>定点医药机构结算笔数</summary>
        public int fixmedins_setl_cnt { get; set; }
        /// <summary>基金支付总额</summary>
        public decimal fund_pay_sumamt { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>医疗费总额</summary>
        public decimal medfee_sumamt { get; set; }
        /// <summary>结算经办机构</summary>
        public string setl_optins { get; set; }
        /// <summary>对账开始日期</summary>
        public string stmt_begndate { get; set; }
        /// <summary>对账结束日期</summary>
        public string stmt_enddate { get; set; }
    }

    /// <summary>
    /// 3202 对明细账入参（四川异地）
    /// </summary>
    public class DtoParamInput_3202_SichuanYD
    {
        /// <summary>医疗费总额</summary>
        public string medfee_sumamt { get; set; }
        /// <summary>统筹基金支付</summary>
        public string optins_pay_sumamt { get; set; }
        /// <summary>结算时间</summary>
        public string mdtrt_setl_time { get; set; }
        /// <summary>交易方式</summary>
        public string trns_type { get; set; }
        /// <summary>报文ID</summary>
        public string msgid { get; set; }
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>结算ID</summary>
        public string setl_id { get; set; }
    }

    /// <summary>
    /// 读社保卡结果
    /// </summary>
    public class ReadYBCardResult
    {
        /// <summary>卡识别码</summary>
        public string card_sn { get; set; }
        /// <summary>卡号</summary>
        public string cardno { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>电子凭证令牌</summary>
        public string ecToken { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
    }

    /// <summary>
    /// 读身份证结果
    /// </summary>
    public class ReadIDCardResult
    {
        /// <summary>卡识别码</summary>
        public string card_sn { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>卡号</summary>
        public string cardno { get; set; }
        /// <summary>电子凭证令牌</summary>
        public string ecToken { get; set; }
    }

    /// <summary>
    /// 读电子凭证结果
    /// </summary>
    public class ReadQrCodeResult
    {
        /// <summary>卡识别码</summary>
        public string card_sn { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>电子凭证令牌</summary>
        public string ecToken { get; set; }
        /// <summary>参保机构</summary>
        public string insuOrg { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>卡号</summary>
        public string cardno { get; set; }
    }

    /// <summary>
    /// 读社保卡数据（四川）
    /// </summary>
    public class ReadYBCardData_SiChuan
    {
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>就诊凭证编号</summary>
        public string mdtrt_cert_no { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>卡识别码</summary>
        public string card_sn { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>参保地医保区划</summary>
        public string insuplc_admdvs { get; set; }
        /// <summary>卡号</summary>
        public string card_no { get; set; }
        /// <summary>卡令牌</summary>
        public string card_token { get; set; }
    }

    /// <summary>
    /// 医保字典项
    /// </summary>
    public class YBDictionary
    {
        /// <summary>字典值</summary>
        public string value { get; set; }
        /// <summary>字典标签</summary>
        public string label { get; set; }
    }

    /// <summary>
    /// 电子处方凭证
    /// </summary>
    public class Epc
    {
    }

    /// <summary>
    /// 药品信息查询结果
    /// </summary>
    public class Reuslt_drugInfoList
    {
    }
}
