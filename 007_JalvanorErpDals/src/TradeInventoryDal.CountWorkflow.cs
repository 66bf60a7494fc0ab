/*
 * Persists the stock-count workflow for inventory main and detail rows through FreeSql: recount
 * children reporting back to their parent, bulk-marking uncounted lines, freeze and thaw,
 * versioned detail saves, signatures, and probing for suspect transactions. The write methods that
 * build FreeSql commands themselves carry [Transaction] and take their IFreeSql from
 * Uow.FreeSqlUnitOfWork, so their reads and writes share one unit of work. The two read-only
 * methods go through OrmDb.Instance.Fsql instead. The selects and updates built here are narrowed
 * with UseTenant on the passed parameter. SaveDetailsWithVersionAsync expects the caller to send
 * back the RowVersion it last received and returns the one to use on the next save.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Dals.Repository.Trade;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals
{
    public partial class TradeInventoryDal : BaseDal<TradeInventoryMainEntity>
    {
        /// <summary>
        /// 复盘子单完成后回写父单：父单等待子单数减一，全部完成时父单置为盘点完成。
        /// 使用单一 IFreeSql，各步操作共用同一工作单元。
        /// </summary>
        [Transaction]
        public virtual async Task OnRecountChildCompletedAsync(Guid childId, BaseParam input)
        {
            var fsql = Uow.FreeSqlUnitOfWork.Orm;
            var child = await fsql.Select<TradeInventoryMainEntity>()
                .UseTenant(input)
                .Where(m => m.Id == childId)
                .FirstAsync();
            // A missing child, or a child with no parent id, ends the call silently with nothing
            // written.
            if (child == null || string.IsNullOrEmpty(child.ParentInventoryId)) return;

            // Guid.Parse throws if the stored parent id is not a GUID string, which fails the
            // whole transaction.
            var parentId = Guid.Parse(child.ParentInventoryId);
            // ForUpdate locks the parent row until the transaction ends, so children finishing at
            // the same time take turns decrementing the counter instead of both reading the same
            // value.
            var parent = await fsql.Select<TradeInventoryMainEntity>()
                .UseTenant(input)
                .Where(m => m.Id == parentId)
                .WithTransaction(Uow.FreeSqlUnitOfWork.GetOrBeginTransaction())
                .ForUpdate()
                .FirstAsync();
            if (parent == null) return;

            // Clamped at zero. A count of 3 becomes 2, and a count of 1 becomes 0. A count already
            // at 0 would give -1, so it stays 0 and the parent is again marked completed.
            int newWaiting = Math.Max(0, parent.ParentWaitingCount - 1);

            // 所有子单完成 → 父单置为盘点完成
            if (newWaiting == 0)
            {
                await fsql.Update<TradeInventoryMainEntity>()
                    .UseTenant(input)
                    .Set(m => m.ParentWaitingCount, 0)
                    .Set(m => m.InventoryStatus, InventoryStatus.InventoryCompleted)
                    .Where(m => m.Id == parentId)
                    .ExecuteAffrowsAsync();
            }
            else
            {
                await fsql.Update<TradeInventoryMainEntity>()
                    .UseTenant(input)
                    .Set(m => m.ParentWaitingCount, newWaiting)
                    .Where(m => m.Id == parentId)
                    .ExecuteAffrowsAsync();
            }
        }

        /// <summary>
        /// 把盘点单中未盘的明细批量标记为指定状态，并记录原因
        /// </summary>
        [Transaction]
        public virtual async Task<int> MarkRemainingAsync(MarkRemainingParam input)
        {
            var fsql = Uow.FreeSqlUnitOfWork.Orm;
            // The main row is read only to get its OrderNo, because detail rows are linked by
            // order number rather than by main id.
            var main = await fsql.Select<TradeInventoryMainEntity>()
                .UseTenant(input)
                .Where(m => m.Id == input.MainId).FirstAsync();
            if (main == null) throw new Exception($"未找到盘点单: {input.MainId}");

            // Only rows still NotCounted are changed, so lines that were already counted keep
            // their status. The return value is the number of rows updated, which is 0 when
            // nothing is left.
            return await fsql.Update<TradeInventoryDetailEntity>()
                .UseTenant(input)
                .Set(d => d.CountStatus, input.Target)
                .Set(d => d.SuspectReason, input.Reason)
                .Where(d => d.OrderNo == main.OrderNo && d.CountStatus == CountStatus.NotCounted)
                .ExecuteAffrowsAsync();
        }

        /// <summary>
        /// Freeze and thaw pass straight through to the snapshot repository inside this method's
        /// transaction.
        /// </summary>
        [Transaction]
        public virtual Task<int> FreezeAsync(FreezeInventoryParam input)
            => SnapshotRepo.FreezeAsync(input);

        [Transaction]
        public virtual Task<int> ThawAsync(string orderNo, BaseParam input)
            => SnapshotRepo.ThawAsync(orderNo, input);

        /// <summary>
        /// 写时合并 + 乐观锁：
        /// - main.RowVersion 比对：不一致 → 返回冲突 + 服务器最新行集，客户端重做
        /// - 一致 → Upsert 全部脏行 + main.RowVersion++
        /// </summary>
        [Transaction]
        public virtual async Task<SaveDetailResult> SaveDetailsWithVersionAsync(SaveDetailsWithVersionParam input)
        {
            var fsql = Uow.FreeSqlUnitOfWork.Orm;

            // The row lock holds until commit, so two saves on the same order run one after the
            // other. The second then sees the version the first wrote and gets a conflict.
            var main = await fsql.Select<TradeInventoryMainEntity>()
                .UseTenant(input)
                .Where(m => m.Id == input.MainId).WithTransaction(Uow.FreeSqlUnitOfWork.GetOrBeginTransaction()).ForUpdate().FirstAsync();
            if (main == null) throw new Exception($"未找到盘点单: {input.MainId}");

            // Worked example: a client sends 5 while the server holds 6. Nothing is written, and
            // the client gets version 6 plus every current detail row of the order to merge and
            // resend.
            if (main.RowVersion != input.ExpectedVersion)
            {
                // 版本冲突：返回服务器最新行集 + 当前主表版本号，客户端负责拉齐
                var serverRows = await fsql.Select<TradeInventoryDetailEntity>()
                    .UseTenant(input)
                    .Where(d => d.OrderNo == main.OrderNo)
                    .ToListAsync<InventoryDetailDto>();
                return new SaveDetailResult
                {
                    Success = false,
                    NewRowVersion = main.RowVersion,
                    ServerRows = serverRows,
                    Message = $"版本冲突：期望 v{input.ExpectedVersion}，当前 v{main.RowVersion}"
                };
            }

            // Upsert 全部脏行（按主键 Id 存在性分支）
            foreach (var row in input.DirtyRows)
            {
                // Mapster maps the incoming DTO onto a detail entity. The Id carried by the DTO
                // decides below whether this row is an update or an insert.
                var entity = row.Adapt<TradeInventoryDetailEntity>();
                var exists = await fsql.Select<TradeInventoryDetailEntity>()
                    .UseTenant(input)
                    .Where(d => d.Id == row.Id).AnyAsync();
                // The update also requires the stored row to belong to this order's OrderNo.
                if (exists)
                    await fsql.Update<TradeInventoryDetailEntity>().UseTenant(input).SetSource(entity)
                        .Where(d => d.Id == row.Id && d.OrderNo == main.OrderNo).ExecuteAffrowsAsync();
                else
                    await fsql.Insert<TradeInventoryDetailEntity>(entity).ExecuteAffrowsAsync();
            }

            // 乐观锁版本号自增
            var newVer = main.RowVersion + 1;
            // The version is bumped even when DirtyRows is empty. For example, a save at version 5
            // leaves 6, and the caller must send 6 next time.
            await fsql.Update<TradeInventoryMainEntity>()
                .UseTenant(input)
                .Set(m => m.RowVersion, newVer)
                .Where(m => m.Id == input.MainId).ExecuteAffrowsAsync();

            return new SaveDetailResult { Success = true, NewRowVersion = newVer };
        }

        /// <summary>
        /// 对单行 / 整单写入签名记录。
        /// 方法本身已用 [Transaction]，单条 INSERT 同样受保护。
        /// </summary>
        [Transaction]
        public virtual async Task SignAsync(SignInventoryParam input)
        {
            var fsql = Uow.FreeSqlUnitOfWork.Orm;
            // A null DetailId stays null and marks a signature for the whole order. Missing
            // creator id or name is stored as an empty string. SignTime uses local server time.
            var sign = new TradeInventorySignatureEntity
            {
                Id = Guid.NewGuid(),
                OrderNo = input.OrderNo,
                DetailId = input.DetailId?.ToString(),
                SignRole = input.SignRole,
                SignerId = input.CreatorId ?? string.Empty,
                SignerName = input.CreatorName ?? string.Empty,
                SignTime = DateTime.Now,
                SignImage = input.SignImage,
                ClientIp = input.ClientIp,
                DeviceInfo = input.DeviceInfo,
                Remark = input.Remark,
            };
            await fsql.Insert(sign).ExecuteAffrowsAsync();
        }

        /// <summary>查询某盘点单全部签名（按时间顺序）。</summary>
        public async Task<List<InventorySignatureDto>> GetSignatureChainAsync(string orderNo, BaseParam input)
        {
            // Sorting by SignTime happens in the database, and the mapping to DTOs runs in memory
            // afterwards. An order with no signatures yields an empty list.
            return (await OrmDb.Instance.Fsql.Select<TradeInventorySignatureEntity>()
                .UseTenant(input)
                .Where(s => s.OrderNo == orderNo)
                .OrderBy(s => s.SignTime).ToListAsync())
                .Select(s => new InventorySignatureDto
                {
                    Id = s.Id,
                    OrderNo = s.OrderNo,
                    DetailId = s.DetailId,
                    SignRole = s.SignRole,
                    SignerId = s.SignerId,
                    SignerName = s.SignerName,
                    SignTime = s.SignTime,
                    SignImage = s.SignImage,
                    ClientIp = s.ClientIp,
                    DeviceInfo = s.DeviceInfo,
                    Remark = s.Remark,
                }).ToList();
        }

        // ============================================================
        // 盘点期间可疑交易侦测
        // ============================================================

        /// <summary>按盘点冻结窗口与商品编码侦测盘点期间的可疑交易。</summary>
        public async Task<List<SuspectTxnDto>> DetectSuspectTxnAsync(DetectSuspectParam input)
        {
            var main = await this.FirstAsync(m => m.Id == input.MainId);
            // An unknown main id gives an empty result instead of an error.
            if (main == null) return new List<SuspectTxnDto>();

            // 起点依次取 FreezeStartTime / InventoryStartTime / OrderTime；
            // 终点取 FreezeEndTime，缺失时用 Now。
            var from = main.FreezeStartTime ?? main.InventoryStartTime ?? main.OrderTime;
            // The window ends at the freeze end time if one is set. Otherwise it is open up to the
            // moment of the call.
            var to = main.FreezeEndTime ?? DateTime.Now;

            // 指定 goodCode 时只查该商品；否则取盘点单明细行的全部商品编码。
            List<string> goodCodes = null;
            // When no detail rows exist, the code list is empty rather than null. Codes that
            // appear on several detail lines are passed on once per line.
            if (!string.IsNullOrWhiteSpace(input.GoodCode))
                goodCodes = new List<string> { input.GoodCode };
            else
                goodCodes = await OrmDb.Instance.Fsql.Select<TradeInventoryDetailEntity>()
                    .UseTenant(input)
                    .Where(d => d.OrderNo == main.OrderNo)
                    .ToListAsync(d => d.GoodCode);

            // The window, the codes and the order identity are handed to SuspectQuery, which
            // produces the result list.
            return await SuspectQuery.ProbeAsync(input.MainId, main.OrderNo, from, to, goodCodes, input);
        }
    }
}
