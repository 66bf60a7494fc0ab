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
        Other=9
    }
}
