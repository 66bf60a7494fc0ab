using FreeSql;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Promotion
{
    /// <inheritdoc cref="IPromotionRepository"/>
    public class PromotionRepository : RepositoryBase<PromotionMainEntity>, IPromotionRepository
    {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fsql">ORM工厂</param>
        /// <param name="jalvanorUow">统一工作单元</param>
        public PromotionRepository(IFreeSql fsql, IJalvanorUnitOfWork jalvanorUow)
            : base(fsql, jalvanorUow) { }

        #endregion
    }
}
