namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 盘点结果拆分为盘盈/盘亏单。
    /// </summary>
    public interface IInventoryResultSplitter
    {
    }
}
