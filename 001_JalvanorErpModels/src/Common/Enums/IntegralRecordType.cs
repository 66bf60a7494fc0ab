namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 积分记录类型(IntegralRecord)
    /// </summary>
    public enum IntegralRecordType
    {
        /// <summary>
        /// 充值
        /// </summary>
        Charging = 0,  

        /// <summary>
        /// 消费
        /// </summary>
        Shopping = 1,

        /// <summary>
        /// 修改
        /// </summary>
        Modify = 2,

        /// <summary>
        /// 系统
        /// </summary>
        System = 3,

        /// <summary>
        /// 会员兑换（积分兑换余额等）
        /// </summary>
        会员兑换 = 4,

        /// <summary>同 Charging</summary>
        Recharge = Charging,
        /// <summary>同 Shopping</summary>
        Consume = Shopping,
        /// <summary>同 Modify</summary>
        Manual = Modify,
        /// <summary>同 Modify</summary>
        Adjust = Modify,
        /// <summary>同 Modify</summary>
        Adjustment = Modify,
        /// <summary>同 Shopping</summary>
        销售积分 = Shopping,
        /// <summary>充值赠送（同 Charging）</summary>
        赠送 = Charging,
        /// <summary>消费（同 Shopping）</summary>
        消费 = Shopping
    }
}
