namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Order line that moves stock of one goods batch; the batch posting and the detail update
    /// helpers work through these members.
    /// </summary>
    public interface ITradeGoodsBatchDetail
    {
        string OrderNo { get; set; }
        int Index { get; set; }
        string GoodCode { get; set; }
        string BatchNo { get; set; }
        bool IsChaiLing { get; set; }
        string TradingUnit { get; set; }
        int Quantity { get; set; }
        decimal Price { get; set; }
        decimal TotalAmt { get; set; }
        decimal CostPrice { get; set; }
        DateTime MftDate { get; set; }
        DateTime UsefulDate { get; set; }
        string SupplierId { get; set; }
    }
}
