namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// Card or e-voucher identity read back from the platform; property names match the platform's
    /// lowercase fields for JSON mapping.
    /// </summary>
    public  class cardecinfo
    {

        /// <summary>
        /// 健康卡唯一码，用于个人信息校验
        /// </summary>
        public string certno { get; set; }
        /// <summary>
        /// 个人授权码
        /// </summary>
        public string ecToken { get; set; }
        /// <summary>
        /// 证件类型
        /// </summary>

        public string psn_cert_type { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>

        public string psn_name { get; set; }
        /// <summary>
        /// 社保卡卡内展示卡号
        /// </summary>
        public string cardno { get; set; }
        /// <summary>
        /// card_sn
        /// </summary>
        public string card_sn { get; set; }

    }

}
