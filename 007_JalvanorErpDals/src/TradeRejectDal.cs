/*
 * Keeps rejection orders as a main row plus numbered lines, each scoped to a tenant. Saving
 * rebuilds the whole order inside one unit-of-work transaction. Auditing first checks that the
 * number exists, then passes the posted order to the audit log repository and reads the result
 * back through the paged main list. The two list queries filter only on the parameters that are
 * set, and join supplier or goods data onto the rows.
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
    /// 拒收单（主表 + 明细）：验收不合格、未入库的商品，不动库存；审核只改状态并记审核日志。
    /// </summary>
    public class TradeRejectDal : BaseDal<TradeRejectMainEntity>
    {
        /// <summary>
        /// Line rows of the order; saving deletes and reinserts them through this repository.
        /// </summary>
        private readonly IRepositoryBase<TradeRejectListEntity> ListRepo;
        /// <summary>
        /// Transaction scope shared by every write here; its FreeSqlUnitOfWork is also handed to
        /// the audit repository, so the audit joins the same transaction.
        /// </summary>
        private readonly IJalvanorUnitOfWork Uow;
        private readonly IAuditLogRepository AuditRepo;

        /// <summary>
        /// A null list repository, unit of work or audit repository throws ArgumentNullException;
        /// the main repository goes to the base unchecked here.
        /// </summary>
        public TradeRejectDal(IRepositoryBase<TradeRejectMainEntity> repo, IRepositoryBase<TradeRejectListEntity> listRepo, IJalvanorUnitOfWork uow, IAuditLogRepository auditRepo) : base(repo)
        {
            ListRepo = listRepo ?? throw new ArgumentNullException(nameof(listRepo));
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
            AuditRepo = auditRepo ?? throw new ArgumentNullException(nameof(auditRepo));
        }

        /// <summary>
        /// Saves the order in the main record's tenant: the main row is inserted or replaced and
        /// the lines are replaced. An approved order cannot be changed.
        /// </summary>
        public bool SaveRejectOrder(RejectMainDto mainDto, List<RejectListDto> list)
        {
            // A null DTO, or a number that is empty or only whitespace, is refused before anything
            // is read.
            if (mainDto == null || string.IsNullOrWhiteSpace(mainDto.OrderNo)) throw new ArgumentNullException(nameof(mainDto), "拒收单缺少订单编号");
            // The tenant comes from the DTO itself, so the approval lookup is scoped to the
            // order's own tenant.
            var input = new BaseParam { TenantId = mainDto.TenantId, CreatorId = mainDto.CreatorId, CreatorName = mainDto.CreatorName };
            var main = mainDto.Adapt<TradeRejectMainEntity>();
            // The lookup matches the number only, so a DTO carrying a fresh Id but an approved
            // order's number is still refused.
            var stored = Orm.Select<TradeRejectMainEntity>().UseTenant(input).Where(it => it.OrderNo == main.OrderNo).ToOne();
            if (stored != null && stored.AuditStatus == AuditStatus.Approved)
                throw new Exception("拒收单已审核，不允许修改。单号：" + main.OrderNo);
            // Ids and times are filled only when missing, so a resave keeps the values the caller
            // already holds.
            if (main.Id == Guid.Empty) main.Id = Guid.NewGuid();
            if (main.OrderTime == default) main.OrderTime = DateTime.Now;
            if (main.CreationTime == default) main.CreationTime = DateTime.Now;
            // A null list saves an order with no lines. Tenant, number and Index are forced from
            // the main row, and Index is renumbered in list order: three lines become 1, 2, 3,
            // whatever they carried before.
            var details = (list ?? new List<RejectListDto>()).Select((d, i) =>
            {
                var e = d.Adapt<TradeRejectListEntity>();
                if (e.Id == Guid.Empty) e.Id = Guid.NewGuid();
                e.TenantId = main.TenantId;
                e.OrderNo = main.OrderNo;
                e.Index = i + 1;
                if (e.CreationTime == default) e.CreationTime = DateTime.Now;
                return e;
            }).ToList();
            // Lines go first, then the main row. The main row is matched by number or Id, so a row
            // whose number was changed but whose Id is reused is also removed before the insert.
            // The call blocks until the transaction finishes.
            InTransactionAsync(Uow, async () =>
            {
                await ListRepo.DeleteAsync(it => it.TenantId == main.TenantId && it.OrderNo == main.OrderNo);
                await DeleteAsync(it => it.TenantId == main.TenantId && (it.OrderNo == main.OrderNo || it.Id == main.Id));
                await InsertAsync(main);
                if (details.Count > 0) await ListRepo.InsertRangeAsync(details);
            }).GetAwaiter().GetResult();
            // Failures surface as exceptions, so the result is always true.
            return true;
        }

        /// <summary>审核 / 撤销审核（状态回到待审核）</summary>
        public RejectMainDto AuditReject(BaseAuditParam<RejectMainDto> input)
        {
            // A null input, null order or null number throws ArgumentNullException.
            var orderNo = input?.Order?.OrderNo ?? throw new ArgumentNullException(nameof(input), "输入参数无效！");
            if (!Orm.Select<TradeRejectMainEntity>().UseTenant(input).Any(it => it.OrderNo == orderNo))
                throw new Exception($"无效的单据编号 {orderNo}！");
            // The audit receives the caller's DTO values, not the stored row.
            var order = input.Order.Adapt<TradeRejectMainEntity>();
            InTransactionAsync(Uow, () =>
            {
                AuditRepo.Audit(Uow.FreeSqlUnitOfWork, input, order, input.AuditStatus);
                return Task.CompletedTask;
            }).GetAwaiter().GetResult();
            // The list filters numbers by Contains, so "R1" also returns "R10"; FirstOrDefault
            // then keeps only the exact number.
            return GetRejectMainList(new GetRejectMainParam { TenantId = input.TenantId, OrderNo = orderNo }).Values.FirstOrDefault(x => x.OrderNo == orderNo);
        }

        /// <summary>
        /// Orders with the supplier name, newest first; the order number matches by Contains, the
        /// keyword matches order number, receipt number or remark.
        /// </summary>
        public PageList<RejectMainDto> GetRejectMainList(GetRejectMainParam input)
        {
            // Both time bounds are inclusive, and AuditStatus.All switches the status filter off.
            var rows = Orm.Select<TradeRejectMainEntity>().UseTenant(input)
                .WhereIf(input.StartTime != null, it => it.OrderTime >= input.StartTime)
                .WhereIf(input.EndTime != null, it => it.OrderTime <= input.EndTime)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), it => it.OrderNo.Contains(input.OrderNo))
                .WhereIf(!string.IsNullOrWhiteSpace(input.SupplierId), it => it.SupplierId == input.SupplierId)
                .WhereIf(input.AuditStatus != AuditStatus.All, it => it.AuditStatus == input.AuditStatus)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword), it => it.OrderNo.Contains(input.Keyword) || it.TakeoverOrderNo.Contains(input.Keyword) || it.Remark.Contains(input.Keyword))
                .From<SupplierEntity>()
                .LeftJoin((m, s) => m.SupplierId == s.Id.ToString())
                .UsePage(input, out var total)
                .UseOrderByDescendingDefault(it => it.t1.OrderTime)
                .ToList<RejectMainDto>();
            // TotalCount is the unpaged count that UsePage returns.
            return new PageList<RejectMainDto>(rows, input) { TotalCount = total };
        }

        /// <summary>Lines with the goods' data and the order's time; the keyword matches goods code, name or batch number.</summary>
        public PageList<RejectListDto> GetRejectDetailList(BaseGetOrderDetailParam input)
        {
            // Only this query trims the keyword; a whitespace-only keyword becomes empty and adds
            // no filter.
            var kw = input.Keyword?.Trim();
            // The inner join drops lines with no main row in the same tenant. Unlike the main
            // list, the order number here must match exactly.
            var rows = Orm.Select<TradeRejectListEntity>().UseTenant(input)
                .From<TradeRejectMainEntity, GoodsBaseinfoEntity>()
                .InnerJoin((d, m, g) => d.OrderNo == m.OrderNo && d.TenantId == m.TenantId)
                .LeftJoin((d, m, g) => d.GoodCode == g.GoodCode && d.TenantId == g.TenantId)
                .WhereIf(!string.IsNullOrWhiteSpace(input.OrderNo), (d, m, g) => d.OrderNo == input.OrderNo)
                .WhereIf(!string.IsNullOrWhiteSpace(input.SupplierId), (d, m, g) => m.SupplierId == input.SupplierId)
                .WhereIf(input.AuditStatus != AuditStatus.All, (d, m, g) => m.AuditStatus == input.AuditStatus)
                .WhereIf(input.StartTime != null, (d, m, g) => m.OrderTime >= input.StartTime)
                .WhereIf(input.EndTime != null, (d, m, g) => m.OrderTime <= input.EndTime)
                .WhereIf(!string.IsNullOrWhiteSpace(kw), (d, m, g) => d.GoodCode.Contains(kw) || g.GoodName.Contains(kw) || d.BatchNo.Contains(kw))
                .UsePage(input, out var total)
                .OrderByDescending((d, m, g) => m.OrderTime).ThenBy((d, m, g) => d.Index)
                .ToList<RejectListDto>();
            return new PageList<RejectListDto>(rows, input) { TotalCount = total };
        }
    }
}
