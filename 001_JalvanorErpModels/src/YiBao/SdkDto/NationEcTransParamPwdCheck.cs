/*
 * Holds the data node of the offline electronic-voucher password check as twelve string
 * properties. Nothing here checks or encodes them, so each value is carried exactly as set, and an
 * unset one stays null.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 电子凭证线下密码核验（cn.nhsa.ec.pwd）的 data 节点
    /// </summary>
    public class NationEcTransParamPwdCheck
    {
        public string orgId { get; set; }
        public string idNo { get; set; }
        public string idType { get; set; }
        public string userName { get; set; }
        public string businessType { get; set; }
        public string ecToken { get; set; }
        public string operatorId { get; set; }
        public string operatorName { get; set; }
        public string officeId { get; set; }
        public string officeName { get; set; }
        public string mdtrtCertType { get; set; }
        public string extData { get; set; }
    }
}
