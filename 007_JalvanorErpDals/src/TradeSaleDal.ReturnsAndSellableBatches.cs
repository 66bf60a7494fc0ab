/*
 * Supports sales returns and POS batch picking for the current tenant through the shared Orm and
 * CurrentUser. Returned quantities and amounts are found by matching return headers whose Remark
 * contains an original sale order number. CreateReturnOrder writes a return in one unit of work:
 * header, lines, one batch record per line, a report queue entry, optionally the scanned trace
 * codes copied from the original sale, and the member balance refund, then commits.
 * QuerySellableBatchesAsync searches in-stock, unexpired batches joined to their goods. It can try
 * an exact barcode or code match first, then falls back to a paged fuzzy search. It fills in
 * supplier names and, on an empty keyword search, a reason string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using FreeSql;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Dals.Repository.Member;

namespace Jalvanor.Erp.Dals
{
    public partial class TradeSaleDal : BaseDal
    {
        /// <summary>
        /// Joins return lines to return headers, keeps rows where both are in the current tenant
        /// and the header Remark contains the given number, and sums Quantity per
        /// "GoodCode_BatchNo" key; e.g. rows (A, B1, 2) and (A, B1, 3) give {"A_B1": 5}.
        /// </summary>
        public Dictionary<string, int> GetReturnedQtyByOriginalOrder(string originalOrderNo)
        {
            var result = new Dictionary<string, int>();
            // A null or blank number returns an empty dictionary without querying.
            if (string.IsNullOrWhiteSpace(originalOrderNo))
            {
                return result;
            }
            // Because the Where clauses test header columns, detail rows with no matching header
            // drop out despite the left join.
            var items = Orm.Select<TradeRtninListEntity>()
                .From<TradeRtninMainEntity>()
                .LeftJoin((detail, main) => detail.OrderNo == main.OrderNo)
                .Where((detail, main) => detail.TenantId == CurrentUser.TenantId)
                .Where((detail, main) => main.TenantId == CurrentUser.TenantId)
                .Where((detail, main) => main.Remark != null && main.Remark.Contains(originalOrderNo))
                .ToList((detail, main) => new
                {
                    detail.GoodCode,
                    detail.BatchNo,
                    detail.Quantity
                });
            foreach (var item in items)
            {
                // A null BatchNo interpolates as empty, so such a row is keyed "A_".
                string key = $"{item.GoodCode}_{item.BatchNo}";
                if (result.ContainsKey(key))
                {
                    result[key] += item.Quantity;
                }
                else
                {
                    result[key] = item.Quantity;
                }
            }
            return result;
        }
        /// <summary>
        /// For each requested order number, counts the return headers whose Remark contains it and
        /// totals their TotalAmt; e.g. headers of 10 and 15 mentioning "S1" give S1 → (2, 25).
        /// Numbers with no match are absent from the result. One header mentioning two requested
        /// numbers counts toward both.
        /// </summary>
        public Dictionary<string, (int Count, decimal Amount)> GetReturnStatusByOriginalOrders(List<string> originalOrderNos)
        {
            var result = new Dictionary<string, (int, decimal)>();
            if (originalOrderNos == null || originalOrderNos.Count == 0)
            {
                return result;
            }
            // Matching on order numbers happens in memory, so this reads every tenant return
            // header that has a remark, with only Remark and TotalAmt projected.
            var items = Orm.Select<TradeRtninMainEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId)
                .Where(x => x.Remark != null)
                .ToList(x => new { x.Remark, x.TotalAmt });
            foreach (var item in items)
            {
                // A number listed twice in the input adds the same header to its entry twice.
                foreach (string orderNo in originalOrderNos)
                {
                    if (!string.IsNullOrEmpty(item.Remark) && item.Remark.Contains(orderNo))
                    {
                        if (result.ContainsKey(orderNo))
                        {
                            var current = result[orderNo];
                            result[orderNo] = (current.Item1 + 1, current.Item2 + item.TotalAmt);
                        }
                        else
                        {
                            result[orderNo] = (1, item.TotalAmt);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Either commits every write and returns true, or rolls back and rethrows. It never
        /// returns false.
        /// </summary>
        public bool CreateReturnOrder(
            BaseParam input,
            TradeRtninMainEntity mainEntity,
            List<TradeRtninListEntity> listEntities,
            string originalSaleOrderNo = null,
            IReadOnlyDictionary<string, List<TradeMoncodeEntity>> scannedMoncodes = null)
        {
            // Argument checks run before the unit of work exists, so invalid input writes nothing.
            if (mainEntity == null)
            {
                throw new ArgumentNullException(nameof(mainEntity));
            }
            if (listEntities == null || listEntities.Count == 0)
            {
                throw new ArgumentException("退货明细不能为空");
            }
            using var uow = Orm.CreateUnitOfWork();
            try
            {
                // All writes below go through uow, so they commit or roll back as one.
                uow.Orm.Insert(mainEntity).ExecuteAffrows();
                uow.Orm.Insert(listEntities).ExecuteAffrows();
                // Each return line gets a batch record typed Refund and already Approved.
                foreach (var item in listEntities)
                {
                    BatchRepo.CreateGoodsBatchRecord(
                        uow,
                        input,
                        mainEntity,
                        item,
                        OrderType.Refund,
                        AuditStatus.Approved
                    );
                }
                // Enqueued inside the same unit of work, so the queue entry is discarded if a
                // later step fails.
                YbReportEnqueue.EnqueueIfNeeded(
                    uow,
                    mainEntity.TenantId,
                    mainEntity.OrderNo,
                    OrderType.Refund);
                // Trace codes are saved only when some were scanned and the original sale number
                // is non-blank; otherwise the return carries no code rows.
                if (scannedMoncodes != null && scannedMoncodes.Count > 0 && !string.IsNullOrWhiteSpace(originalSaleOrderNo))
                {
                    SaveReturnMoncodes(uow, input, mainEntity, listEntities, originalSaleOrderNo, scannedMoncodes);
                }
                // Refunds the header's MemberCardPayAmt to its member, using the return number and
                // time as the document reference. Null operator or POS values become empty
                // strings.
                MemberRepo.RefundBalanceForReturn(
                    uow,
                    input,
                    memberNo: mainEntity.MemberNo,
                    amount: mainEntity.MemberCardPayAmt,
                    docNo: mainEntity.OrderNo,
                    tradeTime: mainEntity.OrderTime,
                    operatorCode: CurrentUser.UserCode ?? string.Empty,
                    operatorName: CurrentUser.UserName ?? string.Empty,
                    posCode: mainEntity.PosCode ?? string.Empty);
                // Reached only after every step above has succeeded.
                uow.Commit();
                return true;
            }
            catch
            {
                // The bare throw keeps the original exception and stack trace after rollback.
                uow.Rollback();
                throw;
            }
        }
        /// <summary>
        /// Flattens the scanned codes per line into (ListId, GoodCode, BatchNo, MonCode) tuples. It
        /// keeps only codes that appear as approved Sale rows of the original order with the same
        /// goods and batch. Each survivor is copied into a Refund row and saved through the
        /// caller's unit of work.
        /// </summary>
        private void SaveReturnMoncodes(
            IUnitOfWork uow,
            BaseParam input,
            TradeRtninMainEntity main,
            List<TradeRtninListEntity> listEntities,
            string originalSaleOrderNo,
            IReadOnlyDictionary<string, List<TradeMoncodeEntity>> scannedMoncodes)
        {
            var pairs = new List<(string ListId, string GoodCode, string BatchNo, string MonCode)>();
            foreach (var item in listEntities)
            {
                if (item == null)
                {
                    continue;
                }
                // scannedMoncodes must be keyed by the same string that Id.ToString() yields, or
                // the line's codes are skipped.
                string listId = item.Id.ToString();
                // Lines with no entry or a null list are skipped, as are null entries and empty
                // codes below.
                if (!scannedMoncodes.TryGetValue(listId, out var list) || list == null)
                {
                    continue;
                }
                foreach (var moncode in list)
                {
                    if (moncode == null || string.IsNullOrEmpty(moncode.MonCode))
                    {
                        continue;
                    }
                    pairs.Add((listId, item.GoodCode, item.BatchNo, moncode.MonCode));
                }
            }
            if (pairs.Count == 0)
            {
                return;
            }
            // Distinct codes keep the IN list short; the pairs themselves stay un-deduplicated.
            var requestedCodes = pairs.Select(r => r.MonCode).Distinct().ToList();
            // Filters on input.TenantId rather than CurrentUser. Grouping by MonCode and taking
            // the first row keeps ToDictionary from throwing when the sale has the same code
            // twice.
            var saleMoncodes = uow.Orm.Select<TradeMoncodeEntity>()
                .Where(it => it.TenantId == input.TenantId
                    && it.OrderNo == originalSaleOrderNo
                    && it.OrderType == OrderType.Sale
                    && it.AuditStatus == AuditStatus.Approved
                    && requestedCodes.Contains(it.MonCode))
                .ToList()
                .GroupBy(c => c.MonCode)
                .ToDictionary(g => g.Key, g => g.First());
            var monCodes = new List<TradeMoncodeEntity>();
            foreach (var pair in pairs)
            {
                // Codes not found on the original sale are dropped without error.
                if (!saleMoncodes.TryGetValue(pair.MonCode, out var sale))
                {
                    continue;
                }
                // Ordinal comparison; e.g. code X sold as A/B1 but scanned on a return line for
                // A/B2 is skipped.
                if (!string.Equals(sale.GoodCode, pair.GoodCode, StringComparison.Ordinal)
                    || !string.Equals(sale.BatchNo, pair.BatchNo, StringComparison.Ordinal))
                {
                    continue;
                }
                // One row per surviving pair with Quantity 1. Goods, batch, code and packaging
                // fields come from the sale row, so a code scanned twice yields two rows.
                monCodes.Add(new TradeMoncodeEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = input.TenantId,
                    OrderType = OrderType.Refund,
                    OrderNo = main.OrderNo,
                    OrderTime = main.OrderTime,
                    ListId = pair.ListId,
                    GoodCode = sale.GoodCode,
                    BatchNo = sale.BatchNo,
                    MonCode = sale.MonCode,
                    Code = sale.Code,
                    Quantity = 1,
                    IsVerify = true,
                    IsChaiLing = sale.IsChaiLing,
                    AuditStatus = AuditStatus.Approved,
                    PackageSpec = sale.PackageSpec,
                    CodeLevel = sale.CodeLevel,
                    PkgAmount = sale.PkgAmount,
                    PrepnAmount = sale.PrepnAmount,
                    PrepnSpec = sale.PrepnSpec,
                });
            }
            // Skips the save call when nothing matched.
            if (monCodes.Count == 0)
            {
                return;
            }
            MoncodeRepoService.Save(uow, monCodes, new MoncodeSaveOptions
            {
                TenantId = input.TenantId,
                OrderNo = main.OrderNo,
                OrderType = OrderType.Refund,
                OperationTime = main.OrderTime,
                DeleteMode = MoncodeDeleteMode.ByOrderAndType,
                WriteMap = false,
                ForceAuditStatus = AuditStatus.Approved,
                SyncStatus = true,
            });
        }
        /// <summary>
        /// POS 批号选择查询（商品基本信息 INNER JOIN 商品批号表）。
        /// </summary>
        /// <param name="query">查询入参。</param>
        /// <returns>查询结果。</returns>
        public async Task<PosSellableBatchOutcome> QuerySellableBatchesAsync(PosSellableBatchQuery query)
        {
            // Null input throws before any query runs.
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }
            // The trimmed keyword is used as typed for the Contains and equality matches. The
            // upper-cased copy is used only for the DoCode prefix match.
            string keyword = (query.Keyword ?? string.Empty).Trim();
            bool hasKeyword = keyword.Length > 0;
            // The category filter is off when Category is null, GoodsType.All, or numerically 999.
            bool hasCategory = query.Category.HasValue && query.Category.Value != GoodsType.All
                && (int)query.Category.Value != 999;
            string upperKeyword = hasKeyword ? keyword.ToUpper() : string.Empty;
            GoodsType? category = query.Category;
            string tenantId = CurrentUser.TenantId;
            DateTime today = DateTime.Today;
            bool isChaiLing = query.IsChaiLing;
            // Clamps paging: an index below 1 becomes 1; a size of 0 or less becomes 10, and above
            // 100 becomes 100 (e.g. 250 → 100).
            int pageIndex = query.PageIndex < 1 ? 1 : query.PageIndex;
            int pageSize = query.PageSize <= 0 ? 10 : query.PageSize > 100 ? 100 : query.PageSize;
            // The exact path runs only on page 1 with a keyword and TryExactBarcodeFirst set. It
            // returns every exact barcode or code hit unpaged, ordered by UsefulDate, with
            // TotalCount equal to the hit count. If it finds nothing, execution falls through to
            // the fuzzy search.
            if (hasKeyword && pageIndex == 1 && query.TryExactBarcodeFirst)
            {
                ISelect<GoodsBatchEntity, GoodsBaseinfoEntity> exactQuery = BuildSellableBatchQuery(tenantId, today, isChaiLing)
                    .Where((GoodsBatchEntity b, GoodsBaseinfoEntity g) => g.GoodBarCode == keyword || g.GoodCode == keyword);
                if (hasCategory)
                {
                    exactQuery = exactQuery.Where((GoodsBatchEntity b, GoodsBaseinfoEntity g) => g.GoodType == category.Value);
                }
                List<PosSellableBatchDto> exactItems = await exactQuery
                    .OrderBy((GoodsBatchEntity b, GoodsBaseinfoEntity g) => b.UsefulDate)
                    .ToListAsync((GoodsBatchEntity b, GoodsBaseinfoEntity g) => new PosSellableBatchDto
                    {
                        GoodCode = g.GoodCode ?? string.Empty,
                        GoodBarCode = g.GoodBarCode ?? string.Empty,
                        DoCode = g.DoCode ?? string.Empty,
                        GoodName = g.GoodName ?? string.Empty,
                        ProductName = g.ProductName ?? string.Empty,
                        Spec = g.Spec ?? string.Empty,
                        Unit = g.Unit ?? string.Empty,
                        ChaiLingUnit = g.ChaiLingUnit ?? string.Empty,
                        Factory = g.Factory ?? string.Empty,
                        DrugType = g.DrugType,
                        GoodType = g.GoodType,
                        IsAllowChaiLing = g.IsAllowChaiLing,
                        SalePrice = g.SalePrice,
                        MemberPrice = g.MemberPrice,
                        ChaiLingSalePrice = g.ChaiLingSalePrice,
                        BatchId = b.Id,
                        BatchNo = b.BatchNo ?? string.Empty,
                        UsefulDate = b.UsefulDate,
                        StockQuantity = b.StockQuantity,
                        IsChaiLing = b.IsChaiLing,
                        SupplierId = b.SupplierId ?? string.Empty,
                    });
                if (exactItems.Count > 0)
                {
                    await FillSupplierNamesAsync(exactItems);
                    // IsExactSingleHit is true only when exactly one batch matched.
                    return new PosSellableBatchOutcome
                    {
                        Items = exactItems,
                        IsExactSingleHit = exactItems.Count == 1,
                        TotalCount = exactItems.Count,
                        PageIndex = 1,
                        PageSize = pageSize,
                    };
                }
            }
            // The fuzzy search rebuilds from the base query, so no exact-match filter carries
            // over.
            ISelect<GoodsBatchEntity, GoodsBaseinfoEntity> baseQuery = BuildSellableBatchQuery(tenantId, today, isChaiLing);
            if (hasKeyword)
            {
                baseQuery = baseQuery.Where((GoodsBatchEntity b, GoodsBaseinfoEntity g) =>
                    g.DoCode.StartsWith(upperKeyword)
                    || g.GoodCode.Contains(keyword)
                    || g.GoodBarCode.Contains(keyword)
                    || g.GoodName.Contains(keyword)
                    || g.ProductName.Contains(keyword));
            }
            if (hasCategory)
            {
                baseQuery = baseQuery.Where((GoodsBatchEntity b, GoodsBaseinfoEntity g) => g.GoodType == category.Value);
            }
            // The count covers the whole filtered set before paging, giving the total across all
            // pages.
            long total = await baseQuery.CountAsync();
            // Rows are ordered by goods code, then by UsefulDate within each goods, so the
            // earliest-expiring batch of a goods comes first.
            List<PosSellableBatchDto> pageItems = await baseQuery
                .OrderBy((GoodsBatchEntity b, GoodsBaseinfoEntity g) => g.GoodCode)
                .OrderBy((GoodsBatchEntity b, GoodsBaseinfoEntity g) => b.UsefulDate)
                .Page(pageIndex, pageSize)
                .ToListAsync((GoodsBatchEntity b, GoodsBaseinfoEntity g) => new PosSellableBatchDto
                {
                    GoodCode = g.GoodCode ?? string.Empty,
                    GoodBarCode = g.GoodBarCode ?? string.Empty,
                    DoCode = g.DoCode ?? string.Empty,
                    GoodName = g.GoodName ?? string.Empty,
                    ProductName = g.ProductName ?? string.Empty,
                    Spec = g.Spec ?? string.Empty,
                    Unit = g.Unit ?? string.Empty,
                    ChaiLingUnit = g.ChaiLingUnit ?? string.Empty,
                    Factory = g.Factory ?? string.Empty,
                    DrugType = g.DrugType,
                    GoodType = g.GoodType,
                    IsAllowChaiLing = g.IsAllowChaiLing,
                    SalePrice = g.SalePrice,
                    MemberPrice = g.MemberPrice,
                    ChaiLingSalePrice = g.ChaiLingSalePrice,
                    BatchId = b.Id,
                    BatchNo = b.BatchNo ?? string.Empty,
                    UsefulDate = b.UsefulDate,
                    StockQuantity = b.StockQuantity,
                    IsChaiLing = b.IsChaiLing,
                    SupplierId = b.SupplierId ?? string.Empty,
                });
            // Names are filled only for the returned page, keeping the supplier lookup to one
            // small query.
            await FillSupplierNamesAsync(pageItems);
            string reason = string.Empty;
            // The probe runs only for an empty keyword search; otherwise the reason stays an empty
            // string.
            if (total == 0 && hasKeyword)
            {
                reason = await ProbeNoResultReasonAsync(tenantId, keyword, upperKeyword, isChaiLing, today);
            }
            return new PosSellableBatchOutcome
            {
                Items = pageItems,
                TotalCount = (int)total,
                PageIndex = pageIndex,
                PageSize = pageSize,
                IsExactSingleHit = false,
                NoResultReason = reason,
            };
        }
        /// <summary>
        /// 基于商品-批号联合关系构建可售批号查询。
        /// </summary>
        /// <param name="tenantId">租户编码。</param>
        /// <param name="today">统一有效日期边界。</param>
        /// <param name="isChaiLing">拆零筛选。</param>
        /// <returns>联合查询对象。</returns>
        private ISelect<GoodsBatchEntity, GoodsBaseinfoEntity> BuildSellableBatchQuery(
            string tenantId,
            DateTime today,
            bool isChaiLing)
        {
            // A batch is sellable when enabled, in stock, not expired, and of the requested
            // chai-ling kind. Its goods must also be undeleted and Normal. The join matches on
            // both goods code and tenant. Because UsefulDate is compared with DateTime.Today, a
            // batch whose date is today's midnight still qualifies.
            return Orm.Select<GoodsBatchEntity, GoodsBaseinfoEntity>()
                .InnerJoin((GoodsBatchEntity b, GoodsBaseinfoEntity g) => b.GoodCode == g.GoodCode && b.TenantId == g.TenantId)
                .Where((GoodsBatchEntity b, GoodsBaseinfoEntity g) =>
                    b.TenantId == tenantId
                    && b.Status == true
                    && b.StockQuantity > 0
                    && b.UsefulDate >= today
                    && b.IsChaiLing == isChaiLing
                    && g.IsDeleted == false
                    && g.State == EntityState.Normal);
        }
        /// <summary>
        /// 批量补充供应商名称。
        /// </summary>
        /// <param name="items">批号行集合。</param>
        /// <returns>无返回值。</returns>
        private async Task FillSupplierNamesAsync(List<PosSellableBatchDto> items)
        {
            // Null or empty input returns at once, leaving rows untouched.
            if (items == null || items.Count == 0)
            {
                return;
            }
            // Ids are trimmed, blanks dropped and duplicates merged, so one query covers the whole
            // page.
            var supplierIds = items
                .Select(row => (row.SupplierId ?? string.Empty).Trim())
                .Where(id => id.Length > 0)
                .Distinct()
                .ToList();
            if (supplierIds.Count == 0)
            {
                return;
            }
            // Only companies of type Supplier are loaded, so an id that belongs to another company
            // type gets an empty name.
            var companies = await Orm.Select<CompanyBaseinfoEntity>()
                .Where(c => supplierIds.Contains(c.Id) && (int)c.CompanyType == (int)CompanyType.Supplier)
                .ToListAsync(c => new { c.Id, c.CompanyName });
            var map = companies.ToDictionary(c => c.Id, c => c.CompanyName ?? string.Empty);
            foreach (var row in items)
            {
                string id = (row.SupplierId ?? string.Empty).Trim();
                // Every row gets a name, which is empty when the id is blank or not found.
                row.SupplierName = map.TryGetValue(id, out string name) ? name : string.Empty;
            }
        }
        /// <summary>
        /// 查询零结果原因，便于前端分支提示。
        /// </summary>
        /// <param name="tenantId">租户编码。</param>
        /// <param name="keyword">原始关键词。</param>
        /// <param name="upperKeyword">大写关键词。</param>
        /// <param name="isChaiLing">是否拆零库。</param>
        /// <param name="today">有效日期边界。</param>
        /// <returns>原因枚举字符串。</returns>
        private async Task<string> ProbeNoResultReasonAsync(
            string tenantId,
            string keyword,
            string upperKeyword,
            bool isChaiLing,
            DateTime today)
        {
            // Counts sellable batches for the tenant, ignoring the keyword, category and goods
            // state. Zero means the store has no sellable stock of this chai-ling kind. Otherwise
            // the miss is attributed to the keyword.
            long globalBatchCount = await Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId
                    && b.Status == true
                    && b.StockQuantity > 0
                    && b.UsefulDate >= today
                    && b.IsChaiLing == isChaiLing)
                .CountAsync();
            if (globalBatchCount == 0)
            {
                return PosBatchNoResultReason.NoSellableStock;
            }
            return PosBatchNoResultReason.BarcodeNotFound;
        }
    }
}
