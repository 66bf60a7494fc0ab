namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 付款类型
    /// </summary>
    public enum PayType
    {
        /// <summary>
        /// 现金
        /// </summary>
        XianJin=0,  

        /// <summary>
        /// 会员卡
        /// </summary>
        MemberCard=1,  

        /// <summary>
        /// 电子支付
        /// </summary>
        Elec=2,  

        /// <summary>
        /// 医保
        /// </summary>
        YiBao=3,  

        /// <summary>
        /// 银行卡
        /// </summary>
        BankCard=4,

        /// <summary>
        /// 其他
        /// </summary>
        Other=9,

        /// <summary>
        /// VIP 储值卡
        /// </summary>
        Vip=5,

        /// <summary>
        /// 储值（退款编码 DHB）
        /// </summary>
        Dhb=6,

        /// <summary>现金（同 XianJin）</summary>
        Cash=XianJin,
        /// <summary>收款码（同 Elec）</summary>
        PaymentCode=Elec,
        /// <summary>医保卡（同 YiBao）</summary>
        MedicareCard=YiBao,

        /// <summary>同 XianJin</summary>
        现金 = XianJin,
        /// <summary>同 XianJin</summary>
        现金支付 = XianJin,
        /// <summary>同 MemberCard</summary>
        Card = MemberCard,
        /// <summary>同 MemberCard</summary>
        Member = MemberCard,
        /// <summary>同 MemberCard</summary>
        会员卡 = MemberCard,
        /// <summary>会员卡支付：ConfirmCashPayment 计入 ElecPayAmt，与会员余额支付（MemberCard，计入 MemberCardPayAmt）分开</summary>
        会员卡支付 = 10,
        /// <summary>同 MemberCard</summary>
        会员余额支付 = MemberCard,
        /// <summary>同 Elec</summary>
        Qrcode = Elec,
        /// <summary>同 Elec</summary>
        QrCode = Elec,
        /// <summary>同 Elec</summary>
        QR = Elec,
        /// <summary>同 Elec</summary>
        CashCode = Elec,
        /// <summary>同 Elec</summary>
        收款码 = Elec,
        /// <summary>同 Elec</summary>
        扫码支付 = Elec,
        /// <summary>同 Elec</summary>
        云闪付 = Elec,
        /// <summary>同 YiBao</summary>
        Insurance = YiBao,
        /// <summary>同 YiBao</summary>
        Medical = YiBao,
        /// <summary>同 YiBao</summary>
        MedicalInsurance = YiBao,
        /// <summary>同 YiBao</summary>
        Medicare = YiBao,
        /// <summary>同 YiBao</summary>
        Health = YiBao,
        /// <summary>同 YiBao</summary>
        医保 = YiBao,
        /// <summary>同 BankCard</summary>
        Bank = BankCard,
        /// <summary>同 BankCard</summary>
        Bankpay = BankCard,
        /// <summary>同 BankCard</summary>
        CreditCard = BankCard,
        /// <summary>同 BankCard</summary>
        银行卡 = BankCard,
        /// <summary>同 BankCard</summary>
        银联支付 = BankCard,
        /// <summary>同 Other</summary>
        其它 = Other,

        /// <summary>
        /// 慢特病卡
        /// </summary>
        IllnessCard = 7,

        /// <summary>
        /// 混合支付
        /// </summary>
        混合支付 = 8
    }
}
