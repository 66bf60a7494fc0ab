/*
 * Queries and bulk-upserts Yb1302Entity rows through the Orm inherited from BaseDal. GetList
 * builds one filter chain from an optional keyword and date bounds, counts it, and then returns
 * rows newest first. UpsertBatch writes in fixed-size chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals.YiBao
{
    /// <summary>
    /// 医保药品目录分页查询
    /// </summary>
    public class Yb1302Dal : BaseDal
    {
        /// <summary>
        /// 分页查询医保药品目录
        /// </summary>
        /// <param name="keyword">关键词：目录编码 / 商品名 / 医保分类名</param>
        /// <param name="startTime">起始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="pagerInfo">分页参数</param>
        /// <returns>列表及总数</returns>
        public (List<Models.YiBao.SdkDto.Yb1302Entity> Items, long Total) GetList(
            string keyword, DateTime? startTime, DateTime? endTime,
            Models.PagerInfo pagerInfo)
        {
            var s = Orm.Select<Models.YiBao.SdkDto.Yb1302Entity>();

            // A blank keyword adds no filter. Otherwise a row matches if any of the three columns
            // contains the keyword.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                s = s.Where(x =>
                    x.med_list_codg.Contains(keyword) ||
                    x.drug_prodname.Contains(keyword) ||
                    x.mlms_name.Contains(keyword));
            }

            if (startTime.HasValue)
            {
                // updt_time is compared as text against yyyy-MM-dd, so the time of day in
                // startTime is dropped and the whole start day is included.
                string d = startTime.Value.ToString("yyyy-MM-dd");
                s = s.Where(x => x.updt_time.CompareTo(d) >= 0);
            }
            if (endTime.HasValue)
            {
                // Adding one day and using < makes the end day inclusive: an endTime on day D
                // becomes an exclusive bound at the start of D+1.
                string d = endTime.Value.AddDays(1).ToString("yyyy-MM-dd");
                s = s.Where(x => x.updt_time.CompareTo(d) < 0);
            }

            // Counted before paging, so Total covers every filtered row, not just the page.
            long total = s.Count();

            List<Models.YiBao.SdkDto.Yb1302Entity> list;
            if (pagerInfo != null)
            {
                list = s.OrderByDescending(x => x.updt_time)
                       .Page(pagerInfo.PageIndex, pagerInfo.PageSize)
                       .ToList();
            }
            else
            {
                // A null pagerInfo returns every matching row.
                list = s.OrderByDescending(x => x.updt_time).ToList();
            }

            return (list, total);
        }

        /// <summary>
        /// 批量 Upsert（按主键）
        /// </summary>
        /// <param name="list">医保药品目录列表</param>
        /// <param name="batchSize">批次大小</param>
        /// <returns>影响行数</returns>
        public int UpsertBatch(List<Models.YiBao.SdkDto.Yb1302Entity> list, int batchSize = 200)
        {
            if (list == null || list.Count == 0) return 0;

            int total = 0;
            // Example: 450 items with batchSize 200 run three upserts of 200, 200 and 50, and the
            // return value sums their affected rows.
            for (int i = 0; i < list.Count; i += batchSize)
            {
                var batch = list.GetRange(i, Math.Min(batchSize, list.Count - i));
                total += Orm.InsertOrUpdate<Models.YiBao.SdkDto.Yb1302Entity>()
                            .SetSource(batch)
                            .ExecuteAffrows();
            }
            return total;
        }
    }
}
