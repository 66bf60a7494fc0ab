/*
 * Defines the request and response shapes for the 3101/3102 exchange, in a general form and a
 * Heilongjiang (hlj) form. A request bundles patient data with syscode, task_id, rule_ids and
 * trig_scen, and a response wraps a list of Output_3101_3102 under result. The encounter,
 * diagnosis and order classes model visit detail: both encounter classes reuse fsi_diagnose_dto,
 * but each has its own order class. The hlj shapes differ in several ways: one patient object
 * instead of a list, diagnose_dtos and order_dtos keys, extra disease and price-tier fields, and a
 * decimal hilist_pric where the general order uses a string. None of the members validate or carry
 * JSON attributes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// General request body for 3101/3102, where patient_dtos is a list; Input_3101_3102_hlj takes
    /// a single object instead, so code that fills one cannot fill the other without reshaping. The
    /// properties have no JsonProperty attributes, so under default Newtonsoft settings the JSON
    /// keys are the property names exactly as written, and renaming one changes the key sent.
    /// rule_ids is typed object, so the compiler does not enforce the collection its comment asks
    /// for; assigning an empty array or list is what yields [].
    /// </summary>
    public class Input_3101_3102
    {
        /// <summary>
        /// Plain string sent as given. Nothing here checks that it is set, so a missing value stays
        /// null.
        /// </summary>
        public string syscode { get; set; }

        /// <summary>
        /// A list, so one request can carry several patients. It has no initializer, so it is null
        /// rather than empty until the caller creates it, and adding items before that throws. In
        /// the encounter and order classes below, decimal and int fields default to 0, so an unset
        /// amount such as medfee_sumamt reads as 0 rather than missing, while string fields default
        /// to null.
        /// </summary>
        public List<patient_dto> patient_dtos { get; set; }

        /// <summary>
        /// String passed through unchanged. The class neither generates nor checks it, so any
        /// uniqueness has to come from the caller.
        /// </summary>
        public string task_id { get; set; }

        /// <summary>
        /// 事前审批规则集合 规则类型易扩展 
        /// 必须传，传空集合[]，后期平台可根据需要设置参数
        /// </summary>
        public object rule_ids { get; set; }


        /// <summary>
        /// 业务场景 数据由商用平台组织，可配置 
        /// </summary>
        public string trig_scen { get; set; }

    }

    /// <summary>
    /// Response body shared by 3101 and 3102. Only the result key maps to a property here, so any
    /// other top-level fields in the reply are not captured when it is deserialized into this type.
    /// </summary>
    public class DtoResult_3101_3102
    {
        /// <summary>
        /// List of Output_3101_3102 rows. It has no initializer, so it stays null when the reply
        /// has no result key; callers should check for null before iterating, not only for an empty
        /// list.
        /// </summary>
        public List<Output_3101_3102> result { get; set; }
    }

    /// <summary>
    /// Heilongjiang request variant. It matches Input_3101_3102 member for member, except that
    /// patient_dtos is one patient_dto_hlj, so it serializes as a JSON object rather than an array
    /// despite the plural name. rule_ids is again typed object and needs an empty collection
    /// assigned to produce []. Its encounter class drops dscg_date and adds dise_name, dise_no,
    /// his_md_cnt and sinc_heal_lv, and its order class adds lv1, lv2 and lv3 hospital item prices.
    /// </summary>
    public class Input_3101_3102_hlj
    {
        /// <summary>
        /// Same role as in the general request: a plain string with no default, so it is null until
        /// assigned.
        /// </summary>
        public string syscode { get; set; }

        /// <summary>
        /// A single patient_dto_hlj, not a list, so this shape holds exactly one patient per
        /// request. Code that fills the general request's list cannot be reused here without
        /// picking one entry.
        /// </summary>
        public patient_dto_hlj patient_dtos { get; set; }

        /// <summary>
        /// Passed through unchanged, as in the general request; nothing here generates or validates
        /// it.
        /// </summary>
        public string task_id { get; set; }

        /// <summary>
        /// 事前审批规则集合 规则类型易扩展 
        /// 必须传，传空集合[]，后期平台可根据需要设置参数
        /// </summary>
        public object rule_ids { get; set; }


        /// <summary>
        /// 业务场景 数据由商用平台组织，可配置 
        /// </summary>
        public string trig_scen { get; set; }

    }

    /// <summary>
    /// 3101/3102 就诊信息
    /// </summary>
    public class fsi_encounter_dto
    {
        /// <summary>入院日期</summary>
        public string adm_date { get; set; }
        /// <summary>入院科室编码</summary>
        public string adm_dept_codg { get; set; }
        /// <summary>入院科室名称</summary>
        public string adm_dept_name { get; set; }
        /// <summary>医师编码</summary>
        public string dr_codg { get; set; }
        /// <summary>出院日期</summary>
        public string dscg_date { get; set; }
        /// <summary>出院科室编码</summary>
        public string dscg_dept_codg { get; set; }
        /// <summary>出院科室名称</summary>
        public string dscg_dept_name { get; set; }
        /// <summary>主诊断编码</summary>
        public string dscg_main_dise_codg { get; set; }
        /// <summary>主诊断名称</summary>
        public string dscg_main_dise_name { get; set; }
        /// <summary>诊断信息</summary>
        public List<fsi_diagnose_dto> fsi_diagnose_dtos { get; set; }
        /// <summary>医嘱信息</summary>
        public List<fsi_order_dto> fsi_order_dtos { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>生育状态</summary>
        public string matn_stas { get; set; }
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>就诊类型</summary>
        public string med_mdtrt_type { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>医疗费总额</summary>
        public decimal medfee_sumamt { get; set; }
        /// <summary>医疗机构行政区划</summary>
        public string medins_admdvs { get; set; }
        /// <summary>医疗机构编码</summary>
        public string medins_id { get; set; }
        /// <summary>医疗机构等级</summary>
        public string medins_lv { get; set; }
        /// <summary>医疗机构名称</summary>
        public string medins_name { get; set; }
        /// <summary>医疗机构类型</summary>
        public string medins_type { get; set; }
        /// <summary>异地结算标志</summary>
        public string out_setl_flag { get; set; }
        /// <summary>自费金额</summary>
        public decimal ownpay_amt { get; set; }
        /// <summary>报销标志</summary>
        public string reim_flag { get; set; }
        /// <summary>自付金额</summary>
        public decimal selfpay_amt { get; set; }
        /// <summary>结算总次数</summary>
        public int setl_totlnum { get; set; }
    }

    /// <summary>
    /// 3101/3102 就诊信息（黑龙江）
    /// </summary>
    public class fsi_encounter_dto_hlj
    {
        /// <summary>入院日期</summary>
        public string adm_date { get; set; }
        /// <summary>入院科室编码</summary>
        public string adm_dept_codg { get; set; }
        /// <summary>入院科室名称</summary>
        public string adm_dept_name { get; set; }
        /// <summary>诊断信息</summary>
        public List<fsi_diagnose_dto> diagnose_dtos { get; set; }
        /// <summary>病种名称</summary>
        public string dise_name { get; set; }
        /// <summary>病种编号</summary>
        public string dise_no { get; set; }
        /// <summary>医师编码</summary>
        public string dr_codg { get; set; }
        /// <summary>出院科室编码</summary>
        public string dscg_dept_codg { get; set; }
        /// <summary>出院科室名称</summary>
        public string dscg_dept_name { get; set; }
        /// <summary>主诊断编码</summary>
        public string dscg_main_dise_codg { get; set; }
        /// <summary>主诊断名称</summary>
        public string dscg_main_dise_name { get; set; }
        /// <summary>院内就诊次数</summary>
        public string his_md_cnt { get; set; }
        /// <summary>险种类型</summary>
        public string insutype { get; set; }
        /// <summary>生育状态</summary>
        public string matn_stas { get; set; }
        /// <summary>就诊ID</summary>
        public string mdtrt_id { get; set; }
        /// <summary>就诊类型</summary>
        public string med_mdtrt_type { get; set; }
        /// <summary>医疗类别</summary>
        public string med_type { get; set; }
        /// <summary>医疗费总额</summary>
        public decimal medfee_sumamt { get; set; }
        /// <summary>医疗机构行政区划</summary>
        public string medins_admdvs { get; set; }
        /// <summary>医疗机构编码</summary>
        public string medins_id { get; set; }
        /// <summary>医疗机构等级</summary>
        public string medins_lv { get; set; }
        /// <summary>医疗机构名称</summary>
        public string medins_name { get; set; }
        /// <summary>医疗机构类型</summary>
        public string medins_type { get; set; }
        /// <summary>医嘱信息</summary>
        public List<fsi_order_dto_hlj> order_dtos { get; set; }
        /// <summary>异地结算标志</summary>
        public string out_setl_flag { get; set; }
        /// <summary>自费金额</summary>
        public decimal ownpay_amt { get; set; }
        /// <summary>报销标志</summary>
        public string reim_flag { get; set; }
        /// <summary>自付金额</summary>
        public decimal selfpay_amt { get; set; }
        /// <summary>结算总次数</summary>
        public int setl_totlnum { get; set; }
        /// <summary>门诊慢特病种等级</summary>
        public string sinc_heal_lv { get; set; }
    }

    /// <summary>
    /// 3101/3102 诊断信息
    /// </summary>
    public class fsi_diagnose_dto
    {
        /// <summary>诊断排序号</summary>
        public string dias_srt_no { get; set; }
        /// <summary>病种编码</summary>
        public string dise_codg { get; set; }
        /// <summary>诊断日期</summary>
        public string dise_date { get; set; }
        /// <summary>诊断标识</summary>
        public string dise_id { get; set; }
        /// <summary>病种名称</summary>
        public string dise_name { get; set; }
        /// <summary>出入诊断类别</summary>
        public string inout_dise_type { get; set; }
        /// <summary>主诊断标志</summary>
        public string maindise_flag { get; set; }
    }

    /// <summary>
    /// 3101/3102 医嘱信息
    /// </summary>
    public class fsi_order_dto
    {
        /// <summary>收费类别</summary>
        public string chrg_type { get; set; }
        /// <summary>数量</summary>
        public decimal cnt { get; set; }
        /// <summary>当前医嘱标志</summary>
        public string curr_drord_flag { get; set; }
        /// <summary>医嘱开始日期</summary>
        public string drord_begn_date { get; set; }
        /// <summary>医嘱行为</summary>
        public string drord_bhvr { get; set; }
        /// <summary>医嘱科室编码</summary>
        public string drord_dept_codg { get; set; }
        /// <summary>医嘱科室名称</summary>
        public string drord_dept_name { get; set; }
        /// <summary>开嘱医师编码</summary>
        public string drord_dr_codg { get; set; }
        /// <summary>开嘱医师姓名</summary>
        public string drord_dr_name { get; set; }
        /// <summary>开嘱医师职称</summary>
        public string drord_dr_profttl { get; set; }
        /// <summary>医嘱停止日期</summary>
        public string drord_stop_date { get; set; }
        /// <summary>医保目录编码</summary>
        public string hilist_code { get; set; }
        /// <summary>医保目录等级</summary>
        public string hilist_lv { get; set; }
        /// <summary>医保目录名称</summary>
        public string hilist_name { get; set; }
        /// <summary>医保目录价格</summary>
        public string hilist_pric { get; set; }
        /// <summary>目录类别</summary>
        public string hilist_type { get; set; }
        /// <summary>医院目录编码</summary>
        public string hosplist_code { get; set; }
        /// <summary>医院目录名称</summary>
        public string hosplist_name { get; set; }
        /// <summary>长期医嘱标志</summary>
        public string long_drord_flag { get; set; }
        /// <summary>自费金额</summary>
        public decimal ownpay_amt { get; set; }
        /// <summary>单价</summary>
        public decimal pric { get; set; }
        /// <summary>处方(医嘱)标识</summary>
        public string rx_id { get; set; }
        /// <summary>处方号</summary>
        public string rxno { get; set; }
        /// <summary>自付金额</summary>
        public decimal selfpay_amt { get; set; }
        /// <summary>规格</summary>
        public string spec { get; set; }
        /// <summary>规格单位</summary>
        public string spec_unt { get; set; }
        /// <summary>总金额</summary>
        public decimal sumamt { get; set; }
    }

    /// <summary>
    /// 3101/3102 医嘱信息（黑龙江）
    /// </summary>
    public class fsi_order_dto_hlj
    {
        /// <summary>收费类别</summary>
        public string chrg_type { get; set; }
        /// <summary>数量</summary>
        public decimal cnt { get; set; }
        /// <summary>当前医嘱标志</summary>
        public string curr_drord_flag { get; set; }
        /// <summary>医嘱开始日期</summary>
        public string drord_begn_date { get; set; }
        /// <summary>医嘱行为</summary>
        public string drord_bhvr { get; set; }
        /// <summary>医嘱科室编码</summary>
        public string drord_dept_codg { get; set; }
        /// <summary>医嘱科室名称</summary>
        public string drord_dept_name { get; set; }
        /// <summary>开嘱医师编码</summary>
        public string drord_dr_codg { get; set; }
        /// <summary>开嘱医师姓名</summary>
        public string drord_dr_name { get; set; }
        /// <summary>开嘱医师职称</summary>
        public string drord_dr_profttl { get; set; }
        /// <summary>医嘱停止日期</summary>
        public string drord_stop_date { get; set; }
        /// <summary>医保目录编码</summary>
        public string hilist_code { get; set; }
        /// <summary>医保目录等级</summary>
        public string hilist_lv { get; set; }
        /// <summary>医保目录名称</summary>
        public string hilist_name { get; set; }
        /// <summary>医保目录价格</summary>
        public decimal hilist_pric { get; set; }
        /// <summary>目录类别</summary>
        public string hilist_type { get; set; }
        /// <summary>医院目录编码</summary>
        public string hosplist_code { get; set; }
        /// <summary>医院目录名称</summary>
        public string hosplist_name { get; set; }
        /// <summary>长期医嘱标志</summary>
        public string long_drord_flag { get; set; }
        /// <summary>一级医院项目价格</summary>
        public decimal lv1_hosp_item_pric { get; set; }
        /// <summary>二级医院项目价格</summary>
        public decimal lv2_hosp_item_pric { get; set; }
        /// <summary>三级医院项目价格</summary>
        public decimal lv3_hosp_item_pric { get; set; }
        /// <summary>自费金额</summary>
        public decimal ownpay_amt { get; set; }
        /// <summary>单价</summary>
        public decimal pric { get; set; }
        /// <summary>处方(医嘱)标识</summary>
        public string rx_id { get; set; }
        /// <summary>处方号</summary>
        public string rxno { get; set; }
        /// <summary>自付金额</summary>
        public decimal selfpay_amt { get; set; }
        /// <summary>规格</summary>
        public string spec { get; set; }
        /// <summary>规格单位</summary>
        public string spec_unt { get; set; }
        /// <summary>总金额</summary>
        public decimal sumamt { get; set; }
    }
}
