/*
 * Saves, audits, deletes and lists purchase orders, each a main record with its lines. Writes go
 * through the shared unit of work inside InTransactionAsync, so a main record and its lines commit
 * or roll back together. Approved orders can't be saved or deleted. Audits check the goods before
 * approval, and check linked documents before moving back to pending. The list methods share two
 * query builders, MainQuery and DetailQuery, which join supplier, purchaser and goods data for
 * display.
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
    /// 采购订单（主表 + 明细）。订单不动库存；审核只改状态并记审核日志。
    /// </summary>
    public class TradePurchaseDal : BaseDal<TradePurchaseMainEntity>
    {
        /// <summary>
        /// Same repository passed to the base class, kept typed for the main/line save, sync and
        /// delete calls.
        /// </summary>
        private readonly PurchaseOrderRepository OrderRepo;
        /// <summary>
        /// Gives the transaction for every write; the audit also uses its FreeSql unit of work to
        /// query inside it.
        /// </summary>
        private readonly IJalvanorUnitOfWork Uow;
        private readonly IAuditLogRepository AuditRepo;

        public TradePurchaseDal(PurchaseOrderRepository repo, IJalvanorUnitOfWork uow, IAuditLogRepository auditRepo) : base(repo)
        {
            OrderRepo = repo;
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            AuditRepo = auditRepo ?? throw new ArgumentNullException(nameof(auditRepo));
        }

        /// <summary>保存采购订单（新建 / 修改），同步调用</summary>
        public PurchaseInfoDto SavePurchaseOrder(CreatePurchaseParam input)
            => SavePurchaseOrderAsync(input).GetAwaiter().GetResult();

        /// <summary>
        /// Inserts the order on its first save and updates it afterwards (by tenant and order
        /// number); the lines are synced by Id. An approved order cannot be changed. Lines take
        /// the order number, tenant, supplier and a 1-based index from the main record.
        /// </summary>
        public async Task<PurchaseInfoDto> SavePurchaseOrderAsync(CreatePurchaseParam input)
        {
            // Both the main record and the line list must be present; an empty line list is
            // allowed.
            if (input?.Info?.Main == null || input.Info.Details == null) throw new ArgumentNullException(nameof(input), "无效的参数信息");
            var main = input.Info.Main.Adapt<TradePurchaseMainEntity>();
            if (string.IsNullOrWhiteSpace(main.OrderNo)) throw new Exception("采购订单缺少订单编号");
            // The existing order is looked up by tenant and order number, only to refuse changes
            // once it is approved.
            var stored = await FirstAsync(it => it.TenantId == input.TenantId && it.OrderNo == main.OrderNo);
            if (stored != null && stored.AuditStatus == AuditStatus.Approved)
                throw new Exception("采购订单已审核，不允许修改。单号：" + main.OrderNo);
            // Stamp fills the creator only when the mapped record has none, so a re-save keeps the
            // first creator.
            Stamp(main, input);
            main.OrderType = OrderType.Purchase;
            if (main.OrderTime == default) main.OrderTime = DateTime.Now;
            // Lines are renumbered by their place in the input, so the first line gets Index 1
            // whatever index it came with.
            var details = input.Info.Details.Select((d, i) =>
            {
                var e = d.Adapt<TradePurchaseListEntity>();
                // A line sent without an Id gets a new one.
                if (e.Id == Guid.Empty) e.Id = Guid.NewGuid();
                Stamp(e, input);
                e.OrderNo = main.OrderNo;
                // A line keeps its own supplier when it has one; otherwise it takes the order's
                // supplier.
                e.SupplierId = string.IsNullOrEmpty(e.SupplierId) ? main.SupplierId : e.SupplierId;
                e.Index = i + 1;
                return e;
            }).ToList();

            // The main save and the line sync run in one transaction, so a failing sync also
            // undoes the main save.
            await InTransactionAsync(Uow, async () =>
            {
                await OrderRepo.SaveMainAsync(input, main);
                await OrderRepo.SyncDetailsAsync(input, main.OrderNo, details);
            });
            // The saved Id is copied back so the returned info carries it for a newly inserted
            // order.
            input.Info.Main.Id = main.Id;
            return input.Info;
        }

        /// <summary>采购单审核（同步）</summary>
        public PurchaseMainDto AuditPurchase(BaseAuditParam<PurchaseMainDto> input)
            => AuditPurchaseAsync(input).GetAwaiter().GetResult();

        /// <summary>
        /// Approving checks that every goods item of the order is in use; setting the status back
        /// to pending is refused while a linked receipt, purchase-in or return is approved.
        /// </summary>
        public async Task<PurchaseMainDto> AuditPurchaseAsync(BaseAuditParam<PurchaseMainDto> input)
        {
            // The stored order must exist before any audit, so an unknown number fails outside the
            // transaction.
            var orderNo = input?.Order?.OrderNo ?? throw new ArgumentNullException(nameof(input), "输入参数无效！");
            var stored = await FirstAsync(it => it.TenantId == input.TenantId && it.OrderNo == orderNo)
                ?? throw new Exception($"无效的单据编号 {orderNo}！");
            var order = input.Order.Adapt<TradePurchaseMainEntity>();
            order.OrderType = OrderType.Purchase;
            await InTransactionAsync(Uow, () =>
            {
                // Checks and the audit write run on the unit of work's Orm, so they see and join
                // the open transaction.
                var uow = (IRepositoryUnitOfWork)Uow.FreeSqlUnitOfWork;
                // Any status other than Approved or Pending skips both checks and is still written
                // by the audit.
                if (input.AuditStatus == AuditStatus.Approved)
                {
                    var codes = uow.Orm.Select<TradePurchaseListEntity>().UseTenant(input).Where(it => it.OrderNo == orderNo).ToList(it => it.GoodCode);
                    EnsureGoodsUsableForTrade(uow, input, codes, "采购订单");
                }
                else if (input.AuditStatus == AuditStatus.Pending)
                {
                    // The linked receipt, purchase-in and return numbers come from the stored
                    // record, not from the input.
                    EnsureCanRevokeAudit(uow, input, stored.TakeoverOrderNo, stored.BuyinOrderNo, stored.RtnoutOrderNo);
                }
                AuditRepo.Audit(uow, input, order, input.AuditStatus);
                // The work is synchronous, so it returns a completed task to fit
                // InTransactionAsync.
                return Task.CompletedTask;
            });
            // The order is read back through the list query, so the result carries the joined
            // supplier and purchaser names.
            return GetPurchaseMainList(new GetPurchaseMainParam { TenantId = input.TenantId, OrderNo = orderNo }).Values.FirstOrDefault(x => x.OrderNo == orderNo);
        }

        /// <summary>删除采购订单（主表 + 明细），已审核的不允许删除</summary>
        public bool DeletePurchaseOrder(string tenantId, string orderNo)
            => DeletePurchaseOrderAsync(tenantId, orderNo).GetAwaiter().GetResult();

        /// <summary>
        /// Async form of DeletePurchaseOrder: refuses a missing or approved order, then deletes it
        /// in one transaction.
        /// </summary>
        public async Task<bool> DeletePurchaseOrderAsync(string tenantId, string orderNo)
        {
            var main = await FirstAsync(it => it.TenantId == tenantId && it.OrderNo == orderNo) ?? throw new Exception("采购订单不存在");
            if (main.AuditStatus == AuditStatus.Approved) throw new Exception("已审核的采购订单不允许删除");
            await InTransactionAsync(Uow, () => OrderRepo.DeleteOrderAsync(new BaseParam { TenantId = tenantId }, orderNo));
            return true;
        }

        /// <summary>
        /// Orders with the supplier and purchaser names, newest first. The order number matches by
        /// Contains; the keyword matches order number or remark; All in AuditStatus means every status.
        /// </summary>
        public PageList<PurchaseMainDto> GetPurchaseMainList(GetPurchaseMainParam input)
        {
            var rows = MainQuery(input, out var total).ToList((m, s, u) => new PurchaseMainDto { PurchaserName = u.UserName });
            return new PageList<PurchaseMainDto>(rows, input) { TotalCount = total };
        }

        /// <summary>Orders as search rows, each with its lines (used to extract an order into a receipt or purchase-in).</summary>
        public PageList<PurchaseSearchInfoDto> GetPurchaseInfoList(GetPurchaseMainParam input)
        {
            // The header rows are paged first, then one line query fetches lines for just the
            // order numbers on this page.
            var rows = MainQuery(input, out var total).ToList((m, s, u) => new PurchaseSearchInfoDto { PurchaserName = u.UserName });
            var details = DetailQuery(new GetPurchaseListParam { TenantId = input.TenantId }, rows.Select(r => r.OrderNo).ToList(), out _).ToList<PurchaseListDto>();
            // Lines are grouped under their order and sorted by Index.
            foreach (var r in rows) r.Details = details.Where(d => d.OrderNo == r.OrderNo).OrderBy(d => d.Index).ToList();
            return new PageList<PurchaseSearchInfoDto>(rows, input) { TotalCount = total };
        }

        /// <summary>
        /// Lines with the goods' data and their order's time and status. The keyword matches goods
        /// code, name or batch number; the dates bound the order time.
        /// </summary>
        public PageList<PurchaseListDto> GetPurchaseDetailList(GetPurchaseListParam input)
        {
            var rows = DetailQuery(input, null, out var total).ToList<PurchaseListDto>();
            return new PageList<PurchaseListDto>(rows, input) { TotalCount = total };
        }

        /// <summary>Lines of several orders; OrderNo holds the numbers separated by commas.</summary>
        public PageList<PurchaseListDto> GetPurchaseDetailListByOrderNos(GetPurchaseListParam input)
        {
            // Example: "PO1, PO2,," becomes ["PO1", "PO2"]; empty and blank entries are dropped.
            var orderNos = (input.OrderNo ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            // Only tenant, keyword, status and paging carry over. OrderNo is left out because it
            // holds the list, and the dates and supplier are dropped.
            var rows = DetailQuery(new GetPurchaseListParam { TenantId = input.TenantId, Keyword = input.Keyword, AuditStatus = input.AuditStatus, PagerInfo = input.PagerInfo }, orderNos, out var total).ToList<PurchaseListDto>();
            return new PageList<PurchaseListDto>(rows, input) { TotalCount = total };
        }

        /// <summary>
        /// OrderNo and the keyword both match by Contains here; EndTime is inclusive. Each row
        /// joins its supplier and purchaser user.
        /// </summary>
        private ISelect<TradePurchaseMainEntity, SupplierEntity, UserAccountEntity> MainQuery(GetPurchaseMainParam input, out long total)
        {
            return Orm.Select<TradePurchaseMainEntity>().UseTenant(input)
                .WhereIf(input.StartTime != null, it => it.OrderTime >= input.StartTime)
                .WhereIf(input.EndTime != null, it => it.OrderTime <= input.EndTime)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), it => it.OrderNo.Contains(input.OrderNo))
                .WhereIf(!string.IsNullOrWhiteSpace(input.SupplierId), it => it.SupplierId == input.SupplierId)
                .WhereIf(input.AuditStatus != AuditStatus.All, it => it.AuditStatus == input.AuditStatus)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), it => it.OrderNo.Contains(input.Keyword) || it.Remark.Contains(input.Keyword))
                .From<SupplierEntity, UserAccountEntity>()
                .LeftJoin((m, s, u) => m.SupplierId == s.Id.ToString())
                .LeftJoin((m, s, u) => Guid.Parse(m.PurchaserId) == u.Id)
                .UsePage(input, out total)
                .UseOrderByDescendingDefault(it => it.t1.OrderTime);
        }

        /// <summary>
        /// A null orderNos adds no number-list filter. Here OrderNo matches exactly, unlike the
        /// Contains match in MainQuery.
        /// </summary>
        private ISelect<TradePurchaseListEntity, TradePurchaseMainEntity, GoodsBaseinfoEntity> DetailQuery(GetPurchaseListParam input, List<string> orderNos, out long total)
        {
            var kw = input.Keyword?.Trim();
            return Orm.Select<TradePurchaseListEntity>().UseTenant(input)
                .WhereIf(orderNos != null, d => orderNos.Contains(d.OrderNo))
                .From<TradePurchaseMainEntity, GoodsBaseinfoEntity>()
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
