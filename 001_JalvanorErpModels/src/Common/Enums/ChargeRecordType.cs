namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 充值记录类型
    /// </summary>
    public enum ChargeRecordType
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
        /// 退货返还
        /// </summary>
        Return = 4,

        /// <summary>消费（同 Shopping）</summary>
        Sale = Shopping,

        /// <summary>同 Charging</summary>
        充值 = Charging,
        /// <summary>同 Charging</summary>
        Recharge = Charging,
        /// <summary>同 Charging</summary>
        MemberCharge = Charging,
        /// <summary>同 Shopping</summary>
        消费 = Shopping,
        /// <summary>同 Modify</summary>
        人工调整 = Modify,
        /// <summary>同 Modify</summary>
        Operate = Modify,
        /// <summary>同 System</summary>
        系统 = System,
        /// <summary>同 System</summary>
        Sys = System
    }
}
