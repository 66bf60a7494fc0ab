using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Inventory
{
    /// <summary>
    /// 库存批次仓储。
    /// </summary>
    public interface IInventoryApiRepository : IRepositoryBase<GoodsBatchEntity>
    {
    }
}
