/*
 * Freezing takes a FreezeInventoryParam, and thawing takes an order number with tenant parameters;
 * both are asynchronous and return an int.
 */
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 盘点库存快照的冻结与解冻。
    /// </summary>
    public interface IInventorySnapshotRepository
    {
        Task<int> FreezeAsync(FreezeInventoryParam input);

        Task<int> ThawAsync(string orderNo, BaseParam input);
    }
}
