using System.Collections.Generic;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 医保接口公共出参（报文返回）；infcode 为 0 表示成功
    /// </summary>
    public class DtoResult
    {
        /// <summary>交易状态码，0 成功</summary>
        public int infcode { get; set; }
        /// <summary>错误信息</summary>
        public string err_msg { get; set; }
        /// <summary>交易输出</summary>
        public object output { get; set; }
    }

    /// <summary>
    /// 医保接口公共出参，output 为具体交易的出参类型
    /// </summary>
    public class DtoResult<T>
    {
        /// <summary>交易状态码，0 成功</summary>
        public int infcode { get; set; }
        /// <summary>错误信息</summary>
        public string err_msg { get; set; }
        /// <summary>交易输出</summary>
        public T output { get; set; }
    }

    /// <summary>
    /// 人员信息获取入参
    /// </summary>
    public class DtoParam_1101
    {
        /// <summary>卡识别码</summary>
        public string card_sn { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>就诊凭证编号</summary>
        public string mdtrt_cert_no { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
    }

    /// <summary>
    /// 人员信息获取入参（四川）
    /// </summary>
    public class DtoParam_1101_SiChuan
    {
        /// <summary>卡识别码</summary>
        public string card_sn { get; set; }
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>扩展内容</summary>
        public ExpContent expContent { get; set; }
        /// <summary>就诊凭证编号</summary>
        public string mdtrt_cert_no { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
    }

    /// <summary>
    /// 医保目录信息查询入参
    /// </summary>
    public class DtoParam_1304
    {
        /// <summary>药品通用名</summary>
        public string drug_genname { get; set; }
        /// <summary>药品商品名</summary>
        public string drug_prodname { get; set; }
        /// <summary>通用名编号</summary>
        public string genname_codg { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
        /// <summary>民族药名称</summary>
        public string mlms_name { get; set; }
        /// <summary>经办开始时间</summary>
        public string opt_begn_time { get; set; }
        /// <summary>经办结束时间</summary>
        public string opt_end_time { get; set; }
        /// <summary>当前页数</summary>
        public int page_num { get; set; }
        /// <summary>本页数据量</summary>
        public int page_size { get; set; }
        /// <summary>注册名称</summary>
        public string reg_name { get; set; }
        /// <summary>数据唯一记录号</summary>
        public string rid { get; set; }
        /// <summary>中药饮片名称</summary>
        public string tcmherb_name { get; set; }
        /// <summary>更新时间</summary>
        public string updt_time { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
        /// <summary>版本号</summary>
        public string ver { get; set; }
        /// <summary>版本名称</summary>
        public string ver_name { get; set; }
    }

    /// <summary>
    /// 医保目录信息查询入参
    /// </summary>
    public class DtoParam_1312
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>收费项目等级</summary>
        public string chrgitm_lv { get; set; }
        /// <summary>医保目录编码</summary>
        public string hilist_code { get; set; }
        /// <summary>医保目录名称</summary>
        public string hilist_name { get; set; }
        /// <summary>医保目录使用类别</summary>
        public string hilist_use_type { get; set; }
        /// <summary>参保机构医保区划</summary>
        public string insu_admdvs { get; set; }
        /// <summary>目录类别</summary>
        public string list_type { get; set; }
        /// <summary>限复方使用类型</summary>
        public string lmt_cpnd_type { get; set; }
        /// <summary>限制使用标志</summary>
        public string lmt_used_flag { get; set; }
        /// <summary>生育使用标志</summary>
        public string matn_used_flag { get; set; }
        /// <summary>医疗收费项目类别</summary>
        public string med_chrgitm_type { get; set; }
        /// <summary>医疗使用标志</summary>
        public string med_use_flag { get; set; }
        /// <summary>当前页数</summary>
        public int page_num { get; set; }
        /// <summary>本页数据量</summary>
        public int page_size { get; set; }
        /// <summary>拼音助记码</summary>
        public string pinyin { get; set; }
        /// <summary>查询时间点</summary>
        public string query_date { get; set; }
        /// <summary>更新时间</summary>
        public string updt_time { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
        /// <summary>五笔助记码</summary>
        public string wubi { get; set; }
    }

    /// <summary>
    /// 医疗目录与医保目录匹配信息查询入参
    /// </summary>
    public class DtoParam_1316
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>医保目录编码</summary>
        public string hilist_code { get; set; }
        /// <summary>参保机构医保区划</summary>
        public string insu_admdvs { get; set; }
        /// <summary>目录类别</summary>
        public string list_type { get; set; }
        /// <summary>医药机构目录编码</summary>
        public string medins_list_codg { get; set; }
        /// <summary>当前页数</summary>
        public int page_num { get; set; }
        /// <summary>本页数据量</summary>
        public int page_size { get; set; }
        /// <summary>查询时间点</summary>
        public string query_date { get; set; }
        /// <summary>更新时间</summary>
        public string updt_time { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
    }

    /// <summary>
    /// 医药机构目录匹配信息查询入参
    /// </summary>
    public class DtoParam_1317
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>定点医药机构编号</summary>
        public string fixmedins_code { get; set; }
        /// <summary>参保机构医保区划</summary>
        public string insu_admdvs { get; set; }
        /// <summary>目录类别</summary>
        public string list_type { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
        /// <summary>医药机构目录编码</summary>
        public string medins_list_codg { get; set; }
        /// <summary>医药机构目录名称</summary>
        public string medins_list_name { get; set; }
        /// <summary>当前页数</summary>
        public int page_num { get; set; }
        /// <summary>本页数据量</summary>
        public int page_size { get; set; }
        /// <summary>查询时间点</summary>
        public string query_date { get; set; }
        /// <summary>更新时间</summary>
        public string updt_time { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
    }

    /// <summary>
    /// 医保目录限价信息查询入参
    /// </summary>
    public class DtoParam_1318
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>医保目录编码</summary>
        public string hilist_code { get; set; }
        /// <summary>医保目录限价类型</summary>
        public string hilist_lmtpric_type { get; set; }
        /// <summary>参保机构医保区划</summary>
        public string insu_admdvs { get; set; }
        /// <summary>医保目录超限处理方式</summary>
        public string overlmt_dspo_way { get; set; }
        /// <summary>当前页数</summary>
        public int page_num { get; set; }
        /// <summary>本页数据量</summary>
        public int page_size { get; set; }
        /// <summary>统筹区编号</summary>
        public string poolarea_no { get; set; }
        /// <summary>查询时间点</summary>
        public string query_date { get; set; }
        /// <summary>数据唯一记录号</summary>
        public string rid { get; set; }
        /// <summary>表名</summary>
        public string tabname { get; set; }
        /// <summary>更新时间</summary>
        public string updt_time { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
    }

    /// <summary>
    /// 医保目录先自付比例信息查询入参
    /// </summary>
    public class DtoParam_1319
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>医保目录编码</summary>
        public string hilist_code { get; set; }
        /// <summary>参保机构医保区划</summary>
        public string insu_admdvs { get; set; }
        /// <summary>当前页数</summary>
        public int page_num { get; set; }
        /// <summary>本页数据量</summary>
        public int page_size { get; set; }
        /// <summary>统筹区编号</summary>
        public string poolarea_no { get; set; }
        /// <summary>查询时间点</summary>
        public string query_date { get; set; }
        /// <summary>数据唯一记录号</summary>
        public string rid { get; set; }
        /// <summary>自付比例人员类别</summary>
        public string selfpay_prop_psn_type { get; set; }
        /// <summary>目录自付比例类别</summary>
        public string selfpay_prop_type { get; set; }
        /// <summary>表名</summary>
        public string tabname { get; set; }
        /// <summary>更新时间</summary>
        public string updt_time { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
    }

    /// <summary>
    /// 人员待遇享受检查入参
    /// </summary>
    public class DtoParam_2001
    {
        /// <summary>开始时间</summary>
        public string begntime { get; set; }
        /// <summary>计划生育手术类别</summary>
        public string birctrl_type { get; set; }
        /// <summary>病种编码</summary>
        public string dise_code { get; set; }
        /// <summary>病种名称</summary>
        public string dise_name { get; set; }
        /// <summary>结束时间</summary>
        public string endtime { get; set; }
        /// <summary>定点医药机构编号</summary>
        public string fixmedins_code { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>生育类别</summary>
        public string matn_type { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>手术操作代码</summary>
        public string oprn_oprt_code { get; set; }
        /// <summary>手术操作名称</summary>
        public string oprn_oprt_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
    }

    /// <summary>
    /// 药店预结算/结算费用明细
    /// </summary>
    public class DtoParam_2101_Detail
    {
        /// <summary>开单医生编码</summary>
        public string bilg_dr_codg { get; set; }
        /// <summary>开单医师姓名</summary>
        public string bilg_dr_name { get; set; }
        /// <summary>数量</summary>
        public decimal cnt { get; set; }
        /// <summary>明细项目费用总额</summary>
        public decimal det_item_fee_sumamt { get; set; }
        /// <summary>费用发生时间</summary>
        public string fee_ocur_time { get; set; }
        /// <summary>费用明细流水号</summary>
        public string feedetl_sn { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
        /// <summary>用药途径描述</summary>
        public string medc_way_dscr { get; set; }
        /// <summary>医药机构目录编码</summary>
        public string medins_list_codg { get; set; }
        /// <summary>周期天数</summary>
        public decimal prd_days { get; set; }
        /// <summary>单价</summary>
        public decimal pric { get; set; }
        /// <summary>外购处方标志</summary>
        public string rx_circ_flag { get; set; }
        /// <summary>处方号</summary>
        public string rxno { get; set; }
        /// <summary>单次剂量描述</summary>
        public string sin_dos_dscr { get; set; }
        /// <summary>中药使用方式</summary>
        public string tcmdrug_used_way { get; set; }
        /// <summary>使用频次描述</summary>
        public string used_frqu_dscr { get; set; }
    }

    /// <summary>
    /// 药店预结算入参（四川）
    /// </summary>
    public class DtoParam_2101_Main_SiChuan
    {
        /// <summary>个人账户使用标志</summary>
        public string acct_used_flag { get; set; }
        /// <summary>开始时间</summary>
        public string begntime { get; set; }
        /// <summary>病种编码</summary>
        public string dise_codg { get; set; }
        /// <summary>病种名称</summary>
        public string dise_name { get; set; }
        /// <summary>扩展内容</summary>
        public ExpContent expContent { get; set; }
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
    /// 药店结算入参
    /// </summary>
    public class DtoParam_2102_Main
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
        /// <summary>耗材追溯码数量</summary>
        public decimal mcs_trac_cnt { get; set; }
        /// <summary>就诊凭证编号</summary>
        public string mdtrt_cert_no { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>医疗费总额</summary>
        public decimal medfee_sumamt { get; set; }
        /// <summary>最小包装单位药品追溯码数量</summary>
        public decimal minpacunt_drug_trac_cnt { get; set; }
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
    }

    /// <summary>
    /// 药店结算费用明细
    /// </summary>
    public class DtoParam_2102_Detail
    {
        /// <summary>开单医生编码</summary>
        public string bilg_dr_codg { get; set; }
        /// <summary>开单医师姓名</summary>
        public string bilg_dr_name { get; set; }
        /// <summary>数量</summary>
        public decimal cnt { get; set; }
        /// <summary>明细项目费用总额</summary>
        public decimal det_item_fee_sumamt { get; set; }
        /// <summary>药品追溯码信息</summary>
        public List<drugtracinfo> drug_trac_info { get; set; }
        /// <summary>费用发生时间</summary>
        public string fee_ocur_time { get; set; }
        /// <summary>费用明细流水号</summary>
        public string feedetl_sn { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
        /// <summary>用药途径描述</summary>
        public string medc_way_dscr { get; set; }
        /// <summary>医药机构目录编码</summary>
        public string medins_list_codg { get; set; }
        /// <summary>周期天数</summary>
        public decimal prd_days { get; set; }
        /// <summary>单价</summary>
        public decimal pric { get; set; }
        /// <summary>外购处方标志</summary>
        public string rx_circ_flag { get; set; }
        /// <summary>处方号</summary>
        public string rxno { get; set; }
        /// <summary>单次剂量描述</summary>
        public string sin_dos_dscr { get; set; }
        /// <summary>中药使用方式</summary>
        public string tcmdrug_used_way { get; set; }
        /// <summary>使用频次描述</summary>
        public string used_frqu_dscr { get; set; }
    }

    /// <summary>
    /// 药店结算入参（四川）
    /// </summary>
    public class DtoParam_2102_Main_SiChuan
    {
        /// <summary>个人账户使用标志</summary>
        public string acct_used_flag { get; set; }
        /// <summary>开始时间</summary>
        public string begntime { get; set; }
        /// <summary>病种编码</summary>
        public string dise_codg { get; set; }
        /// <summary>病种名称</summary>
        public string dise_name { get; set; }
        /// <summary>扩展内容</summary>
        public ExpContent expContent { get; set; }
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
        /// <summary>人员姓名</summary>
        public string psn_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
    }

    /// <summary>
    /// 药店结算撤销入参
    /// </summary>
    public class DtoParam_2103
    {
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>结算ID</summary>
        public string setl_id { get; set; }
    }

    /// <summary>
    /// 人员定点备案入参
    /// </summary>
    public class DtoParam_2503
    {
        /// <summary>联系地址</summary>
        public string addr { get; set; }
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>诊断医师编码</summary>
        public string diag_dr_codg { get; set; }
        /// <summary>诊断医师姓名</summary>
        public string diag_dr_name { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>医院鉴定日期</summary>
        public string hosp_ide_date { get; set; }
        /// <summary>鉴定定点医药机构名称</summary>
        public string ide_fixmedins_name { get; set; }
        /// <summary>鉴定定点医药机构编号</summary>
        public string ide_fixmedins_no { get; set; }
        /// <summary>参保机构医保区划</summary>
        public string insu_optins { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>门慢门特病种目录代码</summary>
        public string opsp_dise_code { get; set; }
        /// <summary>门慢门特病种名称</summary>
        public string opsp_dise_name { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
        /// <summary>联系电话</summary>
        public string tel { get; set; }
    }

    /// <summary>
    /// 医药机构费用结算对明细账入参
    /// </summary>
    public class DtoParam_3202
    {
        /// <summary>现金支付金额</summary>
        public decimal cash_payamt { get; set; }
        /// <summary>清算类别</summary>
        public string clr_type { get; set; }
        /// <summary>文件查询号</summary>
        public string file_qury_no { get; set; }
        /// <summary>定点医药机构结算笔数</summary>
        public int fixmedins_setl_cnt { get; set; }
        /// <summary>基金支付总额</summary>
        public decimal fund_pay_sumamt { get; set; }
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
    /// 医药机构费用结算对总账清算申请入参
    /// </summary>
    public class DtoParam_3203
    {
        /// <summary>个人账户支出</summary>
        public decimal acct_pay { get; set; }
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>现金支付金额</summary>
        public decimal cash_payamt { get; set; }
        /// <summary>清算类别</summary>
        public string clr_type { get; set; }
        /// <summary>清算方式</summary>
        public string clr_way { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>基金申报总额</summary>
        public decimal fund_appy_sum { get; set; }
        /// <summary>医疗费总额</summary>
        public decimal med_sumfee { get; set; }
        /// <summary>医疗费总额</summary>
        public decimal medfee_sumamt { get; set; }
        /// <summary>人次</summary>
        public int psntime { get; set; }
        /// <summary>结算年月</summary>
        public string setlym { get; set; }
    }

    /// <summary>
    /// 目录对照上传入参
    /// </summary>
    public class DtoParam_3301
    {
        /// <summary>批准文号</summary>
        public string aprvno { get; set; }
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>剂型</summary>
        public string dosform { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>内涵</summary>
        public string exct_cont { get; set; }
        /// <summary>定点医药机构目录编号</summary>
        public string fixmedins_hilist_id { get; set; }
        /// <summary>定点医药机构目录名称</summary>
        public string fixmedins_hilist_name { get; set; }
        /// <summary>项目说明</summary>
        public string item_cont { get; set; }
        /// <summary>目录类别</summary>
        public string list_type { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>包装规格</summary>
        public string pacspec { get; set; }
        /// <summary>计价单位</summary>
        public string prcunt { get; set; }
        /// <summary>规格</summary>
        public string spec { get; set; }
    }

    /// <summary>
    /// 目录对照撤销入参
    /// </summary>
    public class DtoParam_3302
    {
        /// <summary>定点医药机构编号</summary>
        public string fixmedins_code { get; set; }
        /// <summary>定点医药机构目录编号</summary>
        public string fixmedins_hilist_id { get; set; }
        /// <summary>目录类别</summary>
        public string list_type { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
    }

    /// <summary>
    /// 医执人员信息查询入参
    /// </summary>
    public class DtoParam_5102
    {
        /// <summary>证件号码</summary>
        public string certno { get; set; }
        /// <summary>执业人员代码</summary>
        public string prac_psn_code { get; set; }
        /// <summary>执业人员姓名</summary>
        public string prac_psn_name { get; set; }
        /// <summary>执业人员分类</summary>
        public string prac_psn_type { get; set; }
        /// <summary>人员证件类型</summary>
        public string psn_cert_type { get; set; }
    }

    /// <summary>
    /// 就诊信息查询入参
    /// </summary>
    public class DtoParam_5201
    {
        /// <summary>开始时间</summary>
        public string begntime { get; set; }
        /// <summary>结束时间</summary>
        public string endtime { get; set; }
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>人员编号</summary>
        public string psn_no { get; set; }
    }

    /// <summary>
    /// 四川 S3401 入参
    /// </summary>
    public class DtoParam_S3401
    {
        /// <summary>卡令牌</summary>
        public string card_token { get; set; }
        /// <summary>就诊凭证编号</summary>
        public string mdtrt_cert_no { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>医疗费总额</summary>
        public decimal medfee_sumamt { get; set; }
    }

    /// <summary>
    /// 四川 S3402 入参
    /// </summary>
    public class DtoParam_S3402
    {
        /// <summary>卡令牌</summary>
        public string card_token { get; set; }
        /// <summary>就诊凭证编号</summary>
        public string mdtrt_cert_no { get; set; }
        /// <summary>就诊凭证类型</summary>
        public string mdtrt_cert_type { get; set; }
        /// <summary>医疗费总额</summary>
        public decimal medfee_sumamt { get; set; }
    }

    /// <summary>
    /// 目录下载（130N）结果
    /// </summary>
    public class DtoReuslt_130N
    {
        /// <summary>数据量</summary>
        public string data_cnt { get; set; }
        /// <summary>文件查询号</summary>
        public string file_qury_no { get; set; }
        /// <summary>文件名</summary>
        public string filename { get; set; }
    }
}
