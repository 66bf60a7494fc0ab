/*
 * Holds five catalog record shapes: catalog entries, price limits, self-pay proportions, herbal
 * pieces and patent medicines. Lowercase class and property names are kept as they are, so a
 * serializer that uses member names reads and writes these exact keys. Every field is a string,
 * including dates, flags, counts and amounts, so nothing is parsed or checked on binding and a
 * missing key stays null. hilist_code appears in hilist, lmtpric and selfpay_array, and
 * med_list_codg in tcmherb and tcmpat, which gives code a shared key for joining rows. Validity is
 * carried by begndate, enddate and vali_flag.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto.Standard
{
    /// <summary>
    /// 医保目录信息
    /// </summary>
    public class hilist
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>收费项目等级</summary>
        public string chrgitm_lv { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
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
        /// <summary>拼音助记码</summary>
        public string pinyin { get; set; }
        /// <summary>统筹区编号</summary>
        public string poolarea_no { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
        /// <summary>五笔助记码</summary>
        public string wubi { get; set; }
    }

    /// <summary>
    /// 目录限价信息
    /// </summary>
    public class lmtpric
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>医保目录编码</summary>
        public string hilist_code { get; set; }
        /// <summary>医保目录限价类型</summary>
        public string hilist_lmtpric_type { get; set; }
        /// <summary>
        /// hilist_pric_uplmt_amt is a string like every amount here, so a caller that compares it
        /// with a price must parse it first; decimal.Parse throws on null or empty text, so test
        /// for that before parsing.
        /// </summary>
        public string hilist_pric_uplmt_amt { get; set; }
        /// <summary>参保机构医保区划</summary>
        public string insu_admdvs { get; set; }
        /// <summary>医保目录超限处理方式</summary>
        public string overlmt_dspo_way { get; set; }
        /// <summary>数据唯一记录号</summary>
        public string rid { get; set; }
        /// <summary>表名</summary>
        public string tabname { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
    }

    /// <summary>
    /// 目录自付比例信息
    /// </summary>
    public class selfpay_array
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>医保目录编码</summary>
        public string hilist_code { get; set; }
        /// <summary>参保机构医保区划</summary>
        public string insu_admdvs { get; set; }
        /// <summary>
        /// selfpay_prop holds the proportion as text. Parse it with the invariant culture before
        /// any arithmetic so that the decimal point is not read by the local culture.
        /// </summary>
        public string selfpay_prop { get; set; }
        /// <summary>自付比例人员类别</summary>
        public string selfpay_prop_psn_type { get; set; }
        /// <summary>目录自付比例类别</summary>
        public string selfpay_prop_type { get; set; }
        /// <summary>表名</summary>
        public string tabname { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
    }

    /// <summary>
    /// 中药饮片信息
    /// </summary>
    public class tcmherb
    {
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        /// <summary>
        /// cat, cnvl_used and cpnd_flag, like the other fields without notes here, keep whatever
        /// string the record carries and have no default.
        /// </summary>
        public string cat { get; set; }
        public string cnvl_used { get; set; }
        public string cpnd_flag { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
        /// <summary>
        /// med_part through safe_mtr are plain text and may be absent from a record, which leaves
        /// them null after binding.
        /// </summary>
        public string med_part { get; set; }
        public string mertpm { get; set; }
        public string natfla { get; set; }
        public string qlt_reg { get; set; }
        public string safe_mtr { get; set; }
        /// <summary>中药饮片名称</summary>
        public string tcmherb_name { get; set; }
        /// <summary>
        /// tcmherb_year is text, not a number, so ordering by it compares characters: "9" sorts
        /// after "10".
        /// </summary>
        public string tcmherb_year { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
    }

    /// <summary>
    /// 中成药信息
    /// </summary>
    public class tcmpat
    {
        /// <summary>
        /// This flag has a matching _name field, as do drug_dosform, drug_type, mkt_stas, otc_flag,
        /// pacmatl and prodplac_type. Setting only one half of a pair leaves the other null.
        /// </summary>
        public string advaltax_adjm_drug_flag { get; set; }
        public string advaltax_adjm_drug_name { get; set; }
        public string alis { get; set; }
        /// <summary>批准文号</summary>
        public string aprvno { get; set; }
        /// <summary>
        /// aprvno_begndate and aprvno_enddate are dates held as text, like begndate and enddate.
        /// Comparing them as strings gives the right order only when both use the same fixed-width
        /// format.
        /// </summary>
        public string aprvno_begndate { get; set; }
        public string aprvno_enddate { get; set; }
        /// <summary>基本药物标志</summary>
        public string bas_medn_flag { get; set; }
        /// <summary>开始日期</summary>
        public string begndate { get; set; }
        public string chemname { get; set; }
        public string drug_dosform { get; set; }
        public string drug_dosform_name { get; set; }
        /// <summary>
        /// drug_expy is text, and nothing here converts it to a date or a period.
        /// </summary>
        public string drug_expy { get; set; }
        /// <summary>药品通用名</summary>
        public string drug_genname { get; set; }
        /// <summary>药品商品名</summary>
        public string drug_prodname { get; set; }
        /// <summary>
        /// drug_regcert_begndate and drug_regcert_enddate follow the same text-date rule as the
        /// approval dates above.
        /// </summary>
        public string drug_regcert_begndate { get; set; }
        public string drug_regcert_enddate { get; set; }
        public string drug_regno { get; set; }
        public string drug_spec { get; set; }
        public string drug_spec_code { get; set; }
        public string drug_type { get; set; }
        public string drug_type_name { get; set; }
        public string drugstdcode { get; set; }
        /// <summary>结束日期</summary>
        public string enddate { get; set; }
        public string eng_name { get; set; }
        /// <summary>通用名编号</summary>
        public string genname_codg { get; set; }
        /// <summary>医保谈判药品标志</summary>
        public string hi_nego_drug_flag { get; set; }
        public string hi_nego_drug_name { get; set; }
        /// <summary>限制使用标志</summary>
        public string lmt_used_flag { get; set; }
        public string lmt_usescp { get; set; }
        public string lstd_druglist_drug { get; set; }
        /// <summary>医疗目录编码</summary>
        public string med_list_codg { get; set; }
        /// <summary>
        /// min_pac_cnt and pac_cnt are counts held as strings. Arithmetic on them needs parsing
        /// first: "10" and "2" parse to 10 and 2, but a blank value fails int.Parse.
        /// </summary>
        public string min_pac_cnt { get; set; }
        public string min_pacunt { get; set; }
        public string min_prcunt { get; set; }
        public string min_prepunt { get; set; }
        public string min_prepunt_name { get; set; }
        public string min_salunt { get; set; }
        public string min_unt { get; set; }
        public string min_useunt { get; set; }
        public string minpacunt_name { get; set; }
        public string mkt_stas { get; set; }
        public string mkt_stas_name { get; set; }
        public string nat_drug_no { get; set; }
        public string nat_hi_druglist_memo { get; set; }
        public string nhc_drug_codg { get; set; }
        public string otc_flag { get; set; }
        public string otc_flag_name { get; set; }
        public string pac_cnt { get; set; }
        public string pacmatl { get; set; }
        public string pacmatl_name { get; set; }
        /// <summary>包装规格</summary>
        public string pacspec { get; set; }
        public string prcunt_type { get; set; }
        public string prodentp_code { get; set; }
        public string prodentp_name { get; set; }
        public string prodplac_type { get; set; }
        public string prodplac_type_name { get; set; }
        public string reg_dosform { get; set; }
        /// <summary>注册名称</summary>
        public string reg_name { get; set; }
        public string reg_spec { get; set; }
        public string sp_drug_flag { get; set; }
        public string sp_lmtpric_drug_flag { get; set; }
        public string subpck_fcty { get; set; }
        /// <summary>
        /// tcmpat_flag, like the other flag fields, is a raw string with no bool conversion, so
        /// checks must compare the exact text.
        /// </summary>
        public string tcmpat_flag { get; set; }
        /// <summary>有效标志</summary>
        public string vali_flag { get; set; }
    }
}
