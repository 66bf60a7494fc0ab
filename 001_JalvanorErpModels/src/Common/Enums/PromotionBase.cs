namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 促销折扣基数
    /// </summary>
    public enum PromotionBase
    {
        /// <summary>按金额</summary>
        Amount = 0,
        /// <summary>按数量</summary>
        Count = 1,
        /// <summary>按数量</summary>
        ByCount = Count,
        /// <summary>按数量</summary>
        按数量 = Count
    }
}
