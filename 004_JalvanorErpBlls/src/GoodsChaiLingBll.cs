/*
 * Passes requests about splitting goods into smaller units, and the batches, stock and retail
 * codes involved, through to one data-access object. The class holds no state except the `Dal`
 * reference set in its constructor. Every method calls the `Dal` method of the same name with its
 * arguments unchanged and returns that result as it is.
 */
using Jalvanor.Erp.Dals;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Blls
{
    public class GoodsChaiLingBll
    {
        private readonly GoodsChaiLingDal Dal;
        /// <summary>
        /// A null `dal` throws at construction, so every later call can use `Dal` without checking
        /// it.
        /// </summary>
        public GoodsChaiLingBll(GoodsChaiLingDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));

        /// <summary>
        /// `Total` is the full match count as a long, so a pager can work out the page count while
        /// `Items` holds only the requested page.
        /// </summary>
        public (List<GoodsChaiLingHistoryEntity> Items, long Total) GetChaiLingList(string keyword, DateTime? startDate, DateTime? endDate,
            int page, int pageSize)
        {
            return Dal.GetChaiLingList(keyword, startDate, endDate, page, pageSize);
        }

        /// <summary>
        /// Success and failure both come back in the tuple's `Success` and `Msg` fields, exactly as
        /// the data layer reports them.
        /// </summary>
        public (bool Success, string Msg) CreateChaiLing(string goodCode, string batchNo, DateTime orderTime,
            int quantity, string operatorId, string operatorName, string checkerId, string checkerName, string remark)
        {
            return Dal.CreateChaiLing(goodCode, batchNo, orderTime, quantity, operatorId, operatorName,
                checkerId, checkerName, remark);
        }

        public (List<GoodsBatchEntity> Items, long Total) GetStockList(string keyword, string status, int page, int pageSize)
        {
            return Dal.GetStockList(keyword, status, page, pageSize);
        }

        /// <summary>
        /// 按关键字查询可拆零的批次。
        /// </summary>
        public List<GoodsBatchDto> GetChaiLingableBatchesByKeyword(string keyword, int limit = 50)
        {
            // The default of 50 is fixed here and always sent explicitly, so callers that leave it
            // out get 50 whatever default the data layer declares.
            return Dal.GetChaiLingableBatchesByKeyword(keyword, limit);
        }

        /// <summary>
        /// 分页查询可拆零的批次。
        /// </summary>
        public (List<GoodsBatchDto> Items, long Total) GetSellableChaiLingPagedBatches(string keyword, int pageIndex, int pageSize)
        {
            return Dal.GetSellableChaiLingPagedBatches(keyword, pageIndex, pageSize);
        }

        /// <summary>
        /// 按零售单号查批次。
        /// </summary>
        public GoodsBatchDto GetBatchByMonCode(string monCode)
        {
            return Dal.GetBatchByMonCode(monCode);
        }

        /// <summary>
        /// 按批次查零售单号。
        /// </summary>
        public List<TradeMoncodeEntity> GetMonCodesByBatch(string goodCode, string batchNo,
            bool unChaiLingOnly = true, int limit = 200)
        {
            // The defaults (only batches not yet split, at most 200 rows) are also applied here
            // and always passed on.
            return Dal.GetMonCodesByBatch(goodCode, batchNo, unChaiLingOnly, limit);
        }
    }
}
