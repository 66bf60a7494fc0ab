using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 采购订单仓储。
    /// </summary>
    public interface IPurchaseOrderRepository : IRepositoryBase<TradePurchaseMainEntity>
    {
    }
}
