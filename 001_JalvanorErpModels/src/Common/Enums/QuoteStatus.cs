namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 询价报价状态
    /// </summary>
    public enum QuoteStatus
    {
        /// <summary>待报价</summary>
        Initial = 0
    }
}
