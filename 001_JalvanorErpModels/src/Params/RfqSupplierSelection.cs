namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 供应商选择（单个商品的供应商选择）
    /// </summary>
    public class RfqSupplierSelection
    {
        /// <summary>
        /// 询价单明细ID
        /// </summary>
        public string? DetailId { get; set; }

        /// <summary>
        /// 选中的报价ID
        /// </summary>
        public string? QuoteId { get; set; }
    }
}
