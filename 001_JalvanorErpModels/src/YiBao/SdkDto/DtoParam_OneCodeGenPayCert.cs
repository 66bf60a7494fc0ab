namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Request to turn a payment token into a payment certificate.
    /// </summary>
    public class DtoParam_OneCodeGenPayCert
    {
        /// <summary>
        /// 支付token
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// 自负总金额
        /// 本次应支付金额
        /// </summary>
        public string ownPaySetlAmt { get; set; }
        /// <summary>
        /// 医药机构统一社会信用代码
        /// </summary>
        public string orgCodg { get; set; }
        /// <summary>
        /// 医药机构名称
        /// </summary>
        public string orgName { get; set; }
        /// <summary>
        /// 医药机构收费员编码
        /// </summary>
        public string opterId { get; set; }
        /// <summary>
        /// 医药机构收费员姓名
        /// </summary>
        public string opterName	{ get; set; }
        /// <summary>
        /// 终端编号
        /// </summary>
        public string devId	{ get; set; }
        /// <summary>
        /// 终端IP
        /// </summary>
        public string devIP { get; set; }
        /// <summary>
        /// 医疗机构交易流水号
        /// </summary>
        public string fixmedinsTrnsSn	{ get; set; }
    }
}
