namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Order line: order number, goods code and line number.
    /// </summary>
    public interface IOrderDetailEntity
    {
        string OrderNo { get; set; }
        string GoodCode { get; set; }
        int Index { get; set; }
    }
}
