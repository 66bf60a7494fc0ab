/*
 * Queries and bulk-upserts Yb1309Entity rows through the Orm inherited from BaseDal. GetList
 * chains an optional keyword filter and date bounds on updt_time, counts the result, and then
 * returns it newest first, paged when pagerInfo is given. UpsertBatch writes in fixed-size chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals.YiBao
{
    /// <summary>
    /// 医保门诊慢特病种目录分页查询
    /// </summary>
    public class Yb1309Dal : BaseDal
    {
        /// <summary>
        /// 分页查询医保门诊慢特病种目录
        /// </summary>
        /// <param name="keyword">关键词：病种编码/病种名称/病种大类名称</param>
        /// <param name="startTime">起始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="pagerInfo">分页参数</param>
        public (List<Models.YiBao.SdkDto.Yb1309Entity> Items, long Total) GetList(
            string keyword, DateTime? startTime, DateTime? endTime,
            Models.PagerInfo pagerInfo)
        {
            var s = Orm.Select<Models.YiBao.SdkDto.Yb1309Entity>();

            // A blank keyword adds no filter. Otherwise the code, name or category name has to
            // contain it.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                s = s.Where(x =>
                    x.opsp_dise_code.Contains(keyword) ||
                    x.opsp_dise_name.Contains(keyword) ||
                    x.opsp_dise_bigname.Contains(keyword));
            }

            if (startTime.HasValue)
            {
                // Bounds are compared as yyyy-MM-dd text, so the time part of startTime is ignored
                // and the start day is included.
                string d = startTime.Value.ToString("yyyy-MM-dd");
                s = s.Where(x => x.updt_time.CompareTo(d) >= 0);
            }
            if (endTime.HasValue)
            {
                // The next day with < keeps every updt_time on the end day. An endTime on day D
                // excludes only values from D+1 onward.
                string d = endTime.Value.AddDays(1).ToString("yyyy-MM-dd");
                s = s.Where(x => x.updt_time.CompareTo(d) < 0);
            }

            // Counted before paging, so Total reflects all filtered rows.
            long total = s.Count();

            List<Models.YiBao.SdkDto.Yb1309Entity> list;
            if (pagerInfo != null)
            {
                list = s.OrderByDescending(x => x.updt_time)
                       .Page(pagerInfo.PageIndex, pagerInfo.PageSize)
                       .ToList();
            }
            else
            {
                // A null pagerInfo returns every match.
                list = s.OrderByDescending(x => x.updt_time).ToList();
            }
            return (list, total);
        }

        /// <summary>
        /// 批量 Upsert（按主键）
        /// </summary>
        public int UpsertBatch(List<Models.YiBao.SdkDto.Yb1309Entity> list, int batchSize = 200)
        {
            if (list == null || list.Count == 0) return 0;

            int total = 0;
            // With 450 rows and batchSize 200, this loop upserts 200, 200 and then 50, summing the
            // affected rows.
            for (int i = 0; i < list.Count; i += batchSize)
            {
                var batch = list.GetRange(i, Math.Min(batchSize, list.Count - i));
                total += Orm.InsertOrUpdate<Models.YiBao.SdkDto.Yb1309Entity>()
                            .SetSource(batch)
                            .ExecuteAffrows();
            }
            return total;
        }
    }
}
