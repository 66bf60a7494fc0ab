namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 医保读卡/操作方式
    /// </summary>
    public enum OperType
    {
        /// <summary>无</summary>
        None = 0,
        /// <summary>社保卡读卡</summary>
        社保卡 = 1,
        /// <summary>社保卡读卡</summary>
        社保卡读卡 = 社保卡,
        /// <summary>社保卡</summary>
        SocialCard = 社保卡,
        /// <summary>社保卡</summary>
        InsuranceCard = 社保卡,
        /// <summary>读社保卡</summary>
        ReadCardNumber = 社保卡,
        /// <summary>身份证读卡</summary>
        身份证 = 2,
        /// <summary>身份证读卡</summary>
        身份证读卡 = 身份证,
        /// <summary>身份证</summary>
        IdCard = 身份证,
        /// <summary>读身份证</summary>
        ReadCardIDCard = 身份证,
        /// <summary>医保电子凭证</summary>
        电子凭证 = 3,
        /// <summary>电子凭证</summary>
        QrCode = 电子凭证,
        /// <summary>电子凭证</summary>
        QrcodeECode = 电子凭证,
        /// <summary>扫电子凭证</summary>
        ScanElectronicQRCode = 电子凭证,
        /// <summary>无卡输入证件号</summary>
        手动输入患者 = 4,
        /// <summary>手动输入</summary>
        Input = 手动输入患者,
        /// <summary>无卡输入身份证号</summary>
        NoCardInputIDCard = 手动输入患者,
        /// <summary>修改社保卡PIN</summary>
        社保卡PIN = 5,
        /// <summary>修改PIN</summary>
        修改PIN = 社保卡PIN,
        /// <summary>修改PIN</summary>
        ChangePin = 社保卡PIN,
        /// <summary>修改PIN</summary>
        IssueYBCardNumberQRcode = 社保卡PIN,
        /// <summary>修改密码</summary>
        修改密码 = 6,
        /// <summary>修改密码</summary>
        ChangePassword = 修改密码,
        /// <summary>修改密码</summary>
        ChangePass = 修改密码,
        /// <summary>医保结算</summary>
        医保结算 = 7
    }
}
