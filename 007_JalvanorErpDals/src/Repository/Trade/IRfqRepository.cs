using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 询价单仓储。
    /// </summary>
    public interface IRfqRepository : IRepositoryBase<TradeRfqMainEntity>
    {
    }
}
