namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 商品状态
    /// </summary>
    public enum GoodsStatus
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 1,
        /// <summary>
        /// 未审核
        /// </summary>
        UnAudit = 0,
        /// <summary>
        /// 已禁用
        /// </summary>
        Disabled = 2,
        /// <summary>
        /// 已删除
        /// </summary>
        Deleted = -1
    }
}
