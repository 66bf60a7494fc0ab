using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Promotion
{
    /// <summary>
    /// 促销主表仓储。
    /// </summary>
    public interface IPromotionRepository : IRepositoryBase<PromotionMainEntity>
    {
    }
}
