/*
 * Saves a stock-count sheet (one header plus its lines) and approves it, posting the counted lines
 * to the batch stock ledger. CreateInventoryMain first completes each line's id, order number and
 * tenant. It then snapshots each line's book quantity and cost from GoodsBatchEntity and totals
 * the counted lines. Finally it inserts a new sheet or rewrites an existing unapproved one inside
 * a FreeSql unit of work. AuditInventoryMainAsync loads the header and refuses a sheet that is
 * already approved. A rejection writes only the header. An approval loads the counted lines and
 * hands them to ProcessBatchAudit in chunks of 50, each committed in its own unit of work.
 * AuditInventoryMain is a blocking wrapper over the async approval.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Dtos;
using Mapster;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Dals.Repository.Trade;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.InteropServices;
using Jalvanor.Erp.Models.Common.Interfaces;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 盘点单信息
    /// </summary>
    public partial class TradeInventoryDal : BaseDal<TradeInventoryMainEntity>
    {
        #region ===== 构造注入命名服务 =====
        /// <summary>
        /// GoodsBatchRepo writes the per-line batch ledger entries during approval, inside the unit
        /// of work passed to it by ProcessBatchAudit.
        /// </summary>
        private readonly Jalvanor.Erp.Dals.Repository.Trade.IGoodsBatchRepositoryService GoodsBatchRepo;
        private readonly Jalvanor.Erp.Dals.Repository.Trade.IAuditLogRepository AuditRepo;
        private readonly Jalvanor.Erp.Dals.Repository.Trade.IInventorySnapshotRepository SnapshotRepo;
        private readonly Jalvanor.Erp.Dals.Repository.Trade.IInventorySuspectQuery SuspectQuery;
        private readonly Jalvanor.Erp.Dals.Repository.IRepositoryBase<Jalvanor.Erp.Models.Entites.TradeInventorySignatureEntity> SignatureRepo;
        // 框架自有 UoW
        private readonly Jalvanor.Erp.Dals.Repository.IJalvanorUnitOfWork Uow;

        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="repo"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public TradeInventoryDal(IRepositoryBase<TradeInventoryMainEntity> repo, Jalvanor.Erp.Dals.Repository.Trade.IGoodsBatchRepositoryService goodsBatchRepo, Jalvanor.Erp.Dals.Repository.Trade.IAuditLogRepository auditRepo, Jalvanor.Erp.Dals.Repository.Trade.IInventorySnapshotRepository snapshotRepo, Jalvanor.Erp.Dals.Repository.Trade.IInventorySuspectQuery suspectQuery, Jalvanor.Erp.Dals.Repository.IRepositoryBase<Jalvanor.Erp.Models.Entites.TradeInventorySignatureEntity> signatureRepo, Jalvanor.Erp.Dals.Repository.IJalvanorUnitOfWork uow) : base(repo)
        {
            // Every dependency is null-checked, so a missing registration fails when the DAL is
            // built rather than at first use.
            GoodsBatchRepo = goodsBatchRepo ?? throw new ArgumentNullException(nameof(goodsBatchRepo));
            AuditRepo = auditRepo ?? throw new ArgumentNullException(nameof(auditRepo));
            SnapshotRepo = snapshotRepo ?? throw new ArgumentNullException(nameof(snapshotRepo));
            SuspectQuery = suspectQuery ?? throw new ArgumentNullException(nameof(suspectQuery));
            SignatureRepo = signatureRepo ?? throw new ArgumentNullException(nameof(signatureRepo));
            Uow = uow ?? throw new ArgumentNullException(nameof(uow));
        }

        // ===== 手动映射辅助方法 =====

        /// <summary>
        /// DTO → 主表实体手动映射（包含共享字段 + 盘点扩展字段 + Gsp 扩展字段）
        /// </summary>
        private static TradeInventoryMainEntity MapToMainEntity(InventoryMainDto m) => new TradeInventoryMainEntity
        {
            Id = m.Id,
            TenantId = m.TenantId,
            IsDeleted = m.IsDeleted,
            CreatorId = m.CreatorId,
            CreatorName = m.CreatorName,
            CreationTime = m.CreationTime,
            LastModifierId = m.LastModifierId,
            LastModificationTime = m.LastModificationTime,
            DataSyncStatus = m.DataSyncStatus,
            OrderType = m.OrderType,
            OrderNo = m.OrderNo,
            OrderTime = m.OrderTime,
            AuditStatus = m.AuditStatus,
            AuditorId = m.AuditorId,
            AuditorName = m.AuditorName,
            AuditTime = m.AuditTime,
            AuditRemark = m.AuditRemark,
            InventoryType = m.InventoryType,
            ResponsiblePersonId = m.ResponsiblePersonId,
            InventoryStartTime = m.InventoryStartTime,
            InventoryEndTime = m.InventoryEndTime,
            TotalDiffQuantity = m.TotalDiffQuantity,
            TotalDiffAmount = m.TotalDiffAmount,
            InventoryStatus = m.InventoryStatus,
            Remark = m.Remark,
            ExpansionProgress = m.ExpansionProgress,
            ExpansionStatus = m.ExpansionStatus,
            ParentInventoryId = m.ParentInventoryId,
            InventoryRound = m.InventoryRound,
            IsBlindMode = m.IsBlindMode,
            FreezePolicy = m.FreezePolicy,
            FreezeStartTime = m.FreezeStartTime,
            FreezeEndTime = m.FreezeEndTime,
            CategoryFilter = m.CategoryFilter,
            LocationFilter = m.LocationFilter,
            TotalCountedItems = m.TotalCountedItems,
            TotalDiffRows = m.TotalDiffRows,
            RecountBy = m.RecountBy,
            RowVersion = m.RowVersion,
            TraceCodeRequired = m.TraceCodeRequired,
            GspCategoryTag = m.GspCategoryTag,
            ParentWaitingCount = m.ParentWaitingCount,
        };

        /// <summary>
        /// DTO → 明细表实体手动映射
        /// </summary>
        private static TradeInventoryDetailEntity MapToDetailEntity(InventoryDetailDto d) => new TradeInventoryDetailEntity
        {
            // 共享基础字段
            Id = d.Id,
            TenantId = d.TenantId,
            IsDeleted = d.IsDeleted,
            CreatorId = d.CreatorId,
            CreatorName = d.CreatorName,
            CreationTime = d.CreationTime,
            LastModifierId = d.LastModifierId,
            LastModificationTime = d.LastModificationTime,
            DataSyncStatus = d.DataSyncStatus,
            OrderNo = d.OrderNo,
            GoodCode = d.GoodCode,
            BatchNo = d.BatchNo,
            IsChaiLing = d.IsChaiLing,
            TradingUnit = d.TradingUnit,
            Price = d.Price,
            TotalAmt = d.TotalAmt,
            CostPrice = d.CostPrice,
            MftDate = d.MftDate,
            UsefulDate = d.UsefulDate,
            MftDateEx = d.MftDateEx,
            UsefulDateEx = d.UsefulDateEx,
            SupplierId = d.SupplierId,
            Index = d.Index,
            // 盘点独有字段
            PreQuantity = d.PreQuantity,
            AfterQuantity = d.AfterQuantity,
            DiffReason = d.DiffReason,
            DiffHandleMethod = d.DiffHandleMethod,
            LocationCode = d.LocationCode,
            WarehouseId = d.WarehouseId,
            Remark = d.Remark,
            CountStatus = d.CountStatus,
            ScanCount = d.ScanCount,
            TraceCode = d.TraceCode,
            ScannedAt = d.ScannedAt,
            ScannedBy = d.ScannedBy,
            Round = d.Round,
            IsSuspect = d.IsSuspect,
            SuspectReason = d.SuspectReason,
            DiffTolerance = d.DiffTolerance,
            SignatureChainId = d.SignatureChainId,
            LastModifyRound = d.LastModifyRound,
        };

        /// <inheritdoc/>
        /// <remarks>创建盘点主表信息及也明细表</remarks>
        /// <param name="input"><inheritdoc/>入参对象</param>
        /// <returns><inheritdoc cref="InventoryMainDto"/></returns>
        /// <exception cref="Exception">异常</exception>
        public InventoryMainDto CreateInventoryMain(CreateInventoryParam input)
        {
            // The three guards reject, in turn, a null input or Info, a null header, and a null
            // line list; an empty line list passes here.
            if (input?.Info == null)
            {
                throw new ArgumentNullException(nameof(input), "盘点单信息不能为空");
            }
            if (input.Info?.Main == null)
            {
                throw new ArgumentNullException(nameof(input), "盘点单信息不能为空");
            }
            if (input.Info?.Details == null)
            {
                throw new ArgumentNullException(nameof(input), "盘点单明细不能为空");
            }

            // The header and line DTOs are mutated in place below, so the caller's objects carry
            // the snapshot values and totals afterwards.
            var TradeInventoryDto = input.Info.Main;
            var TradeInventoryDetailDtos = input.Info.Details;

            // Each line receives a new Guid if it has none and always takes the header's order
            // number. It inherits the header tenant only when its own tenant is null or empty.
            foreach (var item in TradeInventoryDetailDtos)
            {
                if (item.Id == Guid.Empty)
                {
                    item.Id = Guid.NewGuid();
                }
                item.OrderNo = TradeInventoryDto.OrderNo; // 确保明细表的单号与主表一致
                if (string.IsNullOrEmpty(item.TenantId))
                {
                    item.TenantId = TradeInventoryDto.TenantId;
                }
            }
            // -- 处理盘点前库存快照 --
            foreach (var detail in TradeInventoryDetailDtos)
            {
                // 规范化批号：null 归一化为空串
                var normalizedBatchNo = detail.BatchNo ?? string.Empty;
                // The normalized batch number is written back so the stored line and the query
                // below agree on empty string for "no batch".
                detail.BatchNo = normalizedBatchNo;

                // 商品编码 + 批号 + 拆零标识组合查询，获取精确的当前库存
                var goodsBathList = Orm
                    .Select<GoodsBatchEntity>()
                    .UseTenant(input)
                    .Where(x => x.GoodCode == detail.GoodCode && (x.BatchNo ?? string.Empty) == normalizedBatchNo && x.IsChaiLing == detail.IsChaiLing)
                    .ToList();

                // One line with no matching batch row aborts the whole call before any database
                // write, because the snapshot loop runs ahead of the unit of work.
                if (goodsBathList == null || goodsBathList.Count == 0)
                {
                    // 盘点商品必须在本店批次库存表中存在记录（系统盘点的前提是商品有库存基准）
                    throw new Exception($"商品编码 {detail.GoodCode}（批号 \"{normalizedBatchNo}\"）在本店批次库存表中无记录，请先通过采购入库建立批次后再盘点。");
                }

                // Choosing a batch row: with two matches S1 (stock 5) and S2 (stock 12) and a line
                // with no supplier, S2 is chosen; if the line's supplier is S1, S1 is chosen.
                GoodsBatchEntity goodsBath;
                if (goodsBathList.Count == 1)
                {
                    goodsBath = goodsBathList[0];
                }
                else
                {
                    // 多条匹配：优先按供应商匹配，其次取库存最大的那一条
                    goodsBath = goodsBathList.FirstOrDefault(b =>
                        !string.IsNullOrEmpty(detail.SupplierId) && b.SupplierId == detail.SupplierId)
                        ?? goodsBathList.OrderByDescending(b => b.StockQuantity).First();
                    // In the multi-match case the line's supplier is overwritten with the chosen
                    // batch's supplier, so later saves resolve to the same row.
                    detail.SupplierId = goodsBath.SupplierId;
                }

                if (goodsBath != null)
                {
                    // Book quantity and cost come from the chosen batch row at save time and
                    // replace whatever the client sent; calling this again re-snapshots them.
                    detail.PreQuantity = goodsBath.StockQuantity;
                    detail.CostPrice = goodsBath.CostPrice;
                }
                else
                {
                    // 库存快照为0
                    detail.PreQuantity = 0;
                    detail.CostPrice = 0m;
                }
            }
            // 核心计算：先过滤出有效明细，再统计（盘点数与账面差异，取账面数差异=盘点数-账面数）
            var effectiveDetails = TradeInventoryDetailDtos.Where(d => d.CountStatus == CountStatus.已盘).ToList();
            // Only counted lines enter the totals. Example: A has book 10, counted 8, cost 2.5,
            // giving -2 and -5.0; B has book 3, counted 5, cost 4, giving +2 and +8. The quantity
            // total is then 0 and the amount total is 3.0.
            TradeInventoryDto.TotalDiffQuantity = effectiveDetails.Sum(d => d.AfterQuantity - d.PreQuantity);
            TradeInventoryDto.TotalDiffAmount = effectiveDetails.Sum(d => (d.AfterQuantity - d.PreQuantity) * d.CostPrice);
            // 统计字段：盘点条目数与差异行数
            TradeInventoryDto.TotalCountedItems = effectiveDetails.Count;
            // Continuing the example, TotalCountedItems is 2 and TotalDiffRows is 2, since each
            // line differs even though the net quantity is zero.
            TradeInventoryDto.TotalDiffRows = effectiveDetails.Count(d => (d.AfterQuantity - d.PreQuantity) != 0);

            // This existence check picks the insert path or the update path. Each path re-checks
            // inside its unit of work and throws if the answer has changed.
            if (!Orm.Select<TradeInventoryMainEntity>().UseTenant(input).Any(it => it.OrderNo == TradeInventoryDto.OrderNo))
            {
                // The using declaration disposes the unit of work when this block ends, after the
                // Commit or Rollback below.
                using var _unit = Orm.CreateUnitOfWork();
                try
                {
                    //再次判断单号是否存在，存在抛异常
                    if (Orm.Select<TradeInventoryMainEntity>().UseTenant(input).Any(it => it.OrderNo == TradeInventoryDto.OrderNo))
                    { throw new Exception("订单编号已存在," + TradeInventoryDto.OrderNo + "！"); }
                    //-------------------判断通过--------------------------
                    _unit.Orm.Delete<TradeInventoryMainEntity>().UseTenant(input).Where(it => it.Id == TradeInventoryDto.Id).ExecuteAffrows();
                    // Any header with the same Id and any lines already carrying this order number
                    // are removed before the inserts, so the new rows do not meet leftovers under
                    // the same keys.
                    _unit.Orm.Delete<TradeInventoryDetailEntity>().UseTenant(input).Where(it => it.OrderNo == TradeInventoryDto.OrderNo).ExecuteAffrows();

                    // Mapster maps the DTOs to entities here; header and lines are inserted in one
                    // unit of work, so both land or neither does.
                    _unit.Orm.Insert<TradeInventoryMainEntity>(Mapster.TypeAdapter.Adapt<TradeInventoryMainEntity>(TradeInventoryDto)).ExecuteAffrows();
                    _unit.Orm.Insert<TradeInventoryDetailEntity>(Mapster.TypeAdapter.Adapt<List<TradeInventoryDetailEntity>>(TradeInventoryDetailDtos)).ExecuteAffrows();
                    _unit.Commit();
                }
                catch (Exception ex)
                {
                    // On any failure the inserts and deletes are rolled back and the exception
                    // propagates to the caller.
                    _unit.Rollback();
                    throw ex;
                }
            }
            else
            { //已存在单号
              //Orm UnitOfWork
                using var _unit = Orm.CreateUnitOfWork();
                {
                    // The approval check reads AuditStatus from both the incoming DTO and the
                    // stored header.
                    try
                    {
                        //再次判断单号是否存在，不存在抛异常
                        if (!Orm.Select<TradeInventoryMainEntity>().UseTenant(input).Any(it => it.OrderNo == TradeInventoryDto.OrderNo))
                        { throw new Exception($"未查询到订单编号，\r\n单号：{TradeInventoryDto.OrderNo}！"); }
                        //判断单据是否已经审核，已经审核抛异常；审核撤销操作单独一个方法
                        if (TradeInventoryDto.AuditStatus == AuditStatus.已审核 || Orm.Select<TradeInventoryMainEntity>().UseTenant(input).Any(it => it.OrderNo == TradeInventoryDto.OrderNo && it.AuditStatus == AuditStatus.已审核))
                        { throw new Exception($"单据已经审核，不允许进行单据调整，请执行反审核操作。\r\n单号：{TradeInventoryDto.OrderNo}！"); }
                        // The update path needs exactly one stored header for this order number
                        // under the tenant; zero or several stop the save.
                        var OrderNoInfo = Orm.Select<TradeInventoryMainEntity>().UseTenant(input).Where(it => it.OrderNo == TradeInventoryDto.OrderNo);
                        if (OrderNoInfo.Count() != 1)
                        { throw new Exception($"订单编号异常，查询到到订单数量不为1，\r\n单号：{TradeInventoryDto.OrderNo}！"); }
                        // An empty line list is refused only on this path; on the insert path a
                        // header with no lines is saved.
                        if (TradeInventoryDetailDtos == null || TradeInventoryDetailDtos.Count == 0)
                        { throw new Exception($"单据明细不能为空，\r\n单号：{TradeInventoryDto.OrderNo}！"); }
                        //-------------------修改单头--------------------------
                        _unit.Orm.Update<TradeInventoryMainEntity>().UseTenant(input).SetSource(Mapster.TypeAdapter.Adapt<TradeInventoryMainEntity>(TradeInventoryDto)).Where(it => it.OrderNo == TradeInventoryDto.OrderNo).ExecuteAffrows();
                        //-------------------修改单明细------------------------
                        string DetailIdList = string.Join(",", TradeInventoryDetailDtos.Select(it => it.Id));
                        // Stored lines are read so that rows no longer present in the incoming
                        // list can be removed before upserting.
                        var DbItemList = _unit.Orm.Select<TradeInventoryDetailEntity>().UseTenant(input).Where(it => it.OrderNo == TradeInventoryDto.OrderNo).ToList();
                        foreach (var item in DbItemList)
                        {
                            // Membership is tested by searching the comma-joined id text. With
                            // incoming ids "a,b", a stored row whose id text is not found in that
                            // string is deleted.
                            if (!DetailIdList.Contains(item.Id.ToString()))
                            {
                                _unit.Orm.Delete<TradeInventoryDetailEntity>().UseTenant(input).Where(it => it.OrderNo == TradeInventoryDto.OrderNo && it.Id == item.Id).ExecuteAffrows();
                            }
                        }
                        //DetailIdList存在的行项目Id进行更新和插入操作
                        foreach (var detail in TradeInventoryDetailDtos)
                        {
                            var EntityItem = Mapster.TypeAdapter.Adapt<TradeInventoryDetailEntity>(detail);
                            // Each incoming line is matched by Id alone: a stored row with that Id
                            // is overwritten from the DTO, otherwise a new row is inserted.
                            if (Orm.Select<TradeInventoryDetailEntity>().UseTenant(input).Any(it => it.Id == detail.Id))
                            {
                                _unit.Orm.Update<TradeInventoryDetailEntity>().UseTenant(input).SetSource(EntityItem).Where(it => it.Id == detail.Id).ExecuteAffrows();//更新已存在条目
                            }
                            else
                            { _unit.Orm.Insert<TradeInventoryDetailEntity>(EntityItem).ExecuteAffrows(); }//插入新的条目
                        }
                        // The header update, the line deletes and the upserts all commit together
                        // in this one unit of work.
                        _unit.Commit();//提交上面所有的操作
                    }
                    catch (Exception ex)
                    {
                        _unit.Rollback();//遇到了错误，回滚
                        throw ex;//向上抛出异常
                    }
                }
            }
            //返回保存后的样子
            return Orm.Select<TradeInventoryMainEntity>().UseTenant(input).Where(it => it.Id == TradeInventoryDto.Id).ToOne<InventoryMainDto>();
        }

        /// <inheritdoc/>
        /// <remarks>审核盘点单</remarks>
        /// <param name="input"><inheritdoc/>入参对象</param>
        /// <returns><inheritdoc cref="InventoryInfoDto"/></returns>
        /// <exception cref="Exception">异常</exception>
        [Repository.Transaction]
        public virtual async Task<InventoryInfoDto> AuditInventoryMainAsync(AuditInventoryParam input)
        {
            // Uses First, so a missing order number gives null and reaches the check below instead
            // of throwing inside the query.
            var mainEntity = Orm.Select<TradeInventoryMainEntity>()
            .UseTenant(input)
            .Where(t => t.OrderNo == input.OrderNo).First();
            if (mainEntity == null)
            {
                throw new Exception("未找到盘点单信息。");
            }
            else
            { //存在盘点单才进行审核
                // Only an already approved sheet is blocked; a previously rejected sheet can be
                // approved or rejected again.
                if (mainEntity.AuditStatus == AuditStatus.已审核)
                {
                    throw new Exception("盘点单已审核，不能重复审核,如需盘点，请点击\"反审核\"按钮");
                }
                // Any requested status other than Rejected becomes approved. For example, a
                // request carrying a pending status still approves the sheet.
                mainEntity.AuditStatus = input.AuditStatus == AuditStatus.Rejected ? AuditStatus.Rejected : AuditStatus.已审核;
                mainEntity.AuditorId = input.LoginStaffId; // 审核人ID
                mainEntity.AuditorName = input.LoginStaffName;// 审核人姓名
                mainEntity.AuditTime = input.AuditTime; // 审核时间
                // 审核拒绝只记录审核结果，不变更库存
                if (mainEntity.AuditStatus == AuditStatus.Rejected)
                {
                    // A rejection writes only status, auditor id and audit time, then returns
                    // early without touching lines or stock.
                    await Orm.Update<TradeInventoryMainEntity>().UseTenant(input)
                        .Set(it => it.AuditStatus, mainEntity.AuditStatus)
                        .Set(it => it.AuditorId, mainEntity.AuditorId)
                        .Set(it => it.AuditTime, mainEntity.AuditTime)
                        .Where(it => it.OrderNo == input.OrderNo)
                        .ExecuteAffrowsAsync();
                    return Orm.Select<TradeInventoryMainEntity>().UseTenant(input).Where(it => it.OrderNo == input.OrderNo).ToOne<InventoryInfoDto>();
                }
                // 审核通过才执行库存变更
                var details = Orm.Select<TradeInventoryDetailEntity>()
                .UseTenant(input)
                .Where(t => t.OrderNo == input.OrderNo)
                .Where(d => d.CountStatus == CountStatus.已盘)
                .ToList();
                // Throwing here leaves the database untouched, because the approved header is only
                // written later inside ProcessBatchAudit.
                if (details == null || details.Count == 0)
                {
                    throw new Exception("盘点单没有盘点商品信息。");
                }
                var ado = Orm.Ado;
                // CommandTimeout 180秒（3分钟）
                _ = ado.CommandTimeout = 180;
                // ===== >50条明细时分批处理，避免单批时间过长导致事务超时 =====
                const int batchSize = 50;
                var orderNo = mainEntity.OrderNo;

                // The threshold is the literal 50, equal to batchSize, so exactly 50 counted lines
                // still use the single unit of work and 51 switch to batches.
                if (details.Count > 50)
                {
                    // 多批处理模式：每批独立 UoW，批次间 Sleep 50ms 防止持续压力
                    var batches = BulkSnapshotHelper.SplitInto(details, batchSize);
                    foreach (var batch in batches)
                    {
                        // Each batch gets its own unit of work, so a failure in one batch leaves
                        // earlier batches committed and stops the loop.
                        using var _unitOfWork = Orm.CreateUnitOfWork(BulkSnapshotHelper.SINGLE_TRANSACTION_TIMEOUT_SECONDS);
                        await ProcessBatchAudit(_unitOfWork, ado, mainEntity, input, batch, orderNo);
                        // The 50 ms pause follows every batch, the last one included.
                        await Task.Delay(50);
                    }
                }
                else
                {
                    // 单批处理模式（≤50条）：一个 UoW 完成全部步骤
                    using var _unitOfWork = Orm.CreateUnitOfWork(BulkSnapshotHelper.SINGLE_TRANSACTION_TIMEOUT_SECONDS);
                    // With 50 lines or fewer, the header update, all ledger entries and the
                    // check-time stamps commit or roll back as one unit.
                    await ProcessBatchAudit(_unitOfWork, ado, mainEntity, input, details, orderNo);
                }
            }

            // ===== 返回最新单据状态 =====
            return Orm.Select<TradeInventoryMainEntity>().UseTenant(input).Where(it => it.OrderNo == input.OrderNo).ToOne<InventoryInfoDto>();
        }

        /// <summary>
        /// 审核盘点单（同步调用）
        /// </summary>
        /// <param name="input">入参对象</param>
        /// <returns></returns>
        public InventoryInfoDto AuditInventoryMain(AuditInventoryParam input)
        {
            // Blocks the calling thread until the async approval finishes; exceptions surface
            // directly rather than wrapped in an AggregateException.
            return AuditInventoryMainAsync(input).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Posts one batch of counted lines in its own unit of work: writes the approval held on
        /// mainEntity onto the sheet, enters each line in the batch ledger as
        /// AuditInventoryAsync does, stamps the batches' check time and commits. A
        /// failure rolls back this batch only; batches already committed stay.
        /// </summary>
        private async Task ProcessBatchAudit(FreeSql.IUnitOfWork uow, FreeSql.IAdo ado, TradeInventoryMainEntity mainEntity, AuditInventoryParam input, List<TradeInventoryDetailEntity> details, string orderNo)
        {
            try
            {
                // Every batch rewrites the same header fields with the same values, so the header
                // outcome does not depend on which batch commits last.
                await uow.Orm.Update<TradeInventoryMainEntity>().UseTenant(input)
                    .Set(it => it.AuditStatus, mainEntity.AuditStatus)
                    .Set(it => it.AuditorId, mainEntity.AuditorId)
                    .Set(it => it.AuditTime, mainEntity.AuditTime)
                    .Where(it => it.OrderNo == orderNo)
                    .ExecuteAffrowsAsync();
                foreach (var detail in details)
                {
                    // The unit of work is passed so each ledger write joins this batch's
                    // transaction and is rolled back with it.
                    GoodsBatchRepo.CreateGoodsBatchRecord(uow, input, mainEntity, detail, OrderType.InventoryCert, mainEntity.AuditStatus);
                }
                // One timestamp is taken per batch, so all batch rows touched by this batch share
                // the same last-check time.
                var dtNow = DateTime.Now;
                // Anonymous-type equality removes duplicate keys. Two lines with the same good
                // code, batch number and split flag cause one update, and a null batch number is
                // treated as empty.
                foreach (var bk in details.Select(d => new { d.GoodCode, BatchNo = d.BatchNo ?? string.Empty, d.IsChaiLing }).Distinct().ToList())
                {
                    await uow.Orm.Update<GoodsBatchEntity>().UseTenant(input)
                        .Set(b => b.LatelyChkTime, dtNow)
                        .Where(b => b.GoodCode == bk.GoodCode && b.BatchNo == bk.BatchNo && b.IsChaiLing == bk.IsChaiLing)
                        .ExecuteAffrowsAsync();
                }
                uow.Commit();
            }
            catch
            {
                // The rollback covers the header update, the ledger entries and the stamps of this
                // batch. A bare throw rethrows the original exception unchanged.
                uow.Rollback();
                throw;
            }
        }
    }
}
