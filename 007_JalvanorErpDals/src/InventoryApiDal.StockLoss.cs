/*
 * Reads, saves, audits and deletes stock loss, destruction and overflow records
 * (StockChangeDetailEntity) for the current user's tenant, and every query is filtered by
 * CurrentUser.TenantId. A record is saved as Pending with its quantities signed by Trdype. It may
 * be edited or deleted only while Pending, and AuditStockLossAsync finalises it once. Only an
 * approval touches stock: it looks up the goods and the whole-package or split (ChaiLing) batch,
 * builds one adjustment detail per non-zero quantity through BuildAdjustDetail, and hands each to
 * GoodsBatchRepo in the same FreeSql unit of work. SaveAndAuditStockLossAsync chains the save and
 * the audit, while GetStockLossDetail is a read-only view joining the record with auditor, goods,
 * batch and supplier data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using FreeSql;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Inventory;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    public partial class InventoryApiDal : BaseDal<GoodsBatchEntity>
    {
        /// <summary>
        /// Builds the detail view from separate single-row queries rather than a join. Any lookup
        /// that finds nothing leaves the matching DTO fields at their defaults, and the method
        /// returns null only when the record itself is absent in this tenant.
        /// </summary>
        public StockLossDetailDto GetStockLossDetail(Guid id)
        {
            var tenantId = CurrentUser.TenantId;
            var entity = Orm.Select<StockChangeDetailEntity>()
                .Where(s => s.TenantId == tenantId && s.Id == id)
                .First();

            if (entity == null)
                return null;

            // Stored quantities carry a sign (negative for SY and XH, positive for BY, as saved
            // below), so Math.Abs shows the entered amount: a stored -5 displays as 5, and a null
            // quantity shows as 0.
            var dto = new StockLossDetailDto
            {
                Id = entity.Id,
                OrderNo = entity.OrderNo ?? string.Empty,
                Trdype = entity.Trdype ?? string.Empty,
                AdjTime = entity.AdjTime,
                GoodCode = entity.GoodCode ?? string.Empty,
                GoodStdCode = entity.GoodStdCode ?? string.Empty,
                BatchNo = entity.BatchNo ?? string.Empty,
                AllStcAdjQty = Math.Abs(entity.AllStcAdjQty.GetValueOrDefault()),
                ChaiLingStcAdjQty = Math.Abs(entity.ChaiLingStcAdjQty.GetValueOrDefault()),
                AuditStatus = entity.AuditStatus,
                AuditorId = entity.AuditorId ?? string.Empty,
                AuditTime = entity.AuditTime,
                AuditRemark = entity.AuditRemark ?? string.Empty,
                CreationTime = entity.CreationTime,
                CreatorName = entity.CreatorName ?? string.Empty
            };

            // AuditorId is kept as a string, so the name is looked up only when it parses as a
            // Guid; otherwise AuditorName is not set here.
            if (!string.IsNullOrEmpty(dto.AuditorId) && Guid.TryParse(dto.AuditorId, out var auditorGid))
            {
                var auditor = Orm.Select<UserAccountEntity>()
                    .Where(u => u.TenantId == tenantId && u.Id == auditorGid)
                    .First();
                dto.AuditorName = auditor?.UserName ?? string.Empty;
            }

            // Goods and batch lookups use dto.GoodCode and dto.BatchNo, which were coalesced to
            // empty strings, so a record without a code simply matches nothing.
            var goods = Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && g.GoodCode == dto.GoodCode)
                .First();
            if (goods != null)
            {
                dto.GoodName = goods.GoodName ?? string.Empty;
                dto.Spec = goods.Spec ?? string.Empty;
                dto.Factory = goods.Factory ?? string.Empty;
                dto.PackageSpec = goods.PackageSpec ?? string.Empty;
                dto.Unit = goods.Unit ?? string.Empty;
                dto.ChaiLingUnit = goods.ChaiLingUnit ?? string.Empty;
                dto.ChaiLingRate = goods.ChaiLingRate;
            }

            // Each goods code and batch number can have a whole-package batch (IsChaiLing false)
            // and a split batch (IsChaiLing true); both are read so the view can show both stock
            // levels.
            var batch = Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId && b.GoodCode == dto.GoodCode && b.BatchNo == dto.BatchNo && b.IsChaiLing == false)
                .First();

            var chaiLingBatch = Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId && b.GoodCode == dto.GoodCode && b.BatchNo == dto.BatchNo && b.IsChaiLing == true)
                .First();

            if (batch != null)
            {
                dto.CostPrice = batch.CostPrice;
                dto.MftDate = batch.MftDate;
                dto.UsefulDate = batch.UsefulDate;
                dto.CurrentNormalStock = batch.StockQuantity;
                // The supplier name comes only from the whole-package batch, and only when its
                // SupplierId parses as a Guid.
                if (!string.IsNullOrEmpty(batch.SupplierId) && Guid.TryParse(batch.SupplierId, out var supId))
                {
                    var supplier = Orm.Select<SupplierEntity>()
                        .Where(s => s.TenantId == tenantId && s.Id == supId)
                        .First();
                    dto.SupplierName = supplier?.SupplierName ?? string.Empty;
                }
            }

            if (chaiLingBatch != null)
            {
                dto.ChaiLingCostPrice = chaiLingBatch.CostPrice;
                dto.CurrentChaiLingStock = chaiLingBatch.StockQuantity;
                // When there is no whole-package batch, CostPrice stays zero, so the split batch
                // supplies cost and dates. The same happens if the whole-package batch exists but
                // has a zero cost; its dates are then replaced by the split batch's dates as well.
                if (dto.CostPrice == decimal.Zero)
                {
                    dto.CostPrice = chaiLingBatch.CostPrice;
                    dto.MftDate = chaiLingBatch.MftDate;
                    dto.UsefulDate = chaiLingBatch.UsefulDate;
                }
            }

            return dto;
        }

        /// <summary>
        /// 报损报溢单保存（新增/更新）。
        /// 当数量全部为 0 时抛异常，前端须给出提示。
        /// </summary>
        [Transaction]
        public virtual async Task<Guid> SaveStockLossAsync(StockLossSaveParam input)
        {
            // Validation rejects negative amounts and an all-zero entry: AllStcAdjQty 0 with
            // ChaiLingStcAdjQty 0 throws, while 0 and 3 passes. Only SY, XH and BY are accepted as
            // Trdype.
            if (input == null) throw new ArgumentNullException(nameof(input));
            if (string.IsNullOrWhiteSpace(input.GoodCode)) throw new Exception("商品编码不能为空");
            if (string.IsNullOrWhiteSpace(input.BatchNo)) throw new Exception("批号不能为空");
            if (input.AllStcAdjQty < 0 || input.ChaiLingStcAdjQty < 0) throw new Exception("数量不能为负数");
            if (input.AllStcAdjQty == 0 && input.ChaiLingStcAdjQty == 0) throw new Exception("整包装与拆零数量至少录入一项");
            if (input.Trdype != "SY" && input.Trdype != "XH" && input.Trdype != "BY") throw new Exception($"不支持的单据类型: {input.Trdype}");

            // 报损/销毁/报溢均只录入绝对值，方向由 Trdype 决定
            // SY(delta=-1) 报损，XH(delta=-1) 销毁=库存减少，BY(delta=+1) 报溢=库存增加
            int delta = input.Trdype == "BY" ? 1 : -1;
            // Worked example: SY with 5 whole packages stores -5, and BY with 5 stores +5; the
            // split quantity gets the same sign.
            int allQtySigned = delta * input.AllStcAdjQty;
            int chaiLingQtySigned = delta * input.ChaiLingStcAdjQty;
            string tenantId = CurrentUser.TenantId;
            var uow = Uow.FreeSqlUnitOfWork;

            // A missing or empty Id means a new record; any other Id is treated as an edit of an
            // existing record, which must be found in this tenant.
            if (!input.Id.HasValue || input.Id.Value == Guid.Empty)
            {
                // XH gets its own number series; SY and BY both use DOC_SY.
                var orderType = input.Trdype == "XH" ? OrderType.DOC_XH : OrderType.DOC_SY;
                var orderNo = CreateOrderNo(new CreateOrdernoParam { TenantId = tenantId, OrderType = orderType });
                // New records start Pending with AdjTime null; AdjTime is filled only when
                // AuditStockLossAsync approves.
                var entity = new StockChangeDetailEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    OrderNo = orderNo,
                    AdjTime = null,
                    GoodCode = input.GoodCode,
                    BatchNo = input.BatchNo,
                    GoodStdCode = input.GoodStdCode ?? string.Empty,
                    AllStcAdjQty = allQtySigned,
                    ChaiLingStcAdjQty = chaiLingQtySigned,
                    Trdype = input.Trdype,
                    OpratorType = (sbyte)0,
                    AuditStatus = AuditStatus.Pending,
                    AuditorId = input.AuditorId ?? string.Empty,
                    AuditRemark = input.AuditRemark ?? string.Empty,
                    IsDeleted = false
                };
                await uow.Orm.Insert(entity).ExecuteAffrowsAsync();
                return entity.Id;
            }

            var existing = await uow.Orm.Select<StockChangeDetailEntity>()
                .Where(s => s.TenantId == tenantId && s.Id == input.Id.Value)
                .FirstAsync();
            if (existing == null) throw new Exception("单据不存在");
            // Only Pending records may be edited, which keeps approved stock movements and the
            // record describing them in step.
            if (existing.AuditStatus != AuditStatus.Pending) throw new Exception("已审核的单据不允许修改");

            // 为兼容历史数据：若存量单据无单号则补生成
            var finalOrderNo = string.IsNullOrEmpty(existing.OrderNo)
                ? CreateOrderNo(new CreateOrdernoParam
                {
                    TenantId = tenantId,
                    OrderType = input.Trdype == "XH" ? OrderType.DOC_XH : OrderType.DOC_SY
                })
                : existing.OrderNo;

            // The update rewrites the editable fields but leaves AuditStatus, AdjTime and creation
            // data untouched, so an edit cannot approve a record.
            await uow.Orm.Update<StockChangeDetailEntity>()
                .Set(s => s.GoodCode, input.GoodCode)
                .Set(s => s.BatchNo, input.BatchNo)
                .Set(s => s.GoodStdCode, input.GoodStdCode ?? string.Empty)
                .Set(s => s.AllStcAdjQty, allQtySigned)
                .Set(s => s.ChaiLingStcAdjQty, chaiLingQtySigned)
                .Set(s => s.Trdype, input.Trdype)
                .Set(s => s.OrderNo, finalOrderNo)
                .Set(s => s.AuditorId, input.AuditorId ?? string.Empty)
                .Set(s => s.AuditRemark, input.AuditRemark ?? string.Empty)
                .Where(s => s.TenantId == tenantId && s.Id == input.Id.Value)
                .ExecuteAffrowsAsync();

            return input.Id.Value;
        }

        /// <summary>
        /// Finalises a Pending record exactly once: Approved applies the stock change and stamps
        /// AdjTime, while Rejected only records the decision. Failures are reported by throwing, so
        /// a call that completes always returns true.
        /// </summary>
        [Transaction]
        public virtual async Task<bool> AuditStockLossAsync(Guid id, AuditStatus targetStatus, string auditRemark)
        {
            if (targetStatus != AuditStatus.Approved && targetStatus != AuditStatus.Rejected)
                throw new Exception("无效的审核状态");

            var tenantId = CurrentUser.TenantId;
            var uow = Uow.FreeSqlUnitOfWork;

            var record = await uow.Orm.Select<StockChangeDetailEntity>()
                .Where(s => s.TenantId == tenantId && s.Id == id)
                .FirstAsync();
            if (record == null) throw new Exception("单据不存在");

            if (record.AuditStatus != AuditStatus.Pending)
                throw new Exception("该单据已审核，审核结果不可更改");

            // The auditor must already be stored on the record from the save; it is not taken from
            // the caller here.
            if (string.IsNullOrEmpty(record.AuditorId))
                throw new Exception("未选择审核员，无法审核");

            if (targetStatus == AuditStatus.Approved)
            {
                // 报損报溢为本地单据，库存动作发生在审核时。
                var qty = Math.Abs(record.AllStcAdjQty.GetValueOrDefault());
                var chaiLingQty = Math.Abs(record.ChaiLingStcAdjQty.GetValueOrDefault());
                var orderType = record.Trdype == "XH" ? OrderType.DOC_XH : OrderType.DOC_SY;

                int signedQty;
                int signedChaiLingQty;
                if (record.Trdype == "XH" || record.Trdype == "BY")
                {
                    signedQty = qty;
                    signedChaiLingQty = chaiLingQty;
                }
                else
                {
                    signedQty = -qty;
                    signedChaiLingQty = -chaiLingQty;
                }

                var orderNo = record.OrderNo;
                // A record saved without a number gets one now, and it is written back so that the
                // record and the batch records created below share the same OrderNo.
                if (string.IsNullOrEmpty(orderNo))
                {
                    orderNo = CreateOrderNo(new CreateOrdernoParam
                    {
                        TenantId = tenantId,
                        OrderType = record.Trdype == "XH" ? OrderType.DOC_XH : OrderType.DOC_SY
                    });
                    await uow.Orm.Update<StockChangeDetailEntity>()
                        .Set(s => s.OrderNo, orderNo)
                        .Where(s => s.TenantId == tenantId && s.Id == record.Id)
                        .ExecuteAffrowsAsync();
                    record.OrderNo = orderNo;
                }

                var goodsInfo = await uow.Orm.Select<GoodsBaseinfoEntity>()
                    .Where(g => g.TenantId == tenantId && g.GoodCode == record.GoodCode)
                    .FirstAsync();
                // Goods data is required because it supplies the trading unit for each adjustment
                // line.
                if (goodsInfo == null)
                    throw new Exception($"商品资料不存在，无法审核。商品编码:{record.GoodCode}");

                // The record stands in as the trade header: its Id and OrderNo are reused, and no
                // supplier is set at header level. Both batch calls below share this header.
                var inlineMain = new BaseTradeMainEntity
                {
                    Id = record.Id,
                    TenantId = tenantId,
                    OrderNo = orderNo,
                    OrderTime = DateTime.Now,
                    OrderType = orderType,
                    SupplierId = string.Empty
                };

                // Each side is processed only when its quantity is non-zero, and its batch must
                // already exist. Example: a stored whole quantity of -3 and split quantity of 0 on
                // SY yields one call with -3 and no split lookup.
                if (qty > 0)
                {
                    var batch = await uow.Orm.Select<GoodsBatchEntity>()
                        .Where(b => b.TenantId == tenantId && b.GoodCode == record.GoodCode && b.BatchNo == record.BatchNo && b.IsChaiLing == false)
                        .FirstAsync();
                    if (batch == null)
                        throw new Exception($"批次不存在，无法审核。商品:{record.GoodCode} 批号:{record.BatchNo} 整包装");

                    var detail = BuildAdjustDetail(record, signedQty, false, goodsInfo.Unit ?? string.Empty,
                        batch.SupplierId ?? string.Empty, batch.MftDate, batch.UsefulDate, batch.CostPrice);

                    GoodsBatchRepo.CreateGoodsBatchRecord(uow,
                        new BaseParam { TenantId = tenantId },
                        inlineMain, detail, orderType, AuditStatus.Approved);
                }

                if (chaiLingQty > 0)
                {
                    var subBatch = await uow.Orm.Select<GoodsBatchEntity>()
                        .Where(b => b.TenantId == tenantId && b.GoodCode == record.GoodCode && b.BatchNo == record.BatchNo && b.IsChaiLing == true)
                        .FirstAsync();
                    if (subBatch == null)
                        throw new Exception($"批次不存在，无法审核。商品:{record.GoodCode} 批号:{record.BatchNo} 拆零");

                    var detail = BuildAdjustDetail(record, signedChaiLingQty, true, goodsInfo.ChaiLingUnit ?? string.Empty,
                        subBatch.SupplierId ?? string.Empty, subBatch.MftDate, subBatch.UsefulDate, subBatch.CostPrice);

                    GoodsBatchRepo.CreateGoodsBatchRecord(uow,
                        new BaseParam { TenantId = tenantId },
                        inlineMain, detail, orderType, AuditStatus.Approved);
                }
            }

            // Runs for both outcomes. The remark passed in wins, and a null remark keeps the one
            // stored on the record. AdjTime is set on approval and cleared on rejection.
            await uow.Orm.Update<StockChangeDetailEntity>()
                .Set(s => s.AuditStatus, targetStatus)
                .Set(s => s.AuditTime, DateTime.Now)
                .Set(s => s.AuditRemark, auditRemark ?? record.AuditRemark ?? string.Empty)
                .Set(s => s.AdjTime, targetStatus == AuditStatus.Approved ? (DateTime?)DateTime.Now : null)
                .Where(s => s.TenantId == tenantId && s.Id == id)
                .ExecuteAffrowsAsync();

            return true;
        }

        /// <summary>
        /// Saves first and then audits the id the save returned, so a record is created as Pending
        /// and finalised in one call. If validation or saving throws, no audit happens.
        /// </summary>
        [Transaction]
        public virtual async Task<Guid> SaveAndAuditStockLossAsync(StockLossSaveParam input, AuditStatus targetStatus, string auditRemark)
        {
            if (input == null) throw new ArgumentNullException(nameof(input));
            // The audit status is also checked up front, so an invalid target fails before
            // anything is saved.
            if (targetStatus != AuditStatus.Approved && targetStatus != AuditStatus.Rejected)
                throw new Exception("无效的审核状态");

            var savedId = await SaveStockLossAsync(input);
            await AuditStockLossAsync(savedId, targetStatus, auditRemark);
            return savedId;
        }

        /// <summary>
        /// Maps the record to one adjustment line for a single batch side. Price and CostPrice both
        /// take the batch cost, and TotalAmt follows the sign of the quantity: a cost of 2.50 with
        /// quantity -3 gives -7.50. The line reuses the record's Id and creator fields, and
        /// MftDateEx and UsefulDateEx are left empty.
        /// </summary>
        private static StockChangeDetailAdjustAdapter BuildAdjustDetail(
            StockChangeDetailEntity record,
            int quantity,
            bool isChaiLing,
            string tradingUnit,
            string supplierId,
            DateTime mftDate,
            DateTime usefulDate,
            decimal costPrice)
        {
            return new StockChangeDetailAdjustAdapter
            {
                Id = record.Id,
                TenantId = record.TenantId,
                CreatorId = record.CreatorId ?? string.Empty,
                CreatorName = record.CreatorName ?? string.Empty,
                CreationTime = record.CreationTime,

                GoodCode = record.GoodCode ?? string.Empty,
                BatchNo = record.BatchNo ?? string.Empty,
                IsChaiLing = isChaiLing,
                TradingUnit = tradingUnit ?? string.Empty,
                Quantity = quantity,
                Price = costPrice,
                CostPrice = costPrice,
                TotalAmt = costPrice * quantity,
                MftDate = mftDate,
                UsefulDate = usefulDate,
                MftDateEx = string.Empty,
                UsefulDateEx = string.Empty,

                SupplierId = supplierId ?? string.Empty
            };
        }

        /// <summary>
        /// Deletes a record only while it is Pending, so approved or rejected records stay in
        /// place.
        /// </summary>
        [Transaction]
        public virtual async Task<bool> DeleteStockLossAsync(Guid id)
        {
            var tenantId = CurrentUser.TenantId;
            var uow = Uow.FreeSqlUnitOfWork;
            var entity = await uow.Orm.Select<StockChangeDetailEntity>()
                .Where(s => s.TenantId == tenantId && s.Id == id)
                .FirstAsync();
            if (entity == null) throw new Exception("单据不存在");
            if (entity.AuditStatus != AuditStatus.Pending) throw new Exception("已审核的单据不允许删除");

            await uow.Orm.Delete<StockChangeDetailEntity>()
                .Where(s => s.TenantId == tenantId && s.Id == id)
                .ExecuteAffrowsAsync();

            return true;
        }
    }
}
