/*
 * Reads, deletes and inserts the image rows of one goods code, and every query is limited to the
 * tenant of the injected current user. ReplaceBySource runs DeleteByGoodCode and then InsertBatch
 * inside one ORM transaction, so the old images of a (goodCode, source) pair and their
 * replacements change together. InsertBatch on its own deletes nothing.
 */
using System;
using System.Collections.Generic;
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
    /// 商品图片 Dal。
    /// 业务约束：
    /// 1) 一个商品可有多张图；按 Sequence 排序
    /// 2) 替换策略：按 (goodCode, source) 删旧插新
    /// </summary>
    public class GoodsBaseinfoImageDal : BaseDal
    {
        /// <summary>
        /// TenantId is read from this on every call rather than stored, so each query and insert
        /// uses whatever tenant it reports at that time.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public GoodsBaseinfoImageDal(ICurrentUser currentUser)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// 查询某商品全部图片（按 Sequence 升序）
        /// 本地 DB NEVER 调远程 API
        /// </summary>
        public List<GoodsBaseinfoImageEntity> GetByGoodCode(string goodCode)
        {
            // A null or empty code returns an empty list, never null, so callers can iterate the
            // result directly.
            if (string.IsNullOrEmpty(goodCode)) return new List<GoodsBaseinfoImageEntity>();
            return OrmDb.Instance.Fsql.Select<GoodsBaseinfoImageEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.GoodCode == goodCode)
                .OrderBy(x => x.Sequence)
                .ToList();
        }

        /// <summary>
        /// 删除某商品图片（可按 source 过滤）
        /// </summary>
        public int DeleteByGoodCode(string goodCode, string source = null)
        {
            if (string.IsNullOrEmpty(goodCode)) return 0;
            var query = OrmDb.Instance.Fsql.Delete<GoodsBaseinfoImageEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.GoodCode == goodCode);
            // A null or empty source skips this filter, so every image of the good is deleted
            // whatever its source.
            if (!string.IsNullOrEmpty(source))
            {
                query = query.Where(x => x.Source == source);
            }
            return query.ExecuteAffrows();
        }

        /// <summary>
        /// 批量入库（无 upsert）
        /// 前置：调用方已确保当前 goodCode 下同 source 旧数据已删除（替换策略见 ReplaceBySource）
        /// </summary>
        public int InsertBatch(IEnumerable<GoodsBaseinfoImageEntity> images)
        {
            if (images == null) return 0;
            // The input is materialised once so that the loop and the insert work on the same
            // objects.
            var list = images.ToList();
            if (list.Count == 0) return 0;

            var tenantId = CurrentUser.TenantId;
            foreach (var img in list)
            {
                // The caller's tenant is always overwritten. GoodCode and Source stay as given, so
                // the caller must set them.
                img.TenantId = tenantId;
                // Only empty Ids get a new Guid; an Id supplied by the caller is kept.
                if (img.Id == Guid.Empty) img.Id = Guid.NewGuid();
            }
            return OrmDb.Instance.Fsql.Insert(list).ExecuteAffrows();
        }

        /// <summary>
        /// 替换某 (goodCode, source) 下的图片：先删后插
        /// </summary>
        public int ReplaceBySource(string goodCode, string source, IEnumerable<GoodsBaseinfoImageEntity> newImages)
        {
            var inserted = 0;
            // If the insert throws, the transaction rolls the deletion back. A null or empty
            // newImages still runs the delete, so the call clears the pair and returns 0. With an
            // empty source, every image of the good is removed first. Example: with 3 old rows and
            // 2 new ones, the method returns 2, and the deleted count is not reported.
            OrmDb.Instance.Fsql.Transaction(() =>
            {
                DeleteByGoodCode(goodCode, source);
                inserted = InsertBatch(newImages);
            });
            return inserted;
        }
    }
}
