/*
 * Holds the face-verification request as a flat set of string properties with no defaults. Amounts
 * such as medfee_sumamt, fulamt_ownpay_amt and preselfpay_amt are strings, so their number format
 * is decided wherever they are set.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 人脸验证（黑龙江 zjHisFunCall）入参；金额按字符串发送
    /// </summary>
    public class DtoParam_CallFace
    {
        public string mdtrtarea_admvs { get; set; }
        public string insuplc_admdvs { get; set; }
        public string infver { get; set; }
        public string opter_type { get; set; }
        public string opter { get; set; }
        public string opter_name { get; set; }
        public string fixmedins_code { get; set; }
        public string fixmedins_name { get; set; }
        public string dise_codg { get; set; }
        public string dise_name { get; set; }
        public string acct_used_flag { get; set; }
        public string invono { get; set; }
        public string id { get; set; }
        public string psn { get; set; }
        public string name { get; set; }
        public string deal_no { get; set; }
        public string mdtrt_cert_type { get; set; }
        public string begntime { get; set; }
        /// <summary>
        /// Amounts here are text: for example, 12.5 must already be written as "12.5" or "12.50",
        /// because nothing in this type formats or rounds it.
        /// </summary>
        public string medfee_sumamt { get; set; }
        public string insutype { get; set; }
        public string med_type { get; set; }
        public string fulamt_ownpay_amt { get; set; }
        public string overlmt_selfpay { get; set; }
        public string preselfpay_amt { get; set; }
        public string inscp_scp_amt { get; set; }
        public string exp_content { get; set; }
    }
}
