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
        System = 3
    }
}
