/*
 * Manages requests for quotation, each made of a main row, numbered lines and supplier quotes.
 * Saving goes through RfqRepository, and status moves go through SetStatusAsync. Selecting a quote
 * copies its supplier and unit price onto a line and marks the request Selected. Generation groups
 * the lines by chosen supplier, saves one purchase order per group through TradePurchaseDal, and
 * then marks the request Converted. A Converted request refuses saves, status changes and
 * generation. A Cancelled request refuses saves and generation but can still be issued again,
 * because SetStatusAsync checks only for Converted.
 */
using FreeSql;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.InputParams;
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
    /// 询价单（主表 + 明细 + 供应商报价）：草稿 → 已发出 → 已选定供应商 → 生成采购订单（每个选定供应商一张）。
    /// </summary>
    public class TradeRfqDal : BaseDal<TradeRfqMainEntity>
    {
        /// <summary>
        /// The same repository instance the base receives; its typed methods save the main row,
        /// lines and quotes.
        /// </summary>
        private readonly RfqRepository OrderRepo;
        private readonly IJalvanorUnitOfWork Uow;
        /// <summary>
        /// Used by generation to save each purchase order inside this class's transaction.
        /// </summary>
        private readonly TradePurchaseDal PurchaseDal;

        /// <summary>
        /// repo is not null-checked here, unlike the other two dependencies.
        /// </summary>
        public TradeRfqDal(RfqRepository repo, IJalvanorUnitOfWork uow, TradePurchaseDal purchaseDal) : base(repo)
        {
            OrderRepo = repo;
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            PurchaseDal = purchaseDal ?? throw new ArgumentNullException(nameof(purchaseDal));
        }

        /// <summary>
        /// Inserts on the first save and updates afterwards; lines are synced by Id and the quotes
        /// replaced. A request already turned into purchase orders, or cancelled, cannot be changed.
        /// </summary>
        public RfqInfoDto SaveRfq(CreateRfqParam input)
        {
            // A null input, Info or Main throws; null Details or Quotes are treated as empty
            // lists.
            if (input?.Info?.Main == null) throw new ArgumentNullException(nameof(input), "无效的参数信息");
            var main = input.Info.Main.Adapt<TradeRfqMainEntity>();
            if (string.IsNullOrWhiteSpace(main.OrderNo)) throw new Exception("询价单缺少订单编号");
            // The stored row is found by number within the caller's tenant, so the status guard
            // applies even when the DTO's Id differs.
            var stored = Orm.Select<TradeRfqMainEntity>().UseTenant(input).Where(it => it.OrderNo == main.OrderNo).ToOne();
            if (stored != null && (stored.RfqStatus == RfqStatus.Converted || stored.RfqStatus == RfqStatus.Cancelled))
                throw new Exception("询价单已生成采购订单或已取消，不允许修改。单号：" + main.OrderNo);
            // Tenant and OrderType are always overwritten, so the DTO cannot move the request to
            // another tenant or type.
            main.TenantId = input.TenantId;
            main.OrderType = OrderType.XJ;
            if (main.Id == Guid.Empty) main.Id = Guid.NewGuid();
            // An existing creator is kept, and only an empty creator is taken from the caller.
            if (string.IsNullOrEmpty(main.CreatorId)) (main.CreatorId, main.CreatorName) = (input.CreatorId, input.CreatorName);
            if (main.CreationTime == default) main.CreationTime = DateTime.Now;
            if (main.OrderTime == default) main.OrderTime = DateTime.Now;
            // Lines are renumbered from 1 in list order and bound to this tenant and number.
            var details = (input.Info.Details ?? new List<RfqListDto>()).Select((d, i) =>
            {
                var e = d.Adapt<TradeRfqListEntity>();
                if (e.Id == Guid.Empty) e.Id = Guid.NewGuid();
                (e.TenantId, e.OrderNo, e.Index) = (input.TenantId, main.OrderNo, i + 1);
                if (e.CreationTime == default) e.CreationTime = DateTime.Now;
                return e;
            }).ToList();
            // Quotes get the tenant and number but no Index.
            var quotes = (input.Info.Quotes ?? new List<RfqQuoteDto>()).Select(q =>
            {
                var e = q.Adapt<TradeRfqQuoteEntity>();
                if (e.Id == Guid.Empty) e.Id = Guid.NewGuid();
                (e.TenantId, e.OrderNo) = (input.TenantId, main.OrderNo);
                if (e.CreationTime == default) e.CreationTime = DateTime.Now;
                return e;
            }).ToList();
            // Main row, lines and quotes are written in one transaction, and the call blocks until
            // it ends.
            InTransactionAsync(Uow, async () =>
            {
                await OrderRepo.SaveMainAsync(input, main);
                await OrderRepo.SyncDetailsAsync(input, main.OrderNo, details);
                await OrderRepo.SyncQuotesAsync(input, main.OrderNo, quotes);
            }).GetAwaiter().GetResult();
            // Only the main Id is copied back. Ids generated for lines or quotes stay on the
            // entities, not on the returned DTOs.
            input.Info.Main.Id = main.Id;
            return input.Info;
        }

        /// <summary>The request with its lines (goods data filled in) and quotes; null when the tenant has no such number.</summary>
        public RfqInfoDto GetRfqInfo(BaseParam input, string orderNo)
        {
            // The main row is projected straight to the DTO; a missing number returns null before
            // any other query runs.
            var main = Orm.Select<TradeRfqMainEntity>().UseTenant(input).Where(it => it.OrderNo == orderNo).ToOne<RfqMainDto>();
            if (main == null) return null;
            // The goods join is a left join, so lines keep their place even without goods data,
            // ordered by Index.
            var details = Orm.Select<TradeRfqListEntity>().UseTenant(input).Where(d => d.OrderNo == orderNo)
                .From<GoodsBaseinfoEntity>()
                .LeftJoin((d, g) => d.GoodCode == g.GoodCode && d.TenantId == g.TenantId)
                .OrderBy((d, g) => d.Index)
                .ToList<RfqListDto>();
            // Quotes are filtered by an explicit tenant comparison and come back in no set order.
            var quotes = Orm.Select<TradeRfqQuoteEntity>().Where(q => q.TenantId == input.TenantId && q.OrderNo == orderNo).ToList<RfqQuoteDto>();
            return new RfqInfoDto { Main = main, Details = details, Quotes = quotes };
        }

        /// <summary>Requests newest first; the order number matches by Contains; a null RfqStatus means every status.</summary>
        public PageList<RfqMainDto> GetRfqMainList(GetRfqMainParam input)
        {
            // RfqStatus is nullable in the parameter, and a null value means no status filter.
            var rows = Orm.Select<TradeRfqMainEntity>().UseTenant(input)
                .WhereIf(input.StartTime != null, it => it.OrderTime >= input.StartTime)
                .WhereIf(input.EndTime != null, it => it.OrderTime <= input.EndTime)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), it => it.OrderNo.Contains(input.OrderNo))
                .WhereIf(!string.IsNullOrWhiteSpace(input.ApplicantId), it => it.ApplicantId == input.ApplicantId)
                .WhereIf(input.RfqStatus != null, it => it.RfqStatus == input.RfqStatus)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), it => it.OrderNo.Contains(input.Keyword) || it.Remark.Contains(input.Keyword))
                .UsePage(input, out var total)
                .UseOrderByDescendingDefault(it => it.OrderTime)
                .ToList<RfqMainDto>();
            return new PageList<RfqMainDto>(rows, input) { TotalCount = total };
        }

        /// <summary>（重新）发出询价：状态改为已发出。</summary>
        public Task IssueRfqAsync(BaseParam input, string orderNo) => SetStatusAsync(input, orderNo, RfqStatus.Issued);

        /// <summary>取消询价。</summary>
        public Task CancelRfqAsync(BaseParam input, string orderNo) => SetStatusAsync(input, orderNo, RfqStatus.Cancelled);

        /// <summary>
        /// Each selection makes the quote the line's choice: the line takes the quote's supplier
        /// and unit price. The request becomes Selected.
        /// </summary>
        public async Task SelectSupplierAsync(SelectSupplierParam input)
        {
            // The transaction is awaited, so an exception from SetStatusAsync, such as on a
            // Converted request, reaches the caller.
            await InTransactionAsync(Uow, async () =>
            {
                // A set, so each request is updated once however many of its lines are selected.
                var orderNos = new HashSet<string>();
                foreach (var sel in input.Selections ?? new List<RfqSupplierSelection>())
                {
                    // The quote is looked up by its Id as a string within the caller's tenant.
                    var quote = Orm.Select<TradeRfqQuoteEntity>().Where(q => q.TenantId == input.TenantId && q.Id.ToString() == sel.QuoteId).ToOne();
                    // An unknown quote or a selection without a line Id is skipped without error.
                    if (quote == null || string.IsNullOrEmpty(sel.DetailId)) continue;
                    // The line's choice, supplier and price are overwritten with the quote's
                    // values; the line is matched by Id within the tenant.
                    Orm.Update<TradeRfqListEntity>().UseTenant(input)
                        .Set(d => d.SelectedQuoteId, sel.QuoteId)
                        .Set(d => d.SupplierId, quote.SupplierId)
                        .Set(d => d.Price, quote.UnitPrice)
                        .Where(d => d.Id.ToString() == sel.DetailId)
                        .ExecuteAffrows();
                    // The request number comes from the quote, so selections may span several
                    // requests.
                    orderNos.Add(quote.OrderNo);
                }
                // input.OrderNo is marked Selected even when no selection applied.
                if (!string.IsNullOrEmpty(input.OrderNo)) orderNos.Add(input.OrderNo);
                foreach (var orderNo in orderNos) await SetStatusAsync(input, orderNo, RfqStatus.Selected);
            });
        }

        /// <summary>
        /// One unaudited purchase order per supplier chosen on the lines (lines without a choice
        /// are left out); the request becomes Converted and keeps the numbers, comma separated.
        /// Returns the first purchase order number, or null when no line has a supplier.
        /// </summary>
        public async Task<string> GeneratePoFromRfqAsync(GeneratePoFromRfqParam input)
        {
            // The same loader as the detail view, so the lines carry the Price and SupplierId set
            // during selection.
            var info = GetRfqInfo(input, input.OrderNo) ?? throw new Exception("询价单不存在：" + input.OrderNo);
            if (info.Main.RfqStatus == RfqStatus.Converted || info.Main.RfqStatus == RfqStatus.Cancelled)
                throw new Exception("询价单已生成采购订单或已取消。单号：" + input.OrderNo);
            var poNos = new List<string>();
            await InTransactionAsync(Uow, async () =>
            {
                // Lines are grouped by supplier. For lines A(S1), B(S2), C(S1) and D(none), two
                // orders are made: S1 with A and C, S2 with B. D is left out.
                foreach (var group in info.Details.Where(d => !string.IsNullOrEmpty(d.SupplierId)).GroupBy(d => d.SupplierId))
                {
                    // Each order gets a fresh number from CreateOrderNo and starts Pending;
                    // ExtractSourceOrder and Remark point back to the request.
                    var main = new PurchaseMainDto
                    {
                        Id = Guid.NewGuid(), TenantId = input.TenantId, OrderType = OrderType.Purchase, OrderTime = DateTime.Now, SupplierId = group.Key,
                        OrderNo = CreateOrderNo(new CreateOrdernoParam { TenantId = input.TenantId, OrderType = OrderType.Purchase }),
                        PurchaserId = info.Main.ApplicantId, ExtractSourceOrder = info.Main.OrderNo, Remark = "询价单 " + info.Main.OrderNo,
                        AuditStatus = AuditStatus.Pending
                    };
                    // Line total is Price times RequestQuantity, for example 12.5 × 4 = 50. The
                    // trading unit falls back to Unit when empty.
                    var details = group.Select(d => new PurchaseListDto
                    {
                        GoodCode = d.GoodCode, PurchaseQuantity = d.RequestQuantity, Price = d.Price, TotalAmt = d.Price * d.RequestQuantity,
                        TradingUnit = string.IsNullOrEmpty(d.TradingUnit) ? d.Unit : d.TradingUnit, SupplierId = group.Key, IsChaiLing = d.IsChaiLing
                    }).ToList();
                    // The header total is the sum of the line totals, for example 50 + 30 = 80.
                    main.TotalAmt = details.Sum(d => d.TotalAmt);
                    await PurchaseDal.SavePurchaseOrderAsync(new CreatePurchaseParam { TenantId = input.TenantId, CreatorId = input.CreatorId, CreatorName = input.CreatorName, Info = new PurchaseInfoDto { Main = main, Details = details } });
                    poNos.Add(main.OrderNo);
                }
                // With no supplier chosen on any line, the status stays as it is and the method
                // returns null.
                if (poNos.Count == 0) return;
                // The numbers are stored comma-joined in group order, for example "P1,P2".
                Orm.Update<TradeRfqMainEntity>().UseTenant(input)
                    .Set(it => it.RfqStatus, RfqStatus.Converted)
                    .Set(it => it.GeneratedPoOrderNo, string.Join(",", poNos))
                    .Where(it => it.OrderNo == input.OrderNo)
                    .ExecuteAffrows();
            });
            // The first generated number, or null when none was made.
            return poNos.FirstOrDefault();
        }

        /// <summary>
        /// The request is loaded within the tenant; a missing number throws. Converted is final,
        /// while every other status, Cancelled included, may move to the status given.
        /// </summary>
        private async Task SetStatusAsync(BaseParam input, string orderNo, RfqStatus status)
        {
            var main = await FirstAsync(it => it.TenantId == input.TenantId && it.OrderNo == orderNo) ?? throw new Exception("询价单不存在：" + orderNo);
            if (main.RfqStatus == RfqStatus.Converted) throw new Exception("询价单已生成采购订单。单号：" + orderNo);
            Orm.Update<TradeRfqMainEntity>().UseTenant(input).Set(it => it.RfqStatus, status).Where(it => it.OrderNo == orderNo).ExecuteAffrows();
        }
    }
}
