using FreeSql;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Inventory
{
    /// <inheritdoc cref="IInventoryApiRepository"/>
    public class InventoryApiRepository : RepositoryBase<GoodsBatchEntity>, IInventoryApiRepository
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fsql">ORM工厂</param>
        /// <param name="jalvanorUow">统一工作单元</param>
        public InventoryApiRepository(IFreeSql fsql, IJalvanorUnitOfWork jalvanorUow)
            : base(fsql, jalvanorUow) { }

        #endregion
    }
}
