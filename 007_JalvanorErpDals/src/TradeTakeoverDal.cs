/*
 * Stores goods-receipt orders with their lines and scanned trace codes, audits and deletes them,
 * and serves paged lists. Saving, auditing and deleting run their writes inside InTransactionAsync
 * on the shared unit of work, and save and delete also pass the receipt to SetSourceBillOrderNo in
 * that same step. Approval can create a reject order from unqualified quantities. Moving back to
 * pending first runs EnsureCanRevokeAudit on the linked purchase-in and return orders, then
 * removes the reject orders. The list methods share MainQuery and DetailQuery, and WithCodes
 * attaches each line's trace codes by line Id.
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
    /// 收货验收单（主表 + 明细 + 追溯码）。收货不动库存，库存在入库单审核时增加；验收不合格的数量可自动生成拒收单。
    /// </summary>
    public class TradeTakeoverDal : BaseDal<TradeTakeoverMainEntity>
    {
        /// <summary>
        /// The receipt repository; the same instance is passed to the base class.
        /// </summary>
        private readonly TakeoverOrderRepository OrderRepo;
        private readonly IJalvanorUnitOfWork Uow;
        private readonly IAuditLogRepository AuditRepo;
        private readonly IMoncodeRepositoryService MoncodeRepoService;

        /// <summary>
        /// The unit of work, the audit repository and the trace-code service each throw
        /// ArgumentNullException when null.
        /// </summary>
        public TradeTakeoverDal(TakeoverOrderRepository repo, IJalvanorUnitOfWork uow, IAuditLogRepository auditRepo, IMoncodeRepositoryService moncodeRepoService) : base(repo)
        {
            OrderRepo = repo;
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            AuditRepo = auditRepo ?? throw new ArgumentNullException(nameof(auditRepo));
            MoncodeRepoService = moncodeRepoService ?? throw new ArgumentNullException(nameof(moncodeRepoService));
        }

        /// <summary>
        /// Blocks on the async save. GetAwaiter().GetResult() rethrows the original exception
        /// rather than an AggregateException.
        /// </summary>
        public TakeoverInfoDto SaveTakeoverOrder(CreateTakeoverParam input)
            => SaveTakeoverOrderAsync(input).GetAwaiter().GetResult();

        /// <summary>
        /// Inserts on the first save and updates afterwards (by tenant and order number); lines
        /// are synced by Id and the lines' trace codes replace those stored for this receipt. The
        /// source purchase order gets this receipt's number. An approved receipt cannot be changed.
        /// </summary>
        public async Task<TakeoverInfoDto> SaveTakeoverOrderAsync(CreateTakeoverParam input)
        {
            if (input?.Info?.Main == null || input.Info.Details == null) throw new ArgumentNullException(nameof(input), "无效的参数信息");
            var main = input.Info.Main.Adapt<TradeTakeoverMainEntity>();
            // The order number keys the existing-record lookup, the lines and the trace codes, so
            // a save without one is refused.
            if (string.IsNullOrWhiteSpace(main.OrderNo)) throw new Exception("收货单缺少订单编号");
            // The stored record is used only to refuse edits to an approved receipt. Main, lines
            // and codes are passed to the repository methods whether or not a stored record was
            // found.
            var stored = await FirstAsync(it => it.TenantId == input.TenantId && it.OrderNo == main.OrderNo);
            if (stored != null && stored.AuditStatus == AuditStatus.Approved)
                throw new Exception("收货单已审核，不允许修改。单号：" + main.OrderNo);
            Stamp(main, input);
            main.OrderType = OrderType.Takeover;
            // OrderTime is set before the line loop because every trace code copies
            // main.OrderTime.
            if (main.OrderTime == default) main.OrderTime = DateTime.Now;
            var details = new List<TradeTakeoverListEntity>();
            var moncodes = new List<TradeMoncodeEntity>();
            foreach (var d in input.Info.Details)
            {
                var e = d.Adapt<TradeTakeoverListEntity>();
                // A new line gets a Guid here, and the Id is written back to the input DTO, so the
                // returned Info carries the Ids the lines were synced by.
                if (e.Id == Guid.Empty) e.Id = Guid.NewGuid();
                d.Id = e.Id;
                Stamp(e, input);
                e.OrderNo = main.OrderNo;
                // A line without its own supplier inherits the receipt's supplier.
                e.SupplierId = string.IsNullOrEmpty(e.SupplierId) ? main.SupplierId : e.SupplierId;
                // Lines are renumbered 1..n in input order, whatever Index they arrived with; the
                // third line gets 3.
                e.Index = details.Count + 1;
                details.Add(e);
                // A null code list counts as none. Each code takes the goods code, batch and
                // IsChaiLing from its line, and ListId links it to that line's Id.
                foreach (var m in d.MonCodeList ?? new List<TradeMoncodeEntity>())
                {
                    if (m.Id == Guid.Empty) m.Id = Guid.NewGuid();
                    Stamp(m, input);
                    m.OrderNo = main.OrderNo;
                    m.OrderTime = main.OrderTime;
                    m.OrderType = OrderType.Takeover;
                    m.ListId = e.Id.ToString();
                    m.GoodCode = e.GoodCode;
                    m.BatchNo = e.BatchNo;
                    m.IsChaiLing = e.IsChaiLing;
                    moncodes.Add(m);
                }
            }

            // Main, lines, codes and the purchase order's receipt number are written inside one
            // InTransactionAsync call on the shared unit of work. SetSourceBillOrderNo is
            // synchronous and takes the underlying FreeSql unit of work.
            await InTransactionAsync(Uow, async () =>
            {
                await OrderRepo.SaveMainAsync(input, main);
                await OrderRepo.SyncDetailsAsync(input, main.OrderNo, details);
                await OrderRepo.SyncMoncodeAsync(input, main.OrderNo, OrderType.Takeover, moncodes, main.OrderTime);
                SetSourceBillOrderNo((IRepositoryUnitOfWork)Uow.FreeSqlUnitOfWork, input, main);
            });
            // main.Id, as it stands after SaveMainAsync, is copied back so the caller's Info
            // identifies the main record.
            input.Info.Main.Id = main.Id;
            return input.Info;
        }

        public TakeoverMainDto AuditTakeover(AuditTakeoverParam input)
            => AuditTakeoverAsync(input).GetAwaiter().GetResult();

        /// <summary>
        /// Approving stores the given TakeoverStatus; with AutoReject the unqualified quantities
        /// of the lines go into a new reject order linked to this receipt. Setting the status back
        /// to pending is refused while the linked purchase-in or return is approved, and removes
        /// the reject orders made from this receipt.
        /// </summary>
        public async Task<TakeoverMainDto> AuditTakeoverAsync(AuditTakeoverParam input)
        {
            var orderNo = input?.Order?.OrderNo ?? throw new ArgumentNullException(nameof(input), "输入参数无效！");
            // The stored record supplies the linked purchase-in and return order numbers checked
            // when revoking. A missing receipt stops the audit before the transaction starts.
            var stored = await FirstAsync(it => it.TenantId == input.TenantId && it.OrderNo == orderNo)
                ?? throw new Exception($"无效的单据编号 {orderNo}！");
            var order = input.Order.Adapt<TradeTakeoverMainEntity>();
            order.OrderType = OrderType.Takeover;
            await InTransactionAsync(Uow, async () =>
            {
                var uow = (IRepositoryUnitOfWork)Uow.FreeSqlUnitOfWork;
                var status = input.TakeoverStatus;
                // When revoking, EnsureCanRevokeAudit runs before anything is deleted. Reject
                // orders made from this receipt are then removed, and the stored status is forced
                // to NotTaken whatever TakeoverStatus the caller sent.
                if (input.AuditStatus == AuditStatus.Pending)
                {
                    EnsureCanRevokeAudit(uow, input, null, stored.BuyinOrderNo, stored.RtnoutOrderNo);
                    await OrderRepo.DeleteRejectBySourceAsync(input, orderNo);
                    status = TakeoverStatus.NotTaken;
                }
                else if (input.AuditStatus == AuditStatus.Approved && input.AutoReject)
                {
                    // Only approval with AutoReject builds a reject order. Approval without it, or
                    // an audit status other than pending, stores the caller's TakeoverStatus and
                    // nothing more.
                    await CreateRejectAsync(input, stored);
                }
                AuditRepo.Audit(uow, input, order, input.AuditStatus);
                // The status is set by order number within the tenant, after the audit call. The
                // trace codes of this receipt are then given the same audit status.
                Orm.Update<TradeTakeoverMainEntity>().UseTenant(input).Set(it => it.TakeoverStatus, status).Where(it => it.OrderNo == orderNo).ExecuteAffrows();
                MoncodeRepoService.UpdateAuditStatus(uow, input.TenantId, orderNo, OrderType.Takeover, input.AuditStatus);
            });
            // The list query matches OrderNo by Contains, so FirstOrDefault re-checks equality;
            // for example, TK001 would also match TK0010.
            return GetTakeoverMainList(new GetTakeoverMainParam { TenantId = input.TenantId, OrderNo = orderNo }).Values.FirstOrDefault(x => x.OrderNo == orderNo);
        }

        /// <summary>复审：以新的审核结果再走一次审核（同 <see cref="AuditTakeover"/>）。</summary>
        public TakeoverMainDto ReAuditTakeover(AuditTakeoverParam input) => AuditTakeover(input);

        /// <summary>删除收货单（码 + 明细 + 主表），已审核的不允许删除；采购订单上的收货单号一并清空。</summary>
        public async Task<bool> DeleteTakeoverOrderAsync(string tenantId, string orderNo)
        {
            var main = await FirstAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo) ?? throw new Exception("收货单不存在");
            if (main.AuditStatus == AuditStatus.Approved) throw new Exception("已审核的收货单不允许删除");
            var input = new BaseParam { TenantId = tenantId };
            await InTransactionAsync(Uow, async () =>
            {
                await OrderRepo.DeleteOrderAsync(input, orderNo);
                // PurchaseOrderNo is blanked on the loaded entity before it is handed to
                // SetSourceBillOrderNo, inside the same transaction as the delete.
                main.PurchaseOrderNo = "";
                SetSourceBillOrderNo((IRepositoryUnitOfWork)Uow.FreeSqlUnitOfWork, input, main);
            });
            return true;
        }

        /// <summary>
        /// Stores scanned trace codes against the receipt's line of the same goods and batch.
        /// Codes already stored for this receipt, and codes with no matching line, are not saved.
        /// </summary>
        public async Task<MobileTraceCodeSaveResult> UploadMobileTraceCodesAsync(string tenantId, string orderNo, List<MobileTraceCodeUploadItem> items)
        {
            // ReceivedCount is set first, so a missing order still reports how many items arrived,
            // with OrderFound false and nothing saved.
            var result = new MobileTraceCodeSaveResult { ReceivedCount = items?.Count ?? 0 };
            var main = await FirstAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo);
            if (main == null) return result;
            result.OrderFound = true;
            var input = new BaseParam { TenantId = tenantId };
            var lines = Orm.Select<TradeTakeoverListEntity>().UseTenant(input).Where(it => it.OrderNo == orderNo).ToList();
            // Goods Ids are compared as strings in SQL, and the result maps each Id to its goods
            // code.
            var goodIds = items.Select(i => i.GoodId.ToString()).Distinct().ToList();
            var codeById = Orm.Select<GoodsBaseinfoEntity>().UseTenant(input).Where(g => goodIds.Contains(g.Id.ToString())).ToList(g => new { g.Id, g.GoodCode });
            // All codes already stored for this receipt go into a set. Add returning false then
            // catches both codes stored earlier and repeats within this upload: the same code sent
            // twice is saved once and counted once as a duplicate.
            var stored = Orm.Select<TradeMoncodeEntity>().UseTenant(input).Where(m => m.OrderNo == orderNo && m.OrderType == OrderType.Takeover).ToList(m => m.MonCode).ToHashSet();
            var fresh = new List<TradeMoncodeEntity>();
            foreach (var item in items)
            {
                // An unknown goods Id gives a null code, which matches no line.
                var goodCode = codeById.FirstOrDefault(g => g.Id == item.GoodId)?.GoodCode;
                // When the item has no batch, the first line of that goods is used; otherwise
                // goods and batch must both match.
                var line = lines.FirstOrDefault(l => l.GoodCode == goodCode && (string.IsNullOrEmpty(item.BatchNo) || l.BatchNo == item.BatchNo));
                // Blank codes and items without a matching line are counted as failed before the
                // duplicate check, so they never enter the set.
                if (string.IsNullOrWhiteSpace(item.TraceCode) || line == null) { result.FailedCount++; continue; }
                if (!stored.Add(item.TraceCode)) { result.DuplicateCount++; continue; }
                // Each scanned code stands for one unit and takes the receipt's audit state:
                // approved if the receipt is approved, otherwise pending.
                fresh.Add(new TradeMoncodeEntity
                {
                    Id = Guid.NewGuid(), TenantId = tenantId, CreationTime = DateTime.Now, OrderNo = orderNo, OrderTime = main.OrderTime,
                    OrderType = OrderType.Takeover, ListId = line.Id.ToString(), GoodCode = line.GoodCode, BatchNo = line.BatchNo,
                    IsChaiLing = line.IsChaiLing, MonCode = item.TraceCode, Quantity = 1,
                    AuditStatus = main.AuditStatus == AuditStatus.Approved ? AuditStatus.Approved : AuditStatus.Pending
                });
            }
            // New codes are written with one insert, run directly on Orm rather than inside
            // InTransactionAsync. If there are none, nothing is written.
            if (fresh.Count > 0) Orm.Insert(fresh).ExecuteAffrows();
            // Each item lands in exactly one of saved, failed or duplicate, so the three counts
            // add up to the number of items processed.
            result.SavedCount = fresh.Count;
            return result;
        }

        /// <summary>
        /// Receipts with the supplier name, newest first; the order number matches by Contains,
        /// the keyword matches order number or remark.
        /// </summary>
        public PageList<TakeoverMainDto> GetTakeoverMainList(GetTakeoverMainParam input)
        {
            var rows = MainQuery(input, out var total).ToList<TakeoverMainDto>();
            return new PageList<TakeoverMainDto>(rows, input) { TotalCount = total };
        }

        /// <summary>Receipts as search rows, each with its lines.</summary>
        public PageList<TakeoverSearchInfoDto> GetTakeoverInfoList(GetTakeoverMainParam input)
        {
            var rows = MainQuery(input, out var total).ToList<TakeoverSearchInfoDto>();
            // Lines are fetched for only the order numbers on this page, using a parameter that
            // holds only the tenant, so the receipt filters are not applied a second time.
            var details = DetailQuery(new GetTakeoverDetailListParam { TenantId = input.TenantId }, rows.Select(r => r.OrderNo).ToList(), out _).ToList<TakeoverListDto>();
            // Each receipt's lines are re-sorted by Index in memory, because the detail query
            // orders by receipt time first.
            foreach (var r in rows) r.Details = details.Where(d => d.OrderNo == r.OrderNo).OrderBy(d => d.Index).ToList();
            return new PageList<TakeoverSearchInfoDto>(rows, input) { TotalCount = total };
        }

        /// <summary>Lines with the goods' data and the trace codes of each line.</summary>
        public PageList<TakeoverListDto> GetTakeoverDetailList(GetTakeoverDetailListParam input)
        {
            var rows = WithCodes(input, DetailQuery(input, null, out var total).ToList<TakeoverListDto>());
            return new PageList<TakeoverListDto>(rows, input) { TotalCount = total };
        }

        /// <summary>Lines of several receipts; OrderNo holds the numbers separated by commas.</summary>
        public PageList<TakeoverListDto> GetTakeoverDetailListByOrderNos(GetTakeoverDetailListParam input)
        {
            // Splits, trims and drops empty entries: "TK01, TK02,," gives TK01 and TK02.
            var orderNos = (input.OrderNo ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            // The fresh parameter leaves OrderNo unset, so DetailQuery skips its exact OrderNo
            // filter and the number list filters instead. Keyword, audit status and paging carry
            // over.
            var query = new GetTakeoverDetailListParam { TenantId = input.TenantId, Keyword = input.Keyword, AuditStatus = input.AuditStatus, PagerInfo = input.PagerInfo };
            var rows = WithCodes(input, DetailQuery(query, orderNos, out var total).ToList<TakeoverListDto>());
            return new PageList<TakeoverListDto>(rows, input) { TotalCount = total };
        }

        private async Task CreateRejectAsync(AuditTakeoverParam input, TradeTakeoverMainEntity takeover)
        {
            // Quantities come from the caller's OrderList, not from the stored lines. Only lines
            // with UnQualifiedQuantity above zero are kept, and if there are none no reject order
            // is made.
            var lines = (input.OrderList ?? new List<TakeoverListDto>()).Where(l => l.UnQualifiedQuantity > 0).ToList();
            if (lines.Count == 0) return;
            var main = takeover.Adapt<TradeRejectMainEntity>();
            main.Id = Guid.NewGuid();
            // OrderType comes from a fresh entity's initial value, and the copied receipt number
            // is replaced with a newly generated number of that type.
            main.OrderType = new TradeRejectMainEntity().OrderType;
            main.OrderNo = CreateOrderNo(new CreateOrdernoParam { TenantId = input.TenantId, OrderType = main.OrderType });
            main.OrderTime = DateTime.Now;
            main.TakeoverOrderNo = takeover.OrderNo;
            main.AuditStatus = AuditStatus.Pending;
            // The total is the sum of unqualified quantity times price: 2 × 15 plus 1 × 8 gives
            // 38. Each line's TotalAmt uses the same product.
            main.TotalAmt = lines.Sum(l => l.UnQualifiedQuantity * l.Price);
            var details = lines.Select((l, i) =>
            {
                var e = l.Adapt<TradeRejectListEntity>();
                e.Id = Guid.NewGuid();
                e.TenantId = input.TenantId;
                e.OrderNo = main.OrderNo;
                e.Quantity = l.UnQualifiedQuantity;
                e.TotalAmt = l.UnQualifiedQuantity * l.Price;
                // Reject lines are numbered 1..n in the order they were kept.
                e.Index = i + 1;
                return e;
            }).ToList();
            await OrderRepo.CreateRejectOrderAsync(input, main, details);
        }

        private List<TakeoverListDto> WithCodes(BaseParam input, List<TakeoverListDto> rows)
        {
            // Codes are linked by ListId, which holds the line Id as a string. A line with no
            // codes gets an empty list.
            var ids = rows.Select(r => r.Id.ToString()).ToList();
            var codes = Orm.Select<TradeMoncodeEntity>().UseTenant(input).Where(m => m.OrderType == OrderType.Takeover && ids.Contains(m.ListId)).ToList();
            foreach (var r in rows) r.MonCodeList = codes.Where(m => m.ListId == r.Id.ToString()).ToList();
            return rows;
        }

        private ISelect<TradeTakeoverMainEntity, SupplierEntity> MainQuery(GetTakeoverMainParam input, out long total)
        {
            // Filters run on the receipt table, then the supplier is left-joined by its Id as a
            // string, so receipts without a supplier still appear. A null start or end time adds
            // no bound, and UseOrderByDescendingDefault is given OrderTime as the sort key.
            return Orm.Select<TradeTakeoverMainEntity>().UseTenant(input)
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

        private ISelect<TradeTakeoverListEntity, TradeTakeoverMainEntity, GoodsBaseinfoEntity> DetailQuery(GetTakeoverDetailListParam input, List<string> orderNos, out long total)
        {
            var kw = input.Keyword?.Trim();
            // A null orderNos skips the number-list filter. The inner join drops lines whose
            // receipt main record is missing, while the left goods join keeps lines that have no
            // goods data. Keyword matches goods code, goods name or batch number, and rows are
            // sorted by receipt time, newest first, then by line Index.
            return Orm.Select<TradeTakeoverListEntity>().UseTenant(input)
                .WhereIf(orderNos != null, d => orderNos.Contains(d.OrderNo))
                .From<TradeTakeoverMainEntity, GoodsBaseinfoEntity>()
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
