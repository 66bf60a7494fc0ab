using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Supplier
{
    /// <summary>
    /// 供应商仓储。
    /// </summary>
    public interface ISupplierRepository : IRepositoryBase<SupplierEntity>
    {
    }
}
