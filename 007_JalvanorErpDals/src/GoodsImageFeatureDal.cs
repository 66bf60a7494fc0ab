/*
 * Reads, adds and deletes goods image feature rows through the inherited Orm query builder,
 * matching on TenantId everywhere except GetAllFeaturesAllTenants. Deletes return the affected-row
 * count. GetRegisteredGoodCodeSet wraps GetRegisteredGoodCodes for fast membership checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 商品图片特征数据访问
    /// </summary>
    public class GoodsImageFeatureDal : BaseDal
    {
        /// <summary>
        /// 获取租户下所有特征
        /// </summary>
        public List<GoodsImageFeatureEntity> GetAllFeatures(string tenantId)
        {
            return Orm.Select<GoodsImageFeatureEntity>().Where(x => x.TenantId == tenantId).ToList();
        }

        /// <summary>
        /// 获取所有租户的全部特征
        /// </summary>
        public List<GoodsImageFeatureEntity> GetAllFeaturesAllTenants()
        {
            // Returns rows of every tenant with no filter, unlike the other queries, which all
            // match on TenantId.
            return Orm.Select<GoodsImageFeatureEntity>().ToList();
        }

        /// <summary>
        /// 按 GoodCode 查询特征
        /// </summary>
        public List<GoodsImageFeatureEntity> GetFeaturesByGoodCode(string tenantId, string goodCode)
        {
            return Orm.Select<GoodsImageFeatureEntity>()
                .Where(x => x.TenantId == tenantId && x.GoodCode == goodCode)
                .ToList();
        }

        /// <summary>
        /// 新增特征记录
        /// </summary>
        public void AddFeature(GoodsImageFeatureEntity entity)
        {
            // The affected-row count is discarded, so callers get no count of rows written.
            Orm.Insert(entity).ExecuteAffrows();
        }

        /// <summary>
        /// 按 GoodCode 删除所有特征
        /// </summary>
        public int DeleteByGoodCode(string tenantId, string goodCode)
        {
            // Removes every feature row of that code within this tenant only, and returns the
            // number removed, which is 0 when none matched.
            return Orm.Delete<GoodsImageFeatureEntity>()
                .Where(x => x.TenantId == tenantId && x.GoodCode == goodCode)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 按 Id 删除
        /// </summary>
        public int DeleteFeature(Guid id)
        {
            return Orm.Delete<GoodsImageFeatureEntity>().Where(x => x.Id == id).ExecuteAffrows();
        }

        /// <summary>
        /// 获取已注册的商品编码列表
        /// </summary>
        public List<string> GetRegisteredGoodCodes(string tenantId)
        {
            // Asks for distinct GoodCode values, so a code with several feature rows appears once.
            return Orm.Select<GoodsImageFeatureEntity>()
                .Where(x => x.TenantId == tenantId)
                .Distinct()
                .ToList(x => x.GoodCode);
        }

        /// <summary>
        /// 获取已注册商品编码的 HashSet（用于快速判断）
        /// </summary>
        public HashSet<string> GetRegisteredGoodCodeSet(string tenantId)
        {
            var codes = GetRegisteredGoodCodes(tenantId);
            // Uses the default case-sensitive string comparer, so "a1" and "A1" stay separate
            // entries.
            return new HashSet<string>(codes);
        }
    }
}
