/*
 * Holds the pay-cert reply: the code itself plus the pay channel user name and channel name.
 */
namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class DtoResult_OneCodeGenPayCert
    {
        /// <summary>
        /// 医保支付码
        /// </summary>
        public string payCert { get; set; }
        public string payChnlUserName { get; set; }
        public string payChnlName { get; set; }
    }
}
