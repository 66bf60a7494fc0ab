using FreeSql;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Supplier
{
    /// <inheritdoc cref="ISupplierRepository"/>
    public class SupplierRepository : RepositoryBase<SupplierEntity>, ISupplierRepository
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fsql">ORM工厂</param>
        /// <param name="jalvanorUow">统一工作单元</param>
        public SupplierRepository(IFreeSql fsql, IJalvanorUnitOfWork jalvanorUow)
            : base(fsql, jalvanorUow) { }

        #endregion
    }
}
