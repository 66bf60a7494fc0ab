/*
 * Keeps purchase returns to suppliers as a main row, numbered lines and per-line trace codes, all
 * under OrderType.Allin. Saving replaces all three in one transaction and keeps the audit status
 * already stored. Auditing writes the audit log, sets the trace codes' audit status and, on
 * approval, records a SaleReject batch movement for each stored line. An approved return cannot be
 * saved, audited again or deleted. The lists, the analysis and the drill-down share LineQuery's
 * joins and filters; the analysis and drill-down load their rows and do the grouping and ordering
 * in memory.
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
    /// 采购退货（退供应商）单（主表 + 明细 + 追溯码）。审核通过时每行经 <see cref="IGoodsBatchRepositoryService"/>
    /// 按 SaleReject（退出）扣减批次库存，退出数量大于批次库存时整单失败。
    /// </summary>
    public class TradeRtnoutDal : BaseDal<TradeRtnoutMainEntity>
    {
        private readonly IRepositoryBase<TradeRtnoutListEntity> ListRepo;
        private readonly IJalvanorUnitOfWork Uow;
        /// <summary>
        /// Records the stock movement for each line when a return is approved.
        /// </summary>
        private readonly IGoodsBatchRepositoryService BatchRepo;
        private readonly IAuditLogRepository AuditRepo;
        /// <summary>
        /// Stores, deletes and re-statuses the trace codes bound to a return by number and Allin
        /// type.
        /// </summary>
        private readonly IMoncodeRepositoryService MoncodeRepoService;

        /// <summary>
        /// Every dependency except the main repository, which goes to the base, throws
        /// ArgumentNullException when null.
        /// </summary>
        public TradeRtnoutDal(IRepositoryBase<TradeRtnoutMainEntity> repo, IRepositoryBase<TradeRtnoutListEntity> listRepo, IJalvanorUnitOfWork uow,
            IGoodsBatchRepositoryService batchRepo, IAuditLogRepository auditRepo, IMoncodeRepositoryService moncodeRepoService) : base(repo)
        {
            ListRepo = listRepo ?? throw new ArgumentNullException(nameof(listRepo));
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            BatchRepo = batchRepo ?? throw new ArgumentNullException(nameof(batchRepo));
            AuditRepo = auditRepo ?? throw new ArgumentNullException(nameof(auditRepo));
            MoncodeRepoService = moncodeRepoService ?? throw new ArgumentNullException(nameof(moncodeRepoService));
        }

        /// <summary>
        /// Inserts or replaces the main row, replaces the lines and the lines' trace codes. An
        /// approved return cannot be changed.
        /// </summary>
        public async Task<RtnoutInfoDto> SaveRtnoutOrder(CreateRtnoutParam input)
        {
            // Unlike Main, Details must not be null here, though an empty list is accepted.
            if (input?.Info?.Main == null || input.Info.Details == null) throw new ArgumentNullException(nameof(input), "无效的参数信息");
            var main = input.Info.Main.Adapt<TradeRtnoutMainEntity>();
            if (string.IsNullOrWhiteSpace(main.OrderNo)) throw new Exception("退货单缺少订单编号");
            // The lookup is by tenant and number, so an approved number is refused even under a
            // new Id.
            var stored = await FirstAsync(it => it.TenantId == input.TenantId && it.OrderNo == main.OrderNo);
            if (stored != null && stored.AuditStatus == AuditStatus.Approved)
                throw new Exception("退货单已审核出库，不允许调整。单号：" + main.OrderNo);
            Stamp(main, input);
            // The type is forced to Allin so that the trace codes, the audit and the deletion all
            // find this order by the same type.
            main.OrderType = OrderType.Allin;
            // The caller's status is ignored: a resave keeps the stored status, and a new return
            // starts Pending. Approved cannot reach this point.
            var auditStatus = stored?.AuditStatus ?? AuditStatus.Pending;
            main.AuditStatus = auditStatus;
            if (main.OrderTime == default) main.OrderTime = DateTime.Now;
            var details = new List<TradeRtnoutListEntity>();
            var moncodes = new List<TradeMoncodeEntity>();
            foreach (var d in input.Info.Details)
            {
                var e = d.Adapt<TradeRtnoutListEntity>();
                if (e.Id == Guid.Empty) e.Id = Guid.NewGuid();
                // The generated Id is written back to the caller's line so that the returned lines
                // match the ListId their trace codes refer to.
                d.Id = e.Id;
                Stamp(e, input);
                e.OrderNo = main.OrderNo;
                // A line without its own supplier takes the main row's supplier.
                if (string.IsNullOrEmpty(e.SupplierId)) e.SupplierId = main.SupplierId;
                // Index follows insertion order: the third line becomes 3.
                e.Index = details.Count + 1;
                details.Add(e);
                // The caller's trace code objects are changed in place. Order fields come from the
                // main row; goods, batch, split flag and audit status come from the line.
                foreach (var m in d.MonCodeList ?? new List<TradeMoncodeEntity>())
                {
                    if (m.Id == Guid.Empty) m.Id = Guid.NewGuid();
                    (m.TenantId, m.OrderNo, m.OrderTime, m.OrderType, m.ListId) = (input.TenantId, main.OrderNo, main.OrderTime, OrderType.Allin, e.Id.ToString());
                    (m.GoodCode, m.BatchNo, m.IsChaiLing, m.AuditStatus) = (e.GoodCode, e.BatchNo, e.IsChaiLing, auditStatus);
                    if (m.CreationTime == default) m.CreationTime = DateTime.Now;
                    moncodes.Add(m);
                }
            }
            // Lines and the main row are removed, the main row by number or Id, and then
            // reinserted. The trace codes are saved last on the same unit of work, with options
            // that select deletion by order and type.
            await InTransactionAsync(Uow, async () =>
            {
                await ListRepo.DeleteAsync(it => it.TenantId == input.TenantId && it.OrderNo == main.OrderNo);
                await DeleteAsync(it => it.TenantId == input.TenantId && (it.OrderNo == main.OrderNo || it.Id == main.Id));
                await InsertAsync(main);
                if (details.Count > 0) await ListRepo.InsertRangeAsync(details);
                await MoncodeRepoService.SaveAsync(Uow.FreeSqlUnitOfWork, moncodes, new MoncodeSaveOptions
                {
                    TenantId = input.TenantId, OrderNo = main.OrderNo, OrderType = OrderType.Allin, OperationTime = main.OrderTime,
                    DeleteMode = MoncodeDeleteMode.ByOrderAndType, WriteMap = false, ForceAuditStatus = null, SyncStatus = true
                });
            });
            // The main Id is copied back so a first save returns the Id it created.
            input.Info.Main.Id = main.Id;
            return input.Info;
        }

        /// <summary>
        /// Approval takes every line out of its batch (SaleReject); a line returning more than
        /// the batch holds fails the whole audit. An approved return is not audited again, since
        /// its stock is already taken out.
        /// </summary>
        public RtnoutMainDto AuditRtnout(BaseAuditParam<RtnoutMainDto> input)
        {
            // A null input, order or number throws ArgumentNullException.
            var orderNo = input?.Order?.OrderNo ?? throw new ArgumentNullException(nameof(input), "输入参数无效！");
            var stored = Orm.Select<TradeRtnoutMainEntity>().UseTenant(input).Where(it => it.OrderNo == orderNo).ToOne()
                ?? throw new Exception($"无效的单据编号 {orderNo}！");
            // Approved is final, so neither a second approval nor a reversal is accepted.
            if (stored.AuditStatus == AuditStatus.Approved)
                throw new Exception("退货单已审核出库，不允许重复审核或反审核。单号：" + orderNo);
            var order = input.Order.Adapt<TradeRtnoutMainEntity>();
            order.OrderType = OrderType.Allin;
            // The block runs synchronously, so the whole method blocks until the transaction ends.
            InTransactionAsync(Uow, () =>
            {
                var uow = Uow.FreeSqlUnitOfWork;
                AuditRepo.Audit(uow, input, order, input.AuditStatus);
                // The trace codes take every new status, not only approval.
                MoncodeRepoService.UpdateAuditStatus(uow, input.TenantId, orderNo, OrderType.Allin, input.AuditStatus);
                // Only approval moves stock; any other status only updates the log and the trace
                // codes.
                if (input.AuditStatus == AuditStatus.Approved)
                {
                    // The stored row is handed to the batch repository already carrying the new
                    // status.
                    stored.AuditStatus = input.AuditStatus;
                    // Lines are read from the database in Index order, not taken from the posted
                    // DTO.
                    foreach (var line in Orm.Select<TradeRtnoutListEntity>().UseTenant(input).Where(it => it.OrderNo == orderNo).OrderBy(it => it.Index).ToList())
                    {
                        BatchRepo.CreateGoodsBatchRecord(uow, input, stored, line, OrderType.SaleReject, input.AuditStatus);
                    }
                }
                return Task.CompletedTask;
            }).GetAwaiter().GetResult();
            // The main list matches numbers by Contains, so FirstOrDefault picks the exact number.
            return GetRtnoutMainList(new BaseGetOrderMainParam { TenantId = input.TenantId, OrderNo = orderNo }).Values.FirstOrDefault(x => x.OrderNo == orderNo);
        }

        /// <summary>删除退货单（码 + 明细 + 主表），已审核的不允许删除</summary>
        public bool DeleteRtnoutOrder(string tenantId, string orderNo)
        {
            // Scoped by an explicit tenant comparison; a missing return throws.
            var main = Orm.Select<TradeRtnoutMainEntity>().Where(it => it.TenantId == tenantId && it.OrderNo == orderNo).ToOne() ?? throw new Exception("退货单不存在");
            if (main.AuditStatus == AuditStatus.Approved) throw new Exception("已审核的退货单不允许删除");
            // Trace codes, then lines, then the main row are removed, all in one blocking
            // transaction.
            InTransactionAsync(Uow, async () =>
            {
                await MoncodeRepoService.DeleteByOrderAsync(Uow.FreeSqlUnitOfWork, tenantId, orderNo, OrderType.Allin);
                await ListRepo.DeleteAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo);
                await DeleteAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo);
            }).GetAwaiter().GetResult();
            return true;
        }

        /// <summary>
        /// Returns with the supplier name, newest first; the order number matches by Contains, the
        /// keyword matches order number, purchase-in number, reason or remark.
        /// </summary>
        public PageList<RtnoutMainDto> GetRtnoutMainList(BaseGetOrderMainParam input)
        {
            // Both time bounds are inclusive, and AuditStatus.All disables the status filter.
            var rows = Orm.Select<TradeRtnoutMainEntity>().UseTenant(input)
                .WhereIf(input.StartTime != null, it => it.OrderTime >= input.StartTime)
                .WhereIf(input.EndTime != null, it => it.OrderTime <= input.EndTime)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), it => it.OrderNo.Contains(input.OrderNo))
                .WhereIf(!string.IsNullOrWhiteSpace(input.SupplierId), it => it.SupplierId == input.SupplierId)
                .WhereIf(input.AuditStatus != AuditStatus.All, it => it.AuditStatus == input.AuditStatus)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), it => it.OrderNo.Contains(input.Keyword) || it.BuyinOrderNo.Contains(input.Keyword) || it.ReturnRsn.Contains(input.Keyword) || it.Remark.Contains(input.Keyword))
                .From<SupplierEntity>()
                .LeftJoin((m, s) => m.SupplierId == s.Id.ToString())
                .UsePage(input, out var total)
                .UseOrderByDescendingDefault(it => it.t1.OrderTime)
                .ToList<RtnoutMainDto>();
            return new PageList<RtnoutMainDto>(rows, input) { TotalCount = total };
        }

        /// <summary>Lines with the goods' data and the order's time; the keyword matches goods code, name or batch number.</summary>
        public PageList<RtnoutListDto> GetRtnoutDetailList(BaseGetOrderDetailParam input)
        {
            // LineQuery applies the date, supplier and status filters. Order number and goods code
            // must match exactly, and the keyword is not trimmed.
            var rows = LineQuery(input, input.StartTime, input.EndTime, input.SupplierId, input.AuditStatus)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), (d, m, g, s) => d.OrderNo == input.OrderNo)
                .WhereIf(!string.IsNullOrWhiteSpace(input.GoodCode), (d, m, g, s) => d.GoodCode == input.GoodCode)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), (d, m, g, s) => d.GoodCode.Contains(input.Keyword) || g.GoodName.Contains(input.Keyword) || d.BatchNo.Contains(input.Keyword))
                .UsePage(input, out var total)
                .OrderByDescending((d, m, g, s) => m.OrderTime).ThenBy((d, m, g, s) => d.Index)
                .ToList<RtnoutListDto>();
            return new PageList<RtnoutListDto>(rows, input) { TotalCount = total };
        }

        /// <summary>
        /// Returns in the period by reason, supplier, goods and month, with the change against the
        /// period of the same length just before it.
        /// </summary>
        public PurchaseReturnAnalysisDto GetReturnAnalysis(GetPurchaseReturnAnalysisParam input)
        {
            // Rows are loaded once and aggregated in memory. Rejected returns are always excluded,
            // and OnlyAudited narrows the rows to Approved.
            var rows = Lines(input, input.StartTime, input.EndTime, input.SupplierId, null, input.OnlyAudited);
            var result = new PurchaseReturnAnalysisDto
            {
                TotalReturnCount = rows.Select(r => r.OrderNo).Distinct().Count(),
                TotalReturnAmt = rows.Sum(r => r.TotalAmt),
                TotalReturnSkus = rows.Select(r => r.GoodCode).Distinct().Count(),
                ReasonStats = rows.GroupBy(r => string.IsNullOrWhiteSpace(r.ReturnRsn) ? "未填写" : r.ReturnRsn)
                    .Select(g => new ReturnReasonStatItem { Reason = g.Key, Count = g.Select(r => r.OrderNo).Distinct().Count(), Amount = g.Sum(r => r.TotalAmt) })
                    .OrderByDescending(x => x.Amount).ToList(),
                SupplierStats = rows.GroupBy(r => r.SupplierId ?? "")
                    .Select(g => new SupplierReturnStatItem { SupplierId = g.Key, SupplierName = g.First().SupplierName, Count = g.Select(r => r.OrderNo).Distinct().Count(), Amount = g.Sum(r => r.TotalAmt), SkuCount = g.Select(r => r.GoodCode).Distinct().Count() })
                    .OrderByDescending(x => x.Amount).Take(input.SupplierTopN > 0 ? input.SupplierTopN : int.MaxValue).ToList(),
                GoodsStats = rows.GroupBy(r => r.GoodCode)
                    .Select(g => new ReturnGoodsStatItem
                    {
                        GoodCode = g.Key, GoodName = g.First().GoodName, Spec = g.First().Spec, Manufacturer = g.First().Manufacturer,
                        TotalQty = g.Sum(r => r.Quantity), TotalAmt = g.Sum(r => r.TotalAmt), ReturnCount = g.Select(r => r.OrderNo).Distinct().Count(),
                        MainReason = g.GroupBy(r => r.ReturnRsn).OrderByDescending(x => x.Count()).First().Key
                    })
                    .OrderByDescending(x => x.TotalAmt).Take(input.GoodsTopN > 0 ? input.GoodsTopN : int.MaxValue).ToList(),
                MonthlyTrend = rows.GroupBy(r => (r.OrderTime.Year, r.OrderTime.Month)).OrderBy(g => g.Key)
                    .Select(g => new MonthlyReturnStatItem { Year = g.Key.Year, Month = g.Key.Month, Label = $"{g.Key.Year}-{g.Key.Month:00}", Count = g.Select(r => r.OrderNo).Distinct().Count(), Amount = g.Sum(r => r.TotalAmt) })
                    .ToList()
            };
            // Ranks are 1-based and follow the order after sorting by amount and applying
            // GoodsTopN.
            for (var i = 0; i < result.GoodsStats.Count; i++) result.GoodsStats[i].Rank = i + 1;
            // SupplierStats is sorted by amount, so the first entry is the largest; with no rows
            // the name is empty and the amount 0.
            var top = result.SupplierStats.FirstOrDefault();
            (result.TopReturnSupplier, result.TopReturnSupplierAmt) = (top?.SupplierName ?? "", top?.Amount ?? 0);
            // The comparison needs both ends of the period; otherwise PrevPeriodAmt and
            // PeriodAmtChangePercent stay unset.
            if (input.StartTime.HasValue && input.EndTime.HasValue)
            {
                // The previous window has the same length and ends at StartTime: a period from day
                // 10 to day 20 compares against day 0 to just before day 10. The strict check
                // drops rows stamped exactly at StartTime, which the inclusive end bound would
                // include and which the current period already counts.
                var span = input.EndTime.Value - input.StartTime.Value;
                result.PrevPeriodAmt = Lines(input, input.StartTime - span, input.StartTime, input.SupplierId, null, input.OnlyAudited).Where(r => r.OrderTime < input.StartTime).Sum(r => r.TotalAmt);
                // With current 150 and previous 100 the change is 50.00; a previous amount of 0
                // gives 0 instead of dividing by zero.
                result.PeriodAmtChangePercent = result.PrevPeriodAmt == 0 ? 0 : Math.Round((result.TotalReturnAmt - result.PrevPeriodAmt) / result.PrevPeriodAmt * 100, 2);
            }
            return result;
        }

        /// <summary>Return lines in the period (newest first, at most Limit rows when Limit is above 0).</summary>
        public List<PurchaseReturnDrillDownItem> GetReturnDrillDown(GetPurchaseReturnDrillDownParam input)
        {
            // Sorting happens in memory on the loaded rows, newest first; GoodCode narrows the
            // rows to one product.
            var rows = Lines(input, input.StartTime, input.EndTime, input.SupplierId, input.GoodCode, input.OnlyAudited).OrderByDescending(r => r.OrderTime);
            // A Limit of 0 or less returns every row. The ReturnLine objects are returned typed as
            // their base item.
            return (input.Limit > 0 ? rows.Take(input.Limit) : rows).ToList<PurchaseReturnDrillDownItem>();
        }

        /// <summary>
        /// OnlyAudited maps to Approved, and otherwise to All, which LineQuery treats as no status
        /// filter.
        /// </summary>
        private List<ReturnLine> Lines(BaseParam input, DateTime? start, DateTime? end, string supplierId, string goodCode, bool onlyAudited)
        {
            // Rejected returns are dropped on every path, including when All is passed.
            return LineQuery(input, start, end, supplierId, onlyAudited ? AuditStatus.Approved : AuditStatus.All)
                .Where((d, m, g, s) => m.AuditStatus != AuditStatus.Rejected)
                .WhereIf(!string.IsNullOrEmpty(goodCode), (d, m, g, s) => d.GoodCode == goodCode)
                .ToList((d, m, g, s) => new ReturnLine
                {
                    SupplierId = m.SupplierId, OrderNo = d.OrderNo, OrderTime = m.OrderTime, SupplierName = s.SupplierName, GoodCode = d.GoodCode, GoodName = g.GoodName, Spec = g.Spec,
                    Manufacturer = g.Factory, BatchNo = d.BatchNo, Quantity = d.Quantity, Price = d.Price, TotalAmt = d.TotalAmt, ReturnRsn = m.ReturnRsn
                });
        }

        /// <summary>A return line for the analysis, with the supplier's id for grouping.</summary>
        private sealed class ReturnLine : PurchaseReturnDrillDownItem
        {
            public string SupplierId { get; set; }
        }

        /// <summary>
        /// The inner join drops lines without a main row in the same tenant. Goods are left-joined
        /// by code and tenant, and suppliers by Id compared as a string without a tenant condition.
        /// Both date bounds are inclusive.
        /// </summary>
        private ISelect<TradeRtnoutListEntity, TradeRtnoutMainEntity, GoodsBaseinfoEntity, SupplierEntity> LineQuery(BaseParam input, DateTime? start, DateTime? end, string supplierId, AuditStatus auditStatus)
        {
            return Orm.Select<TradeRtnoutListEntity>().UseTenant(input)
                .From<TradeRtnoutMainEntity, GoodsBaseinfoEntity, SupplierEntity>()
                .InnerJoin((d, m, g, s) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .LeftJoin((d, m, g, s) => d.GoodCode == g.GoodCode && d.TenantId == g.TenantId)
                .LeftJoin((d, m, g, s) => m.SupplierId == s.Id.ToString())
                .WhereIf(start != null, (d, m, g, s) => m.OrderTime >= start)
                .WhereIf(end != null, (d, m, g, s) => m.OrderTime <= end)
                .WhereIf(!string.IsNullOrWhiteSpace(supplierId), (d, m, g, s) => m.SupplierId == supplierId)
                .WhereIf(auditStatus != AuditStatus.All, (d, m, g, s) => m.AuditStatus == auditStatus);
        }
    }
}
