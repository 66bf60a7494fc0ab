/*
 * Queries and bulk-upserts Yb1306Entity rows through the Orm inherited from BaseDal. GetList
 * filters only by keyword, counts the result, and returns it ordered by ver descending, paged when
 * pagerInfo is given. UpsertBatch writes the list in fixed-size chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals.YiBao
{
    /// <summary>
    /// 医保药品剂型信息分页查询
    /// </summary>
    public class Yb1306Dal : BaseDal
    {
        /// <summary>
        /// 分页查询医保药品剂型信息
        /// </summary>
        /// <param name="keyword">关键词：药品编码 / 商品名 / 通用名 / 生产厂家</param>
        /// <param name="startTime">起始时间（未使用）</param>
        /// <param name="endTime">结束时间（未使用）</param>
        /// <param name="pagerInfo">分页参数</param>
        /// <returns>列表及总数</returns>
        public (List<Models.YiBao.SdkDto.Yb1306Entity> Items, long Total) GetList(
            string keyword, DateTime? startTime, DateTime? endTime,
            Models.PagerInfo pagerInfo)
        {
            var s = Orm.Select<Models.YiBao.SdkDto.Yb1306Entity>();

            // A blank keyword adds no filter. Otherwise a row matches if any of the four columns
            // contains the keyword.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                s = s.Where(x =>
                    x.med_list_codg.Contains(keyword) ||
                    x.drug_prodname.Contains(keyword) ||
                    x.drug_genname.Contains(keyword) ||
                    x.factory.Contains(keyword));
            }

            // Taken before paging, so Total is the full filtered count, whatever page is
            // requested.
            long total = s.Count();

            List<Models.YiBao.SdkDto.Yb1306Entity> list;
            if (pagerInfo != null)
            {
                list = s.OrderByDescending(x => x.ver)
                       .Page(pagerInfo.PageIndex, pagerInfo.PageSize)
                       .ToList();
            }
            else
            {
                // A null pagerInfo returns all matching rows, still ordered by ver.
                list = s.OrderByDescending(x => x.ver).ToList();
            }

            return (list, total);
        }

        /// <summary>
        /// 批量 Upsert（按主键）
        /// </summary>
        /// <param name="list">医保药品剂型信息列表</param>
        /// <param name="batchSize">批次大小</param>
        /// <returns>影响行数</returns>
        public int UpsertBatch(List<Models.YiBao.SdkDto.Yb1306Entity> list, int batchSize = 200)
        {
            if (list == null || list.Count == 0) return 0;

            int total = 0;
            // Each pass takes up to batchSize rows starting at i. With 450 rows and batchSize 200
            // the slices are 200, 200 and 50. The affected-row counts are added together.
            for (int i = 0; i < list.Count; i += batchSize)
            {
                var batch = list.GetRange(i, Math.Min(batchSize, list.Count - i));
                total += Orm.InsertOrUpdate<Models.YiBao.SdkDto.Yb1306Entity>()
                            .SetSource(batch)
                            .ExecuteAffrows();
            }
            return total;
        }
    }
}
