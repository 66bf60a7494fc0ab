namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoPrarm_10000
    {
        /// <summary>
        /// Trailing notes mark fields as M mandatory, C conditional or O optional.
        /// </summary>
        public string mdtrt_cert_type { get; set; }// M	证件类型
        public string mdtrt_cert_no { get; set; }// M	卡号
        public string card_sn { get; set; }// M	卡识别码
        /// <summary>
        /// Card password is required for this request.
        /// </summary>
        public string card_pwd { get; set; }// M	卡密码
        public string psn_cert_type { get; set; }// C	人员证件类型
        public string certno { get; set; }// C	证件号码
        public string real_certno { get; set; }// C	真实的证件号码
        public string card_lv { get; set; }// O	卡等级
        public string psn_name { get; set; }// C	参保人姓名
        public string extra { get; set; }// O	扩展信息
    }
}
