/*
 * Repository for goods base-info entities that adds nothing of its own: all CRUD comes from
 * RepositoryBase, built on the injected IFreeSql and unit of work.
 */
using FreeSql;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Goods
{
    /// <summary>
    /// 【数据库访问层】：商品资料仓储实现类
    /// 介绍：继承通用仓储基类，拥有基础的增删改查能力。
    /// </summary>
    public class GoodsBaseinfoRepository : RepositoryBase<GoodsBaseinfoEntity>, IGoodsBaseinfoRepository
    {
        public GoodsBaseinfoRepository(IFreeSql fsql, IJalvanorUnitOfWork jalvanorUow) : base(fsql, jalvanorUow)
        {
        }
    }
}
