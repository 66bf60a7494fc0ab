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
        System = 3
    }
}
