/*
 * Reads and upserts the single drug-supervision-code row kept per goods code in the current user's
 * tenant. Save looks up the row by tenant and GoodCode. If the row exists, Save updates it in
 * place and keeps its creation audit values; otherwise it inserts the entity as a new row. Both
 * paths stamp the tenant and sync time.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using FreeSql;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 药监码商品 Dal。
    /// 业务约定：1 goodCode 1 行（唯一键）。
    /// </summary>
    public class GoodsBaseinfoYaojianDal : BaseDal
    {
        private readonly ICurrentUser CurrentUser;

        public GoodsBaseinfoYaojianDal(ICurrentUser currentUser)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// 按 goodCode 查询药监码详情（1 goodCode 1 行）
        /// </summary>
        public GoodsBaseinfoYaojianEntity GetByGoodCode(string goodCode)
        {
            // A null or empty code returns null without querying, and First also gives null when
            // no row matches.
            if (string.IsNullOrEmpty(goodCode)) return null;
            return OrmDb.Instance.Fsql.Select<GoodsBaseinfoYaojianEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.GoodCode == goodCode)
                .First();
        }

        /// <summary>
        /// 按 goodCode 查本地库，有则 UPDATE 无则 INSERT（1 goodCode 1 行）
        /// </summary>
        public void Save(GoodsBaseinfoYaojianEntity entity)
        {
            // entity must not be null. These stamps are set before the branch so that both the
            // update and the insert carry them; SyncedAt is local server time.
            entity.TenantId = CurrentUser.TenantId;
            entity.SyncedAt = DateTime.Now;

            // 查本地库有无该 goodCode 记录
            var existingEntity = OrmDb.Instance.Fsql.Select<GoodsBaseinfoYaojianEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.GoodCode == entity.GoodCode)
                .First();

            if (existingEntity != null)
            {
                // 有则 UPDATE：继承原 Id，保留审计字段不变
                entity.Id = existingEntity.Id;
                entity.CreationTime = existingEntity.CreationTime;
                entity.CreatorId = existingEntity.CreatorId;
                entity.CreatorName = existingEntity.CreatorName;
                // The Id was copied from the stored row so that SetSource targets that row.
                // CreationTime, CreatorId and TenantId are left out of the SET list, while
                // CreatorName is written back with the value just copied from the stored row.
                OrmDb.Instance.Fsql.Update<GoodsBaseinfoYaojianEntity>()
                    .SetSource(entity)
                    .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.TenantId })
                    .ExecuteAffrows();
            }
            else
            {
                // 无则 INSERT
                OrmDb.Instance.Fsql.Insert<GoodsBaseinfoYaojianEntity>(entity).ExecuteAffrows();
            }
        }
    }
}
