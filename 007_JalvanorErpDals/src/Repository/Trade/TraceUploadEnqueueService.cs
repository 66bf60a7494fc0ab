/*
 * Queues pending trace-upload rows for a bill's trace codes within the caller's unit of work. The
 * order type selects a rule from TraceUploadMapping, which gives the upload type, bill type,
 * return flag and the source of each party. ResolveEnt fills the sender and receiver from either
 * the store's enterprise id in system settings or the bill's supplier, which ResolveSupplierEntId
 * looks up. Duplicate codes collapse to one row each, and a tenant, bill and upload type that
 * already has rows is not queued again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreeSql;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 追溯上传队列服务 —— 在单据提交的同一事务里入队。
    /// 依据 TraceUploadMapping 写入待上传(pending)队列记录，幂等去重。
    /// </summary>
    public class TraceUploadEnqueueService : ITraceUploadEnqueueService
    {
        /// <summary>
        /// Supplies the settings from which the store's enterprise id is read.
        /// </summary>
        private readonly ISystemContext SystemContext;

        public TraceUploadEnqueueService(ISystemContext systemContext)
        {
            // A null context is rejected at construction.
            SystemContext = systemContext ?? throw new ArgumentNullException(nameof(systemContext));
        }

        public int EnqueueIfNeeded(
            IUnitOfWork uow,
            string tenantId,
            string orderNo,
            OrderType orderType,
            IReadOnlyList<TradeMoncodeEntity> moncodes)
        {
            if (uow == null) throw new ArgumentNullException(nameof(uow));
            if (string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(orderNo))
                return 0;

            var rule = TraceUploadMapping.Get(orderType);
            // An order type with no mapping rule is not uploaded, and 0 is returned.
            if (rule == null) return 0;

            // Unlike the download queue, every non-blank code is kept whatever its package level.
            // Within each group of duplicates, the first entry in input order wins.
            var list = moncodes?
                .Where(m => m != null && !string.IsNullOrWhiteSpace(m.MonCode))
                .GroupBy(m => m.MonCode)
                .Select(g => g.First())
                .ToList() ?? new List<TradeMoncodeEntity>();

            if (list.Count == 0) return 0;

            // 幂等：该租户+单据号+上传类型已有队列记录则不重复
            var existed = uow.Orm.Select<TraceUploadQueueEntity>()
                .Where(q => q.TenantId == tenantId && q.BillCode == orderNo && q.UploadType == rule.UploadTypeText)
                .Any();
            if (existed) return 0;

            // 门店企业码取自系统设置 AlibabaEntId
            var ent = SystemContext.Settings;
            // Missing settings or a missing enterprise id yield an empty string rather than null.
            var storeEnt = ent?.AlibabaEntId ?? string.Empty;

            // 供应商 entId：按单据类型查询供应商档案
            var supplierEntId = ResolveSupplierEntId(uow, tenantId, orderType, orderNo);

            var fromUser = ResolveEnt(rule.From, storeEnt, supplierEntId);
            var toUser = ResolveEnt(rule.To, storeEnt, supplierEntId);

            // All rows share the order time of the first kept code, or the current time if it has
            // none, and this value fills both BillTime and SaleTime.
            var billTime = list[0].OrderTime ?? DateTime.Now;
            var now = DateTime.Now;
            var records = list.Select(mc => new TraceUploadQueueEntity
            {
                Id = Guid.NewGuid().ToString(),
                TenantId = tenantId,
                OrderNo = orderNo,
                BillCode = orderNo,
                OrderType = orderType,
                UploadType = rule.UploadTypeText,
                BillType = (int)rule.BillType,
                BillTime = billTime,
                SaleTime = billTime,
                GoodCode = mc.GoodCode ?? string.Empty,
                BatchNo = mc.BatchNo ?? string.Empty,
                TraceCode = mc.MonCode,
                Quantity = 1,
                FromUserId = fromUser,
                ToUserId = toUser,
                PhysicType = 3,
                IsReturn = rule.IsReturn,
                UploadStatus = "pending",
                RetryCount = 0,
                CreationTime = now
            }).ToList();

            // The insert joins or begins the unit of work's transaction, so the queue rows commit
            // or roll back with the bill.
            uow.Orm.Insert(records)
                .WithTransaction(uow.GetOrBeginTransaction(true))
                .ExecuteAffrows();

            return records.Count;
        }

        private static string ResolveEnt(TraceEntSource src, string storeEnt, string supplierEnt)
        {
            if (src == TraceEntSource.Store) return storeEnt;
            if (src == TraceEntSource.Supplier) return supplierEnt;
            // Any source other than Store or Supplier leaves that party's id empty.
            return string.Empty;
        }

        private string ResolveSupplierEntId(IUnitOfWork uow, string tenantId, OrderType orderType, string orderNo)
        {
            string supplierId = null;
            // Only AtBuyin and AtSalertn look up a supplier id, from TradeBuyinMainEntity and
            // TradeRtnoutMainEntity respectively. Every other order type leaves the id null, which
            // ends in an empty string.
            if (orderType == OrderType.AtBuyin)
            {
                supplierId = uow.Orm.Select<TradeBuyinMainEntity>()
                    .Where(m => m.TenantId == tenantId && m.OrderNo == orderNo)
                    .First(m => m.SupplierId);
            }
            else if (orderType == OrderType.AtSalertn)
            {
                supplierId = uow.Orm.Select<TradeRtnoutMainEntity>()
                    .Where(m => m.TenantId == tenantId && m.OrderNo == orderNo)
                    .First(m => m.SupplierId);
            }

            if (string.IsNullOrWhiteSpace(supplierId)) return string.Empty;
            // The supplier id is stored as text but matched against the Guid key of
            // SupplierEntity, so a value that does not parse is treated as no supplier.
            if (!Guid.TryParse(supplierId, out var sid)) return string.Empty;

            var entId = uow.Orm.Select<SupplierEntity>()
                .Where(s => s.TenantId == tenantId && s.Id == sid)
                .First(s => s.EntId);
            return string.IsNullOrWhiteSpace(entId) ? string.Empty : entId;
        }
    }
}
