namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoPrarm_10001
    {
        public string mdtrt_cert_type { get; set; }// M	证件类型
        public string certno { get; set; }// M	证件号码
        public string psn_name { get; set; }// O	人员姓名
        public string opt_type { get; set; }// O	操作类型
        public string card_pwd_old { get; set; }// O	原卡密码
        /// <summary>
        /// Only the new password is mandatory. card_pwd_old is optional per the note.
        /// </summary>
        public string card_pwd_new { get; set; }// M	卡密码
    }
}
