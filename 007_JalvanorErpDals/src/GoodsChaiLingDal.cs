/*
 * Splits whole-unit stock batches into split-unit batches for the current user's tenant and
 * provides the lookups a split screen needs. A split checks the goods item and the whole batch,
 * then runs one transaction. That transaction moves stock from the whole batch to the split batch
 * of the same batch number, keeps the goods totals in step, and writes two batch change records
 * and a split history row, all under one order number. Every query reads the tenant from the
 * injected current user. Batches are turned into DTOs through ToDto, which adds each batch's goods
 * data.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 拆零数据访问层：整件批次按商品拆零比例拆成拆零批次，记拆零单与批次流水。按当前登录用户的租户隔离。
    /// </summary>
    public class GoodsChaiLingDal : BaseDal
    {
        /// <summary>
        /// Supplies the tenant id for every query here. The constructor rejects a null current
        /// user, so later reads can rely on it.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public GoodsChaiLingDal(ICurrentUser currentUser)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// Read on each use, so every query runs under whatever tenant the current user holds at
        /// that moment.
        /// </summary>
        private string TenantId => CurrentUser.TenantId;

        /// <summary>
        /// 拆零记录分页；关键字匹配单号/商品编码/名称/批号，日期含结束日当天。
        /// </summary>
        public (List<GoodsChaiLingHistoryEntity> Items, long Total) GetChaiLingList(string keyword, DateTime? startDate, DateTime? endDate,
            int page, int pageSize)
        {
            // The end date is moved to midnight of the following day and compared with "<", so
            // every record on the end day is included whatever its time of day. The start bound is
            // likewise cut to its date.
            var end = endDate?.Date.AddDays(1);
            // The left join keeps history rows whose goods record is missing, and only the goods
            // name is read from it, for keyword matching.
            var query = Orm.Select<GoodsChaiLingHistoryEntity, GoodsBaseinfoEntity>()
                .LeftJoin((x, g) => x.GoodCode == g.GoodCode && x.TenantId == g.TenantId)
                .Where((x, g) => x.TenantId == TenantId)
                .WhereIf(!string.IsNullOrWhiteSpace(keyword), (x, g) => x.OrderNo.Contains(keyword) || x.GoodCode.Contains(keyword)
                    || g.GoodName.Contains(keyword) || x.BatchNo.Contains(keyword))
                .WhereIf(startDate.HasValue, (x, g) => x.OrderTime >= startDate.Value.Date)
                .WhereIf(end.HasValue, (x, g) => x.OrderTime < end.Value)
                .OrderByDescending((x, g) => x.OrderTime)
                .Count(out var total);
            // Count runs before paging, so the total covers all matching rows and not just this
            // page.
            return (query.Page(page, pageSize).ToList(), total);
        }

        /// <summary>
        /// 拆零：整件批次减 quantity，同批号拆零批次加 quantity × 拆零比例（成本按比例折算并与原拆零库存加权），
        /// 商品整件/拆零库存同步，写两条批次流水和一张拆零单。不满足条件时返回失败原因，不抛出。
        /// </summary>
        public (bool Success, string Msg) CreateChaiLing(string goodCode, string batchNo, DateTime orderTime,
            int quantity, string operatorId, string operatorName, string checkerId, string checkerName, string remark)
        {
            // Every failed check returns a message, and nothing is written before the transaction
            // starts.
            if (quantity <= 0) return (false, "拆零数量必须大于 0");
            var goods = Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == TenantId && x.GoodCode == goodCode && x.IsDeleted == false).First();
            if (goods == null) return (false, $"商品不存在：{goodCode}");
            // A rate of zero or below is rejected here, which also keeps the unit-cost division
            // below from dividing by zero.
            if (!goods.IsAllowChaiLing || goods.ChaiLingRate <= 0) return (false, $"商品【{goods.GoodName}】未设置允许拆零或拆零比例");
            var whole = Orm.Select<GoodsBatchEntity>()
                .Where(x => x.TenantId == TenantId && x.GoodCode == goodCode && x.BatchNo == batchNo && x.IsChaiLing == false).First();
            if (whole == null) return (false, $"批次不存在：{goodCode} / {batchNo}");
            // The check uses the stock read just now, and the transaction below subtracts from the
            // stored value.
            if (whole.StockQuantity < quantity) return (false, $"批次库存不足：当前 {whole.StockQuantity}，需拆 {quantity}");

            // For example, with a rate of 10, splitting 2 whole units gives 20 split units. If the
            // whole cost is 25.00, the unit cost is 25.00 / 10 = 2.5, rounded to 4 decimals.
            var splitQty = quantity * goods.ChaiLingRate;
            var unitCost = Math.Round(whole.CostPrice / goods.ChaiLingRate, 4);
            // Carries the tenant and operator into Create<> for both batch change records.
            var param = new BaseParam { TenantId = TenantId, CreatorId = operatorId, CreatorName = operatorName };
            // One order number is shared by both change records and the history row, which ties
            // them together.
            var orderNo = CreateOrderNo(new CreateOrdernoParam { OrderType = OrderType.ChaiLing, TenantId = TenantId });

            Orm.Transaction(() =>
            {
                Orm.Update<GoodsBatchEntity>().Set(x => x.StockQuantity - quantity).Where(x => x.Id == whole.Id).ExecuteAffrows();
                Orm.Update<GoodsBaseinfoEntity>().Set(x => x.StockQuantity - quantity)
                    .Where(x => x.TenantId == TenantId && x.GoodCode == goodCode).ExecuteAffrows();
                // The whole batch keeps its cost, so the pre and after cost are the same. The
                // stock before the split is the value read before the update.
                InsertChangeRecord(param, whole, orderNo, orderTime, -quantity, whole.StockQuantity, whole.CostPrice, whole.CostPrice);

                // The split batch shares the batch number and differs only by IsChaiLing = true.
                var split = Orm.Select<GoodsBatchEntity>()
                    .Where(x => x.TenantId == TenantId && x.GoodCode == goodCode && x.BatchNo == batchNo && x.IsChaiLing == true).First();
                if (split == null)
                {
                    // The first split of a batch copies the whole batch, with its dates and
                    // supplier, into a new entity. It then gets a new id, zero stock, the split
                    // unit and split prices, and cleared totals, so the cost average below takes
                    // the plain unit cost.
                    split = whole.Adapt<GoodsBatchEntity>();
                    split.Id = Guid.NewGuid();
                    split.IsChaiLing = true;
                    split.StockQuantity = 0;
                    split.CostPrice = unitCost;
                    split.SalePrice = goods.ChaiLingSalePrice;
                    split.ChaiLingSalePrice = goods.ChaiLingSalePrice;
                    split.GoodsUnit = goods.ChaiLingUnit;
                    split.TotalBuyinAmt = 0;
                    split.TotalSaleAmt = 0;
                    split.CreationTime = DateTime.Now;
                    Orm.Insert(split).ExecuteAffrows();
                }
                // This is a weighted average of the existing split stock and the newly split
                // units. For example, 5 units at 2.40 plus 20 at 2.5 gives (12 + 50) / 25 = 2.48.
                var newCost = split.StockQuantity > 0
                    ? Math.Round((split.CostPrice * split.StockQuantity + unitCost * splitQty) / (split.StockQuantity + splitQty), 4)
                    : unitCost;
                // The stock is incremented in SQL, while split.StockQuantity in memory still holds
                // the value from before this split. The next record relies on that.
                Orm.Update<GoodsBatchEntity>().Set(x => x.StockQuantity + splitQty).Set(x => x.CostPrice, newCost)
                    .Where(x => x.Id == split.Id).ExecuteAffrows();
                Orm.Update<GoodsBaseinfoEntity>().Set(x => x.ChaiLingStockQuantity + splitQty)
                    .Where(x => x.TenantId == TenantId && x.GoodCode == goodCode).ExecuteAffrows();
                // Records the split batch going from its previous stock and cost to the added
                // quantity and the new averaged cost.
                InsertChangeRecord(param, split, orderNo, orderTime, splitQty, split.StockQuantity, split.CostPrice, newCost);

                // An operator or checker id that is not a GUID is stored as Guid.Empty rather than
                // failing the split.
                Orm.Insert(new GoodsChaiLingHistoryEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = TenantId,
                    CreatorId = operatorId,
                    CreatorName = operatorName,
                    CreationTime = DateTime.Now,
                    OrderNo = orderNo,
                    OrderType = OrderType.ChaiLing,
                    OrderTime = orderTime,
                    GoodCode = goodCode,
                    GoodName = goods.GoodName,
                    Factory = goods.Factory,
                    PackageSpec = goods.PackageSpec,
                    BatchNo = batchNo,
                    SupplierId = whole.SupplierId,
                    Quantity = quantity,
                    ChaiLingQuantity = splitQty,
                    OperatorId = Guid.TryParse(operatorId, out var op) ? op : Guid.Empty,
                    OperatorName = operatorName,
                    CheckerId = Guid.TryParse(checkerId, out var ck) ? ck : Guid.Empty,
                    CheckerName = checkerName,
                    OperTime = DateTime.Now,
                    Remark = remark ?? string.Empty
                }).ExecuteAffrows();
            });
            // Reached only when the transaction completes, and reports both units and the order
            // number.
            return (true, $"拆零成功：{quantity} {goods.Unit} → {splitQty} {goods.ChaiLingUnit}（{orderNo}）");
        }

        /// <summary>
        /// Builds one batch change record for the split order. The quantity is signed: it is
        /// negative for the whole batch and positive for the split batch. Price, cost and TotalAmt
        /// all use afterCost. For example, pre 8, quantity -2 and cost 25 give after 6, TotalAmt
        /// -50, pre total 200 and after total 150.
        /// </summary>
        private void InsertChangeRecord(BaseParam param, GoodsBatchEntity batch, string orderNo, DateTime orderTime,
            int quantity, int preQuantity, decimal preCost, decimal afterCost)
        {
            var rec = Create<GoodsBatchChangeRecordEntity>(param);
            rec.Id = Guid.NewGuid();
            rec.GoodCode = batch.GoodCode;
            rec.BatchNo = batch.BatchNo;
            rec.IsChaiLing = batch.IsChaiLing;
            rec.OrderNo = orderNo;
            rec.OrderType = OrderType.ChaiLing;
            rec.OrderTime = orderTime;
            rec.Quantity = quantity;
            rec.Price = afterCost;
            rec.TotalAmt = afterCost * quantity;
            rec.CostPrice = afterCost;
            rec.TradingUnit = batch.GoodsUnit;
            rec.MftDate = batch.MftDate;
            rec.UsefulDate = batch.UsefulDate;
            rec.SupplierId = batch.SupplierId;
            rec.SupplierName = batch.SupplierName;
            rec.PreQuantity = preQuantity;
            rec.AfterQuantity = preQuantity + quantity;
            rec.PreCostPrice = preCost;
            rec.AfterCostPrice = afterCost;
            rec.PreCostTotalAmt = preCost * preQuantity;
            rec.AfterCostTotalAmt = afterCost * (preQuantity + quantity);
            Orm.Insert(rec).ExecuteAffrows();
        }

        /// <summary>
        /// 批次库存分页；status：enabled 只含启用，disabled 只含禁售，其余全部。
        /// </summary>
        public (List<GoodsBatchEntity> Items, long Total) GetStockList(string keyword, string status, int page, int pageSize)
        {
            // Both whole and split batches are listed. Any status other than the two named values
            // applies no status filter.
            var query = Orm.Select<GoodsBatchEntity>()
                .Where(x => x.TenantId == TenantId)
                .WhereIf(!string.IsNullOrWhiteSpace(keyword), x => x.GoodCode.Contains(keyword) || x.GoodName.Contains(keyword) || x.BatchNo.Contains(keyword))
                .WhereIf(status == "enabled", x => x.Status == true)
                .WhereIf(status == "disabled", x => x.Status == false)
                .OrderBy(x => x.GoodCode)
                .Count(out var total);
            return (query.Page(page, pageSize).ToList(), total);
        }

        /// <summary>
        /// 可拆零的整件批次：商品允许拆零、批次启用、有库存。
        /// </summary>
        public List<GoodsBatchDto> GetChaiLingableBatchesByKeyword(string keyword, int limit = 50)
        {
            // The limit is applied in the query, and the goods data is then attached to each row
            // through ToDto.
            return ChaiLingableQuery(keyword, false).Take(limit).ToList().Select(ToDto).ToList();
        }

        /// <summary>
        /// POS 拆零面板的整件批次分页（拆零的来源）：启用、有库存、未过期。
        /// </summary>
        public (List<GoodsBatchDto> Items, long Total) GetSellableChaiLingPagedBatches(string keyword, int pageIndex, int pageSize)
        {
            var today = DateTime.Today;
            // The expiry check keeps batches whose useful date is today or later, so a batch
            // expiring today is still offered.
            var query = ChaiLingableQuery(keyword, false).Where(x => x.UsefulDate >= today).Count(out var total);
            return (query.Page(pageIndex, pageSize).ToList().Select(ToDto).ToList(), total);
        }

        /// <summary>
        /// Works in two steps. It first collects the codes of non-deleted goods that allow
        /// splitting with a positive rate and match the keyword, which can also hit the mnemonic
        /// code or barcode. It then selects enabled batches with stock of the requested split flag,
        /// with goods code and useful date as sort keys. Both callers pass false.
        /// </summary>
        private FreeSql.ISelect<GoodsBatchEntity> ChaiLingableQuery(string keyword, bool isChaiLing)
        {
            var codes = Orm.Select<GoodsBaseinfoEntity>()
                .Where(x => x.TenantId == TenantId && x.IsDeleted == false && x.IsAllowChaiLing && x.ChaiLingRate > 0)
                .WhereIf(!string.IsNullOrWhiteSpace(keyword), x => x.GoodCode.Contains(keyword) || x.GoodName.Contains(keyword)
                    || x.DoCode.Contains(keyword) || x.GoodBarCode.Contains(keyword))
                .ToList(x => x.GoodCode);
            return Orm.Select<GoodsBatchEntity>()
                .Where(x => x.TenantId == TenantId && codes.Contains(x.GoodCode) && x.IsChaiLing == isChaiLing
                    && x.Status == true && x.StockQuantity > 0)
                .OrderBy(x => x.GoodCode).OrderBy(x => x.UsefulDate);
        }

        /// <summary>
        /// 按追溯码找其整件批次；找不到为 null。
        /// </summary>
        public GoodsBatchDto GetBatchByMonCode(string monCode)
        {
            if (string.IsNullOrWhiteSpace(monCode)) return null;
            // If the code has several non-deleted rows, the newest one decides the batch.
            var code = Orm.Select<TradeMoncodeEntity>()
                .Where(x => x.TenantId == TenantId && x.MonCode == monCode && x.IsDeleted == false)
                .OrderByDescending(x => x.CreationTime).First();
            if (code == null) return null;
            // Only the whole-unit batch is returned, even when a split batch exists for the same
            // batch number.
            var batch = Orm.Select<GoodsBatchEntity>()
                .Where(x => x.TenantId == TenantId && x.GoodCode == code.GoodCode && x.BatchNo == code.BatchNo && x.IsChaiLing == false)
                .First();
            return batch == null ? null : ToDto(batch);
        }

        /// <summary>
        /// 批次下的追溯码，默认只取尚未拆零的。
        /// </summary>
        public List<TradeMoncodeEntity> GetMonCodesByBatch(string goodCode, string batchNo, bool unChaiLingOnly = true, int limit = 200)
        {
            // The split flag filtered here is on the trace code rows, not on the batch.
            return Orm.Select<TradeMoncodeEntity>()
                .Where(x => x.TenantId == TenantId && x.GoodCode == goodCode && x.BatchNo == batchNo && x.IsDeleted == false)
                .WhereIf(unChaiLingOnly, x => x.IsChaiLing == false)
                .OrderBy(x => x.MonCode)
                .Take(limit)
                .ToList();
        }

        /// <summary>
        /// Each call runs its own goods query, so mapping a list costs one lookup per batch.
        /// </summary>
        private GoodsBatchDto ToDto(GoodsBatchEntity batch)
        {
            var goods = Orm.Select<GoodsBaseinfoEntity>().Where(x => x.TenantId == TenantId && x.GoodCode == batch.GoodCode).First();
            var dto = goods != null ? goods.Adapt<GoodsBatchDto>() : new GoodsBatchDto();
            // The batch's unstored goods fields would blank the goods' values: fill them from the goods first.
            if (goods != null) (batch.GoodName, batch.Factory, batch.PackageSpec, batch.SalePrice, batch.ChaiLingSalePrice) = (goods.GoodName, goods.Factory, goods.PackageSpec, goods.SalePrice, goods.ChaiLingSalePrice);
            // The batch is adapted over the goods-based DTO, so batch values win wherever both
            // supply a field.
            return batch.Adapt(dto);
        }
    }
}
