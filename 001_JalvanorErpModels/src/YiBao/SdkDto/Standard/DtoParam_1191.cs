namespace Jalvanor.Erp.Models.YiBao.SdkDto.Standard
{
    /// <summary>
    /// Request for reading an insurance card or e-voucher. The lower-case names are the keys sent,
    /// so they must not be renamed.
    /// </summary>
    public class DtoParam_1191
    {
        public string mdtrt_cert_type { get; set; }
        public string cardtype { get; set; }
        public string businesstype { get; set; }
        public string operatorid { get; set; }
        public string operatorname { get; set; }
        public string officeid { get; set; }
        public string officename { get; set; }
    }

    /// <summary>
    /// Either object can be null, depending on which kind of credential was read. Check both before
    /// use.
    /// </summary>
    public class DtoResult_1191
    {
        /// <summary>
        /// 二次认证信息对象
        /// </summary>
        public DtoResult_1191_EcInfo ecinfo { get; set; }

        /// <summary>
        /// 银保卡信息对象
        /// </summary>
        public DtoResult_1191_CardInfo cardinfo { get; set; }

    }

    /// <summary>
    /// 二次认证信息对象
    /// </summary>
    public class DtoResult_1191_EcInfo
    {
        /// <summary>
        /// 认证证件类型
        /// </summary>
        public string psn_cert_type { get; set; }

        /// <summary>
        /// 身份证号
        /// </summary>
        public string idno { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string username { get; set; }

        /// <summary>
        /// 人脸识别TOKEN
        /// </summary>
        public string ectoken { get; set; }

        /// <summary>
        /// 发卡机构信息
        /// </summary>
        public string insuorg { get; set; }
    }

    /// <summary>
    /// 银保卡信息对象
    /// </summary>
    public class DtoResult_1191_CardInfo
    {

        /// <summary>
        /// 认证证件类型
        /// </summary>
        public string psn_cert_type { get; set; }
        /// <summary>
        /// 医保电子凭证编号
        /// </summary>
        public string ssn_code { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string cardno { get; set; }

        /// <summary>
        /// 人员姓名
        /// </summary>
        public string psn_name { get; set; }

        /// <summary>
        /// 卡识别码
        /// </summary>
        public string card_sn { get; set; }

        /// <summary>
        /// 卡规范版本号
        /// </summary>
        public string card_spec_ver { get; set; }

        /// <summary>
        /// 参保地统筹区
        /// </summary>
        public string insuplc_admdvs { get; set; }

        /// <summary>
        /// 人脸识别TOKEN
        /// </summary>
        public string cardtoken { get; set; }

        /// <summary>
        /// 身份证号
        /// </summary>
        public string certno { get; set; }

    }
}
