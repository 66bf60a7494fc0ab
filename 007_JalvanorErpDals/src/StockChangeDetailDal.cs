/*
 * Builds paged, newest-first queries over stock change detail records. Both methods start from a
 * tenant-scoped select, add optional time-range and keyword filters from the same BaseGetParam,
 * order by AdjTime descending, page the result and map rows to StockChangeDetailDto. The second
 * method differs only in first limiting rows to three fixed Trdype codes, so its keyword filter
 * narrows within that set.
 */
using System;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using FreeSql;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 库存变动明细数据访问层
    /// </summary>
    public class StockChangeDetailDal : BaseCommonDal<StockChangeDetailEntity, StockChangeDetailDto>
    {
        /// <summary>
        /// 分页查询库存变动明细
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PageList<StockChangeDetailDto> GetStockChangeDetailList(BaseGetParam input)
        {
            // Overwritten by UsePage's out parameter, and the result becomes the TotalCount of the
            // returned page.
            long total = 0;

            var search = Orm.Select<StockChangeDetailEntity>()
                .UseTenant(input);

            // Both bounds are inclusive, so a row stamped exactly at StartTime or EndTime is kept;
            // a missing bound leaves that side open.
            if (input.StartTime.HasValue)
            {
                search = search.Where(it => it.AdjTime >= input.StartTime.Value);
            }
            if (input.EndTime.HasValue)
            {
                search = search.Where(it => it.AdjTime <= input.EndTime.Value);
            }
            // Whitespace-only keywords are ignored; otherwise a row matches when any of the four
            // code columns contains the keyword as a substring, and that test is ANDed with the
            // time filters.
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                search = search.Where(it => it.GoodCode.Contains(input.Keyword) ||
                                            it.BatchNo.Contains(input.Keyword) ||
                                            it.GoodStdCode.Contains(input.Keyword) ||
                                            it.Trdype.Contains(input.Keyword));
            }

            // Ordering comes before paging, so each page is a slice of the newest-first sequence.
            var list = search.OrderByDescending(it => it.AdjTime)
                            .UsePage(input, out total)
                            .ToList<StockChangeDetailDto>();
            return new PageList<StockChangeDetailDto>(list, input) { TotalCount = total };
        }

        /// <summary>
        /// 报损报溢查询（仅筛选 SY / XH / BY 类型）
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public PageList<StockChangeDetailDto> GetLossDisposalList(BaseGetParam input)
        {
            long total = 0;

            // This type restriction is applied unconditionally, so even with no other filters only
            // SY, XH or BY rows come back.
            var search = Orm.Select<StockChangeDetailEntity>()
                .UseTenant(input)
                .Where(it => it.Trdype == "SY" || it.Trdype == "XH" || it.Trdype == "BY");

            if (input.StartTime.HasValue)
            {
                search = search.Where(it => it.AdjTime >= input.StartTime.Value);
            }
            if (input.EndTime.HasValue)
            {
                search = search.Where(it => it.AdjTime <= input.EndTime.Value);
            }
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                search = search.Where(it => it.GoodCode.Contains(input.Keyword) ||
                                            it.BatchNo.Contains(input.Keyword) ||
                                            it.GoodStdCode.Contains(input.Keyword) ||
                                            it.Trdype.Contains(input.Keyword));
            }

            var list = search.OrderByDescending(it => it.AdjTime)
                            .UsePage(input, out total)
                            .ToList<StockChangeDetailDto>();
            return new PageList<StockChangeDetailDto>(list, input) { TotalCount = total };
        }
    }
}
