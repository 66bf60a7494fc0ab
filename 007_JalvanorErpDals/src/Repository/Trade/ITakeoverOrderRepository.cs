using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 收货单仓储。
    /// </summary>
    public interface ITakeoverOrderRepository : IRepositoryBase<TradeTakeoverMainEntity>
    {
    }
}
