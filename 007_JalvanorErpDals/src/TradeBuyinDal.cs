/*
 * Data access for purchase-in orders and their lines. A save replaces the order and its lines by
 * deleting and reinserting them under the tenant and order number. Approval then posts each line
 * to batch stock through IGoodsBatchRepositoryService and writes the audit through
 * IAuditLogRepository. The write entry points run their steps through InTransactionAsync on the
 * shared IJalvanorUnitOfWork, and the reverse-chain save first inserts an approved purchase order
 * and takeover order built from the same lines. The reads build on MainQuery, DetailQuery,
 * ReturnedQuery and ApprovedLines; the last of these feeds the price reports, which group in
 * memory.
 */
using FreeSql;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Jalvanor.Erp.Dals.TradeDocumentHelper;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 采购入库单（主表 + 明细）。审核通过时每行经 <see cref="IGoodsBatchRepositoryService"/> 按 BuyIn 入批次库存并写批次变动记录。
    /// </summary>
    public class TradeBuyinDal : BaseDal<TradeBuyinMainEntity>
    {
        /// <summary>
        /// Repository for the line table; the main table goes through the repository passed to the
        /// base class.
        /// </summary>
        private readonly IRepositoryBase<TradeBuyinListEntity> ListRepo;
        /// <summary>
        /// Shared unit of work; its FreeSqlUnitOfWork is the active transaction that is handed to
        /// the batch, audit and source-order helpers.
        /// </summary>
        private readonly IJalvanorUnitOfWork Uow;
        private readonly IGoodsBatchRepositoryService BatchRepo;
        private readonly IAuditLogRepository AuditRepo;

        public TradeBuyinDal(IRepositoryBase<TradeBuyinMainEntity> repo, IRepositoryBase<TradeBuyinListEntity> listRepo, IJalvanorUnitOfWork uow,
            IGoodsBatchRepositoryService batchRepo, IAuditLogRepository auditRepo) : base(repo)
        {
            ListRepo = listRepo ?? throw new ArgumentNullException(nameof(listRepo));
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            BatchRepo = batchRepo ?? throw new ArgumentNullException(nameof(batchRepo));
            AuditRepo = auditRepo ?? throw new ArgumentNullException(nameof(auditRepo));
        }

        /// <summary>
        /// Inserts on the first save and updates afterwards (by tenant and order number); the
        /// lines are replaced. The source receipt and purchase order get this order's number. An
        /// approved order cannot be changed.
        /// </summary>
        public async Task<BuyinInfoDto> SaveBuyinOrderAsync(CreateBuyinParam input)
        {
            // SaveCoreAsync writes the generated ids and the defaulted order time back into
            // input.Info, so the returned DTO carries them.
            await InTransactionAsync(Uow, () => SaveCoreAsync(input));
            return input.Info;
        }

        /// <summary>Saves, then audits with the given status, in one transaction.</summary>
        public async Task<BuyinInfoDto> SaveAndAuditBuyinAsync(CreateBuyinParam input, AuditStatus auditStatus)
        {
            await InTransactionAsync(Uow, async () =>
            {
                // The order of these steps matters: AuditCore loads the stored order and throws
                // when it is missing, so a new order has to be saved first.
                await SaveCoreAsync(input);
                AuditCore(input, auditStatus);
            });
            return input.Info;
        }

        /// <summary>
        /// Approval posts every line into stock as a BuyIn (the batch is created when missing and
        /// its cost averaged) and records the audit. An approved order is not audited again, since
        /// its stock is already posted.
        /// </summary>
        public async Task<BuyinInfoDto> AuditBuyinOrderAsync(AuditBuyinParam input)
        {
            // AuditCore is synchronous, so the lambda returns a completed task to fit
            // InTransactionAsync.
            await InTransactionAsync(Uow, () =>
            {
                AuditCore(input, input.AuditStatus);
                return Task.CompletedTask;
            });
            return input.Info;
        }

        /// <summary>
        /// 反向生成单据链：先按入库明细生成已审核的采购订单和收货单（人员、时间取自 chain），入库单关联二者后保存并按 auditStatus 审核。
        /// </summary>
        public async Task<BuyinInfoDto> SaveBuyinWithReverseChainAsync(CreateBuyinParam input, ReverseGenChainParam chain, AuditStatus auditStatus = AuditStatus.Pending)
        {
            await InTransactionAsync(Uow, async () =>
            {
                var m = input.Info.Main;
                // The chain documents are inserted directly with the transaction's ORM instead of
                // through repositories; FreeSqlUnitOfWork is null when no transaction is active.
                var orm = Uow.FreeSqlUnitOfWork.Orm;
                // The purchase order copies the buy-in main's fields, then gets its own id, type
                // and number, and is approved at the chain's purchase time with the chain's
                // purchaser and auditor.
                var po = m.Adapt<TradePurchaseMainEntity>();
                po.Id = Guid.NewGuid();
                po.OrderType = OrderType.Purchase;
                po.OrderNo = CreateOrderNo(new CreateOrdernoParam { TenantId = input.TenantId, OrderType = OrderType.Purchase });
                po.OrderTime = chain.PurchaseOrderTime;
                (po.PurchaserId, po.AuditorId, po.AuditStatus, po.AuditTime) = (chain.PurchaserId, chain.PurchaseAuditorId, AuditStatus.Approved, chain.PurchaseOrderTime);
                // The takeover order also copies the main. It then links to the new purchase order
                // and to this buy-in, and is approved and marked Taken at the chain's takeover
                // time.
                var to = m.Adapt<TradeTakeoverMainEntity>();
                to.Id = Guid.NewGuid();
                to.OrderType = OrderType.Takeover;
                to.OrderNo = CreateOrderNo(new CreateOrdernoParam { TenantId = input.TenantId, OrderType = OrderType.Takeover });
                to.OrderTime = chain.TakeoverOrderTime;
                (to.PurchaseOrderNo, to.BuyinOrderNo, to.TakeoverId, to.RePsnId) = (po.OrderNo, m.OrderNo, chain.TakeoverId, chain.RePsnId);
                (to.AuditorId, to.AuditStatus, to.AuditTime, to.TakeoverStatus) = (chain.TakeoverAuditorId, AuditStatus.Approved, chain.TakeoverOrderTime, TakeoverStatus.Taken);
                (po.TakeoverOrderNo, po.BuyinOrderNo) = (to.OrderNo, m.OrderNo);
                // The purchase order's link to the takeover is set just above, so both mains are
                // inserted already pointing at each other and at the buy-in number.
                orm.Insert(po).ExecuteAffrows();
                orm.Insert(to).ExecuteAffrows();
                // Line gives these copies fresh ids because it keeps a given id only for buy-in
                // lines, so they never share ids with the buy-in's own lines.
                orm.Insert(input.Info.Details.Select(d => Line<TradePurchaseListEntity>(d, po.OrderNo, input)).ToList()).ExecuteAffrows();
                orm.Insert(input.Info.Details.Select(d => Line<TradeTakeoverListEntity>(d, to.OrderNo, input)).ToList()).ExecuteAffrows();
                (m.PurchaseOrderNo, m.TakeoverOrderNo) = (po.OrderNo, to.OrderNo);
                // The buy-in main now carries both new numbers, and SaveCoreAsync stores them with
                // it.
                await SaveCoreAsync(input);
                // Pending means save only; any other status is audited within the same call.
                if (auditStatus != AuditStatus.Pending) AuditCore(input, auditStatus);
            });
            return input.Info;
        }

        /// <summary>
        /// Orders with the supplier name, newest first; the order number matches by Contains, the
        /// keyword matches order number or remark.
        /// </summary>
        public PageList<BuyinMainDto> GetBuyinMainList(GetBuyinMainListParam input)
        {
            // total comes from the paging step inside MainQuery.
            var rows = MainQuery(input, out var total).ToList<BuyinMainDto>();
            return new PageList<BuyinMainDto>(rows, input) { TotalCount = total };
        }

        /// <summary>Orders as search rows, each with its lines.</summary>
        public PageList<BuyinSearchInfoDto> GetBuyinInfoList(GetBuyinMainListParam input)
        {
            var rows = MainQuery(input, out var total).ToList<BuyinSearchInfoDto>();
            var orderNos = rows.Select(r => r.OrderNo).ToList();
            // Lines for every order on the page come back in one query and are split per order in
            // memory, sorted by line Index.
            var details = DetailQuery(new GetBuyinDetailListParam { TenantId = input.TenantId }, out _).Where((d, m, g) => orderNos.Contains(d.OrderNo)).ToList<BuyinListDto>();
            foreach (var r in rows) r.Details = details.Where(d => d.OrderNo == r.OrderNo).OrderBy(d => d.Index).ToList();
            return new PageList<BuyinSearchInfoDto>(rows, input) { TotalCount = total };
        }

        /// <summary>Lines with the goods' data and the order's time; the keyword matches goods code, name or batch number.</summary>
        public PageList<BuyinListDto> GetBuyinDetailList(GetBuyinDetailListParam input)
        {
            var rows = DetailQuery(input, out var total).ToList<BuyinListDto>();
            return new PageList<BuyinListDto>(rows, input) { TotalCount = total };
        }

        /// <summary>
        /// Approved purchase-ins that a return can start from, with the quantity bought in and the
        /// quantity already on returns that are not rejected.
        /// </summary>
        public PageList<BuyinReturnableMainDto> GetReturnableBuyinList(GetReturnableBuyinParam input)
        {
            // Only approved orders qualify. With OnlyUnreturned the pager is held back here,
            // because the remaining quantity is known only after the sums below; filtering and
            // paging then happen in memory.
            var query = new GetBuyinMainListParam { TenantId = input.TenantId, OrderNo = input.OrderNo, SupplierId = input.SupplierId, StartTime = input.StartTime, EndTime = input.EndTime, Keyword = input.Keyword, AuditStatus = AuditStatus.Approved, PagerInfo = input.OnlyUnreturned ? null : input.PagerInfo };
            var rows = MainQuery(query, out var total).ToList<BuyinReturnableMainDto>();
            var orderNos = rows.Select(r => r.OrderNo).ToList();
            // Quantities for all orders on the page are fetched in two queries and summed per
            // order in memory.
            var bought = Orm.Select<TradeBuyinListEntity>().UseTenant(input).Where(d => orderNos.Contains(d.OrderNo)).ToList(d => new { d.OrderNo, d.Quantity });
            // A return is tied to an order through the return main's BuyinOrderNo. Pending returns
            // count as returned, because only rejected and deleted ones are left out.
            var returned = ReturnedQuery(input).Where((l, m) => orderNos.Contains(m.BuyinOrderNo)).ToList((l, m) => new { m.BuyinOrderNo, l.Quantity });
            foreach (var r in rows)
            {
                r.TotalBuyinQuantity = bought.Where(b => b.OrderNo == r.OrderNo).Sum(b => b.Quantity);
                r.ReturnedQuantity = returned.Where(b => b.BuyinOrderNo == r.OrderNo).Sum(b => b.Quantity);
            }
            if (input.OnlyUnreturned)
            {
                rows = rows.Where(r => r.RemainingQuantity > 0).ToList();
                // total is reset to the filtered count so the pager matches the shortened list.
                total = rows.Count;
                var pager = input.PagerInfo;
                // Pages are 1-based and are applied only when both index and size are positive.
                // Example: index 2 with size 20 skips 20 rows and takes the next 20.
                if (pager != null && pager.PageIndex > 0 && pager.PageSize > 0) rows = rows.Skip((pager.PageIndex - 1) * pager.PageSize).Take(pager.PageSize).ToList();
            }
            return new PageList<BuyinReturnableMainDto>(rows, input) { TotalCount = total };
        }

        /// <summary>Lines of one purchase-in with the quantity already on returns (matched by SourceBuyinListId) that are not rejected.</summary>
        public List<BuyinReturnableDetailDto> GetReturnableDetailsByOrderNo(GetReturnableBuyinDetailParam input)
        {
            var rows = DetailQuery(new GetBuyinDetailListParam { TenantId = input.TenantId, OrderNo = input.BuyinOrderNo }, out _).ToList<BuyinReturnableDetailDto>();
            // Return lines store the source line id as a string, so ids are compared in their
            // Guid.ToString() form, lowercase with hyphens.
            var ids = rows.Select(r => r.Id.ToString()).ToList();
            // Saving keeps buy-in line ids stable (see Line), so these links stay valid across
            // re-saves.
            var returned = ReturnedQuery(input).Where((l, m) => ids.Contains(l.SourceBuyinListId)).ToList((l, m) => new { l.SourceBuyinListId, l.Quantity });
            foreach (var r in rows) r.ReturnedQuantity = returned.Where(x => x.SourceBuyinListId == r.Id.ToString()).Sum(x => x.Quantity);
            return rows;
        }

        /// <summary>
        /// One row per goods bought in (approved) within the period, optionally of one goods type:
        /// times bought, first/latest/min/max price, suppliers, quantity and amount.
        /// </summary>
        public List<PurchasePriceTrendGoodsItemDto> GetPriceTrendGoodsList(GetPurchasePriceTrendGoodsListParam input)
        {
            // The keyword is trimmed and matched in memory after ApprovedLines, against the goods
            // code or name; a missing name counts as empty.
            var kw = input.Keyword?.Trim();
            return ApprovedLines(input, input.StartTime, input.EndTime, null)
                .Where(x => (input.GoodType == GoodsType.All || x.GoodType == input.GoodType)
                    && (string.IsNullOrEmpty(kw) || x.GoodCode.Contains(kw) || (x.GoodName ?? "").Contains(kw)))
                .GroupBy(x => x.GoodCode)
                .Select(g =>
                {
                    // Every group has at least one line, so byTime[0] and byTime[^1] always exist;
                    // the descriptive goods fields come from the latest line.
                    var byTime = g.OrderBy(x => x.OrderTime).ToList();
                    var (first, last) = (byTime[0], byTime[^1]);
                    // PurchaseTimes counts distinct orders, not lines, so two lines of the same
                    // goods in one order count once.
                    return new PurchasePriceTrendGoodsItemDto
                    {
                        GoodCode = g.Key, GoodName = last.GoodName, Spec = last.Spec, Factory = last.Factory, DoCode = last.DoCode, Unit = last.Unit, GoodType = last.GoodType,
                        PurchaseTimes = g.Select(x => x.OrderNo).Distinct().Count(), LatestPrice = last.Price, FirstPrice = first.Price,
                        MinPrice = g.Min(x => x.Price), MaxPrice = g.Max(x => x.Price), LatestBuyinTime = last.OrderTime,
                        SupplierCount = g.Select(x => x.SupplierId).Distinct().Count(), TotalQuantity = g.Sum(x => x.Quantity), TotalAmount = g.Sum(x => x.TotalAmt)
                    };
                })
                .OrderByDescending(x => x.LatestBuyinTime).ToList();
        }

        /// <summary>Every approved purchase-in line of one goods in the period, oldest first.</summary>
        public List<PurchasePriceTrendDetailDto> GetPriceTrendDetails(GetPurchasePriceTrendDetailsParam input)
        {
            // An empty GoodCode drops the goods filter and returns the lines of every goods.
            return ApprovedLines(input, input.StartTime, input.EndTime, input.GoodCode).OrderBy(x => x.OrderTime)
                .Select(x => new PurchasePriceTrendDetailDto
                {
                    Id = x.Id, GoodCode = x.GoodCode, Price = x.Price, Quantity = x.Quantity, TotalAmt = x.TotalAmt, BatchNo = x.BatchNo, IsChaiLing = x.IsChaiLing,
                    TradingUnit = x.TradingUnit, BuyinTime = x.OrderTime, OrderNo = x.OrderNo, SupplierId = x.SupplierId, SupplierName = x.SupplierName,
                    PurchaserName = x.PurchaserName, AuditorName = x.AuditorName
                }).ToList();
        }

        /// <summary>Goods bought in (approved) within the period from any supplier, with supplier count and price range.</summary>
        public List<SupplierCompareGoodSummaryDto> GetSupplierCompareGoodSummaryList(string tenantId, DateTime startTime, DateTime endTime, GoodsType goodType)
        {
            // Goods delivered by the most suppliers come first, then those with the latest buy-in,
            // so items with several suppliers to compare lead the list.
            return ApprovedLines(new BaseParam { TenantId = tenantId }, startTime, endTime, null)
                .Where(x => goodType == GoodsType.All || x.GoodType == goodType)
                .GroupBy(x => x.GoodCode)
                .Select(g =>
                {
                    // OrderBy is stable, so among lines with the same latest time the one listed
                    // last is used.
                    var last = g.OrderBy(x => x.OrderTime).Last();
                    return new SupplierCompareGoodSummaryDto
                    {
                        GoodCode = g.Key, GoodName = last.GoodName, Spec = last.Spec, Unit = last.Unit, Factory = last.Factory, GoodType = last.GoodType,
                        SupplierCount = g.Select(x => x.SupplierId).Distinct().Count(), OrderCount = g.Select(x => x.OrderNo).Distinct().Count(),
                        LatestPrice = last.Price, LatestOrderTime = last.OrderTime, MinPrice = g.Min(x => x.Price), MaxPrice = g.Max(x => x.Price)
                    };
                })
                .OrderByDescending(x => x.SupplierCount).ThenByDescending(x => x.LatestOrderTime).ToList();
        }

        /// <summary>
        /// One row per supplier of the goods, cheapest average price first. StabilityScore is
        /// 100 minus the price spread in percent of the average, kept within 0..100.
        /// </summary>
        public List<SupplierCompareDetailDto> GetSupplierCompareDetail(string tenantId, DateTime startTime, DateTime endTime, string goodCode)
        {
            return ApprovedLines(new BaseParam { TenantId = tenantId }, startTime, endTime, goodCode)
                .GroupBy(x => x.SupplierId)
                .Select(g =>
                {
                    var last = g.OrderBy(x => x.OrderTime).Last();
                    var qty = g.Sum(x => x.Quantity);
                    // The average is weighted by quantity and falls back to the plain mean of
                    // prices when the quantities sum to 0. Example: 10 at 2.00 and 30 at 2.40 give
                    // (20 + 72) / 40 = 2.30.
                    var avg = qty == 0 ? g.Average(x => x.Price) : g.Sum(x => x.Price * x.Quantity) / qty;
                    var (min, max) = (g.Min(x => x.Price), g.Max(x => x.Price));
                    // For that example the spread of 0.40 is 17.39% of 2.30, so 100 - 17.39 rounds
                    // to a score of 83. A spread larger than the average clamps to 0, and a zero
                    // average scores 100 so no division by zero occurs. Rows are sorted by the
                    // average after it is rounded to four places.
                    return new SupplierCompareDetailDto
                    {
                        SupplierId = g.Key, SupplierName = last.SupplierName, GoodCode = last.GoodCode, GoodName = last.GoodName, Spec = last.Spec, Factory = last.Factory,
                        OrderCount = g.Select(x => x.OrderNo).Distinct().Count(), TotalQty = qty, LatestPrice = last.Price, LatestOrderTime = last.OrderTime,
                        MinPrice = min, MaxPrice = max, AvgPrice = Math.Round(avg, 4),
                        StabilityScore = avg == 0 ? 100 : (int)Math.Clamp(Math.Round(100 - (max - min) / avg * 100), 0, 100)
                    };
                })
                .OrderBy(x => x.AvgPrice).ToList();
        }

        private async Task SaveCoreAsync(CreateBuyinParam input)
        {
            // Main and details are both required, but an empty details list is allowed and saves
            // an order without lines.
            if (input?.Info?.Main == null || input.Info.Details == null) throw new ArgumentNullException(nameof(input), "无效的参数信息");
            var main = input.Info.Main.Adapt<TradeBuyinMainEntity>();
            if (string.IsNullOrWhiteSpace(main.OrderNo)) throw new Exception("入库单缺少订单编号");
            // The stored row decides two things: an approved order is locked, and its audit status
            // carries over, so a save never changes it. A new order starts as Pending.
            var stored = await FirstAsync(it => it.TenantId == input.TenantId && it.OrderNo == main.OrderNo);
            if (stored != null && stored.AuditStatus == AuditStatus.Approved)
                throw new Exception("入库单已审核入账，不允许调整。单号：" + main.OrderNo);
            Stamp(main, input);
            main.OrderType = OrderType.Buyin;
            main.AuditStatus = stored?.AuditStatus ?? AuditStatus.Pending;
            // A missing order time defaults to now and is written back to the DTO so the caller
            // sees the stored value.
            if (main.OrderTime == default) main.OrderTime = DateTime.Now;
            input.Info.Main.OrderTime = main.OrderTime;
            var details = input.Info.Details.Select(d => Line<TradeBuyinListEntity>(d, main.OrderNo, input)).ToList();
            // Line ids are written back by position, so the DTO lines match the rows inserted
            // below.
            for (var i = 0; i < details.Count; i++) input.Info.Details[i].Id = details[i].Id;

            // The existing lines and main are deleted and then inserted anew, which is how an
            // update happens. Matching the main by Id as well also clears a row with the same key
            // stored under another order number before the insert.
            await ListRepo.DeleteAsync(it => it.TenantId == input.TenantId && it.OrderNo == main.OrderNo);
            await DeleteAsync(it => it.TenantId == input.TenantId && (it.OrderNo == main.OrderNo || it.Id == main.Id));
            await InsertAsync(main);
            if (details.Count > 0) await ListRepo.InsertRangeAsync(details);
            // The explicit cast throws InvalidCastException if the active FreeSql unit of work is
            // not an IRepositoryUnitOfWork.
            SetSourceBillOrderNo((IRepositoryUnitOfWork)Uow.FreeSqlUnitOfWork, input, main);
            input.Info.Main.Id = main.Id;
        }

        private void AuditCore(CreateBuyinParam input, AuditStatus auditStatus)
        {
            var orderNo = input?.Info?.Main?.OrderNo ?? throw new ArgumentNullException(nameof(input), "输入参数无效！");
            // The stored row is reloaded by tenant and order number, and its status, not the
            // DTO's, decides whether auditing is allowed.
            var stored = Orm.Select<TradeBuyinMainEntity>().UseTenant(input).Where(it => it.OrderNo == orderNo).ToOne()
                ?? throw new Exception($"无效的单据编号 {orderNo}！");
            if (stored.AuditStatus == AuditStatus.Approved)
                throw new Exception("入库单已审核入账，不允许重复审核或反审核。单号：" + orderNo);
            var uow = Uow.FreeSqlUnitOfWork;
            var order = input.Info.Main.Adapt<TradeBuyinMainEntity>();
            order.OrderType = OrderType.Buyin;
            AuditRepo.Audit(uow, input, order, auditStatus);
            // Any status other than Approved stops after the audit record: no stock is posted and
            // input.Info keeps its old status.
            if (auditStatus != AuditStatus.Approved) return;
            // The stored main is marked approved in memory before it is passed as each line's
            // main, so the batch record sees the new status.
            stored.AuditStatus = auditStatus;
            // Lines are read from the table, not from the DTO, in Index order. Each one posts with
            // OrderType.BuyIn, which is a different member from the Buyin type set on the order.
            foreach (var line in Orm.Select<TradeBuyinListEntity>().UseTenant(input).Where(it => it.OrderNo == orderNo).OrderBy(it => it.Index).ToList())
            {
                BatchRepo.CreateGoodsBatchRecord(uow, input, stored, line, OrderType.BuyIn, auditStatus);
            }
            input.Info.Main.AuditStatus = auditStatus;
        }

        /// <summary>A line of this order built from a purchase-in line (supplier defaults to the order's).</summary>
        private T Line<T>(BuyinListDto d, string orderNo, CreateBuyinParam input) where T : Models.Entites.Base.BaseEntity, Models.Common.Interfaces.ITradeGoodsBatchDetail, new()
        {
            // Adapt copies the matching fields; the id, stamp, order number, quantity, supplier
            // and index are then set explicitly.
            var e = d.Adapt<T>();
            // A buy-in line keeps its DTO id when it has one, so re-saves keep the line ids that
            // return lines point to through SourceBuyinListId. Purchase and takeover copies always
            // get new ids.
            e.Id = typeof(T) == typeof(TradeBuyinListEntity) && d.Id != Guid.Empty ? d.Id : Guid.NewGuid();
            Stamp(e, input);
            e.OrderNo = orderNo;
            e.Quantity = d.Quantity;
            if (string.IsNullOrEmpty(e.SupplierId)) e.SupplierId = input.Info.Main.SupplierId;
            // Index is the 1-based position in input.Info.Details found with IndexOf, so the third
            // detail gets 3.
            e.Index = input.Info.Details.IndexOf(d) + 1;
            return e;
        }

        private ISelect<TradeRtnoutListEntity, TradeRtnoutMainEntity> ReturnedQuery(BaseParam input)
        {
            // Only rejected or deleted returns are excluded. The join also matches on tenant, so
            // equal order numbers from other tenants are not mixed in.
            return Orm.Select<TradeRtnoutListEntity>().UseTenant(input)
                .From<TradeRtnoutMainEntity>()
                .InnerJoin((l, m) => l.OrderNo == m.OrderNo && l.TenantId == m.TenantId)
                .Where((l, m) => m.AuditStatus != AuditStatus.Rejected && m.IsDeleted == false);
        }

        private List<BuyinLine> ApprovedLines(BaseParam input, DateTime? start, DateTime? end, string goodCode)
        {
            // The start is inclusive and the end exclusive here, unlike MainQuery and DetailQuery,
            // which include the end time. Goods and supplier are left-joined, so their text fields
            // are null when no row matches. The supplier join compares the order's string
            // SupplierId with the string form of the supplier's Guid.
            return Orm.Select<TradeBuyinListEntity>().UseTenant(input)
                .From<TradeBuyinMainEntity, GoodsBaseinfoEntity, SupplierEntity>()
                .InnerJoin((d, m, g, s) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .LeftJoin((d, m, g, s) => d.GoodCode == g.GoodCode && d.TenantId == g.TenantId)
                .LeftJoin((d, m, g, s) => m.SupplierId == s.Id.ToString())
                .Where((d, m, g, s) => m.AuditStatus == AuditStatus.Approved)
                .WhereIf(start != null, (d, m, g, s) => m.OrderTime >= start)
                .WhereIf(end != null, (d, m, g, s) => m.OrderTime < end)
                .WhereIf(!string.IsNullOrEmpty(goodCode), (d, m, g, s) => d.GoodCode == goodCode)
                .ToList((d, m, g, s) => new BuyinLine
                {
                    Id = d.Id, OrderNo = d.OrderNo, OrderTime = m.OrderTime, GoodCode = d.GoodCode, BatchNo = d.BatchNo, IsChaiLing = d.IsChaiLing, TradingUnit = d.TradingUnit,
                    Price = d.Price, Quantity = d.Quantity, TotalAmt = d.TotalAmt, SupplierId = m.SupplierId, SupplierName = s.SupplierName,
                    PurchaserName = m.PurchaserName, AuditorName = m.AuditorName,
                    GoodName = g.GoodName, Spec = g.Spec, Factory = g.Factory, DoCode = g.DoCode, Unit = g.Unit, GoodType = g.GoodType
                });
        }

        /// <summary>An approved purchase-in line with its order, goods and supplier, for the price reports.</summary>
        private sealed class BuyinLine
        {
            public Guid Id { get; set; }
            public string OrderNo { get; set; }
            public DateTime OrderTime { get; set; }
            public string GoodCode { get; set; }
            public string BatchNo { get; set; }
            public bool IsChaiLing { get; set; }
            public string TradingUnit { get; set; }
            public decimal Price { get; set; }
            public int Quantity { get; set; }
            public decimal TotalAmt { get; set; }
            public string SupplierId { get; set; }
            /// <summary>
            /// Null when the supplier row is missing from the left join.
            /// </summary>
            public string SupplierName { get; set; }
            public string PurchaserName { get; set; }
            public string AuditorName { get; set; }
            /// <summary>
            /// The goods fields from here down come from the left-joined goods row; they are null,
            /// or the default for GoodType, when that row is missing.
            /// </summary>
            public string GoodName { get; set; }
            public string Spec { get; set; }
            public string Factory { get; set; }
            public string DoCode { get; set; }
            public string Unit { get; set; }
            public GoodsType GoodType { get; set; }
        }

        /// <summary>
        /// OrderNo and Keyword match as substrings here, whereas DetailQuery requires an exact
        /// OrderNo; the time bounds are inclusive.
        /// </summary>
        private ISelect<TradeBuyinMainEntity, SupplierEntity> MainQuery(GetBuyinMainListParam input, out long total)
        {
            // The filters apply to the main table only. The supplier is left-joined by the string
            // form of its Guid, and total is taken at UsePage before the default newest-first
            // order is attached.
            return Orm.Select<TradeBuyinMainEntity>().UseTenant(input)
                .WhereIf(input.StartTime != null, it => it.OrderTime >= input.StartTime)
                .WhereIf(input.EndTime != null, it => it.OrderTime <= input.EndTime)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), it => it.OrderNo.Contains(input.OrderNo))
                .WhereIf(!string.IsNullOrWhiteSpace(input.SupplierId), it => it.SupplierId == input.SupplierId)
                .WhereIf(input.AuditStatus != AuditStatus.All, it => it.AuditStatus == input.AuditStatus)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), it => it.OrderNo.Contains(input.Keyword) || it.Remark.Contains(input.Keyword))
                .From<SupplierEntity>()
                .LeftJoin((m, s) => m.SupplierId == s.Id.ToString())
                .UsePage(input, out total)
                .UseOrderByDescendingDefault(it => it.t1.OrderTime);
        }

        private ISelect<TradeBuyinListEntity, TradeBuyinMainEntity, GoodsBaseinfoEntity> DetailQuery(GetBuyinDetailListParam input, out long total)
        {
            // The keyword is trimmed and matched against the line's goods code, its batch number
            // and the joined goods name.
            var kw = input.Keyword?.Trim();
            // Rows come newest order first, and in line Index order within each order.
            return Orm.Select<TradeBuyinListEntity>().UseTenant(input)
                .From<TradeBuyinMainEntity, GoodsBaseinfoEntity>()
                .InnerJoin((d, m, g) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .LeftJoin((d, m, g) => d.GoodCode == g.GoodCode && d.TenantId == g.TenantId)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), (d, m, g) => d.OrderNo == input.OrderNo)
                .WhereIf(!string.IsNullOrWhiteSpace(input.SupplierId), (d, m, g) => m.SupplierId == input.SupplierId)
                .WhereIf(input.AuditStatus != AuditStatus.All, (d, m, g) => m.AuditStatus == input.AuditStatus)
                .WhereIf(input.StartTime != null, (d, m, g) => m.OrderTime >= input.StartTime)
                .WhereIf(input.EndTime != null, (d, m, g) => m.OrderTime <= input.EndTime)
                .WhereIf(!string.IsNullOrWhiteSpace(kw), (d, m, g) => d.GoodCode.Contains(kw) || g.GoodName.Contains(kw) || d.BatchNo.Contains(kw))
                .UsePage(input, out total)
                .OrderByDescending((d, m, g) => m.OrderTime).ThenBy((d, m, g) => d.Index);
        }
    }
}
