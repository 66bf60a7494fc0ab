using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Goods
{
    /// <summary>
    /// 商品资料仓储。
    /// </summary>
    public interface IGoodsBaseinfoRepository : IRepositoryBase<GoodsBaseinfoEntity>
    {
    }
}
