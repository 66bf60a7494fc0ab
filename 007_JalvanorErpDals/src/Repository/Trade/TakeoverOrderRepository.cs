/*
 * Stores takeover orders as main and detail rows keyed by tenant and order number, together with
 * their moncode records and the reject orders generated from them. The main table uses the
 * inherited base repository, ListRepo the details, and RejectMainRepo and RejectListRepo the
 * reject tables. Moncode records go through MoncodeRepoService, which is handed the unit of work's
 * FreeSqlUnitOfWork on every call. Main rows follow an insert-or-update rule and details are
 * reconciled against the incoming list. Deleting an order removes moncode records, then details,
 * then the main row, and reject orders can be created or deleted through their source order
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 收货复核单仓储实现类
    /// </summary>
    public class TakeoverOrderRepository : RepositoryBase<TradeTakeoverMainEntity>, ITakeoverOrderRepository
    {
        /// <summary>
        /// Kept beyond the base constructor so that its FreeSqlUnitOfWork can be passed into each
        /// MoncodeRepoService call.
        /// </summary>
        private readonly IJalvanorUnitOfWork JalvanorUow;
        private readonly IRepositoryBase<TradeTakeoverListEntity> ListRepo;
        private readonly IRepositoryBase<TradeRejectMainEntity> RejectMainRepo;
        private readonly IRepositoryBase<TradeRejectListEntity> RejectListRepo;
        private readonly IMoncodeStatusRepositoryService MoncodeStatusRepo;
        private readonly IMoncodeRepositoryService MoncodeRepoService;

        /// <summary>
        /// 收货复核单仓储实现类
        /// </summary>
        public TakeoverOrderRepository(IFreeSql fsql, IJalvanorUnitOfWork jalvanorUow,
            IRepositoryBase<TradeTakeoverListEntity> listRepo,
            IRepositoryBase<TradeRejectMainEntity> rejectMainRepo,
            IRepositoryBase<TradeRejectListEntity> rejectListRepo,
            IMoncodeStatusRepositoryService moncodeStatusRepo,
            IMoncodeRepositoryService moncodeRepoService) : base(fsql, jalvanorUow)
        {
            JalvanorUow = jalvanorUow ?? throw new ArgumentNullException(nameof(jalvanorUow));
            ListRepo = listRepo ?? throw new ArgumentNullException(nameof(listRepo));
            RejectMainRepo = rejectMainRepo ?? throw new ArgumentNullException(nameof(rejectMainRepo));
            RejectListRepo = rejectListRepo ?? throw new ArgumentNullException(nameof(rejectListRepo));
            MoncodeStatusRepo = moncodeStatusRepo ?? throw new ArgumentNullException(nameof(moncodeStatusRepo));
            MoncodeRepoService = moncodeRepoService ?? throw new ArgumentNullException(nameof(moncodeRepoService));
        }

        /// <summary>
        /// 保存订单主表
        /// 逻辑：首次提交执行物理插入，再次保存则执行更新
        /// </summary>
        public async Task SaveMainAsync(BaseParam tenant, TradeTakeoverMainEntity main)
        {
            // The insert-or-update choice rests on tenant and order number alone; main.Id is used
            // only on the insert path below.
            var existing = await AnyAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == main.OrderNo);
            if (!existing)
            {
                // Clearing any same-tenant row with main.Id first means a saved order whose
                // OrderNo was changed is removed and written anew by the insert.
                await DeleteAsync(it => it.TenantId == tenant.TenantId && it.Id == main.Id);
                await InsertAsync(main);
                return;
            }

            // Only the listed columns are updated, including the supplier and date, the linked purchase,
            // inbound and return order numbers, the status, and the transport data (TakeoverOrderNo is OrderNo itself,
            // no column). The match is on tenant and order number.
            Orm.Update<TradeTakeoverMainEntity>()
                .Set(it => it.SupplierId, main.SupplierId)
                .Set(it => it.OrderTime, main.OrderTime)
                .Set(it => it.TotalAmt, main.TotalAmt)
                .Set(it => it.PurchaserId, main.PurchaserId)
                .Set(it => it.TakeoverId, main.TakeoverId)
                .Set(it => it.RePsnId, main.RePsnId)
                .Set(it => it.Remark, main.Remark)
                .Set(it => it.PurchaseOrderNo, main.PurchaseOrderNo)
                .Set(it => it.BuyinOrderNo, main.BuyinOrderNo)
                .Set(it => it.RtnoutOrderNo, main.RtnoutOrderNo)
                .Set(it => it.TakeoverStatus, main.TakeoverStatus)
                .Set(it => it.KaiPiaoTime, main.KaiPiaoTime)
                .Set(it => it.QiYunTime, main.QiYunTime)
                .Set(it => it.DaoHuoTime, main.DaoHuoTime)
                .Set(it => it.SuiHuoTongXingNo, main.SuiHuoTongXingNo)
                .Set(it => it.QiYunTemp, main.QiYunTemp)
                .Set(it => it.DaoHuoTemp, main.DaoHuoTemp)
                .Set(it => it.QiYunHumidity, main.QiYunHumidity)
                .Set(it => it.DaoHuoHumidity, main.DaoHuoHumidity)
                .Set(it => it.TuZhongTempHigh, main.TuZhongTempHigh)
                .Set(it => it.TuZhongTempLow, main.TuZhongTempLow)
                .Set(it => it.YunshuTool, main.YunshuTool)
                .Set(it => it.YunshuToolNo, main.YunshuToolNo)
                .Set(it => it.QiYunAddress, main.QiYunAddress)
                .Set(it => it.DaoHuoAddress, main.DaoHuoAddress)
                .Set(it => it.IsYunshuMiBi, main.IsYunshuMiBi)
                .Set(it => it.IsYunshuQingJie, main.IsYunshuQingJie)
                .Where(it => it.TenantId == tenant.TenantId && it.OrderNo == main.OrderNo)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 同步订单明细
        /// 逻辑：删除编辑时注意区分主表Id和单据编号
        /// </summary>
        public async Task SyncDetailsAsync(BaseParam tenant, string orderNo, List<TradeTakeoverListEntity> details)
        {
            // Only details of this tenant and order are loaded, so the deletions below cannot
            // reach another order's rows.
            var dbList = await ListRepo.GetListAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
            // Example: stored Ids 1, 2 and 3 with input Ids 2 and 4 delete rows 1 and 3, update
            // row 2 and insert row 4.
            var inputIds = new HashSet<Guid>(details.Select(d => d.Id));

            foreach (var item in dbList)
            {
                if (!inputIds.Contains(item.Id))
                {
                    // Each delete matches Id alone and runs as its own query for every removed
                    // row.
                    await ListRepo.DeleteAsync(it => it.Id == item.Id);
                }
            }

            var dbIds = new HashSet<Guid>(dbList.Select(d => d.Id));
            foreach (var item in details)
            {
                if (dbIds.Contains(item.Id))
                {
                    // UpdateAsync receives the incoming entity exactly as given; its TenantId and
                    // OrderNo are not compared here.
                    await ListRepo.UpdateAsync(item);
                }
                else
                {
                    await ListRepo.InsertAsync(item);
                }
            }
        }

        /// <summary>
        /// 同步码单
        /// </summary>
        public async Task SyncMoncodeAsync(BaseParam tenant, string orderNo, Jalvanor.Erp.Models.Common.Enums.OrderType orderType, List<TradeMoncodeEntity> moncodes, DateTime operationTime)
        {
            // The options pass tenant, order number, order type and operation time to the moncode
            // service. They also set delete mode ByOrderAndType, WriteMap off, no forced audit
            // status and SyncStatus on, and that service decides what each setting does.
            await MoncodeRepoService.SaveAsync(JalvanorUow.FreeSqlUnitOfWork, moncodes, new MoncodeSaveOptions
            {
                TenantId = tenant.TenantId,
                OrderNo = orderNo,
                OrderType = orderType,
                OperationTime = operationTime,
                DeleteMode = MoncodeDeleteMode.ByOrderAndType,
                WriteMap = false,
                ForceAuditStatus = null,
                SyncStatus = true
            });
        }

        /// <summary>
        /// 级联删除订单
        /// </summary>
        public async Task DeleteOrderAsync(BaseParam tenant, string orderNo)
        {
            // Moncode records are removed by tenant and order number without an order type, then
            // the details, then the main row.
            await MoncodeRepoService.DeleteByOrderAsync(JalvanorUow.FreeSqlUnitOfWork, tenant.TenantId, orderNo);
            await ListRepo.DeleteAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
            await DeleteAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
        }

        /// <summary>
        /// 生成退供单（主子表）
        /// </summary>
        public async Task CreateRejectOrderAsync(BaseParam tenant, TradeRejectMainEntity main,
            List<TradeRejectListEntity> details)
        {
            // The reject main row is always inserted, and details are inserted in one range call
            // only when the list is non-null and non-empty. Both keep whatever tenant and order
            // number the caller set on them.
            await RejectMainRepo.InsertAsync(main);
            if (details != null && details.Count > 0)
            {
                await RejectListRepo.InsertRangeAsync(details);
            }
        }

        /// <summary>
        /// 删除来源收货单关联的退供单（收货单作废时级联删除）
        /// </summary>
        public async Task DeleteRejectBySourceAsync(BaseParam tenant, string sourceOrderNo)
        {
            // Reject orders are found through their TakeoverOrderNo link to the source order; if
            // none match, nothing is deleted.
            var mains = await RejectMainRepo.GetListAsync(it =>
                it.TenantId == tenant.TenantId && it.TakeoverOrderNo == sourceOrderNo);
            foreach (var item in mains)
            {
                // For each reject order, its details are deleted first by tenant and order number,
                // then its main row by Id.
                await RejectListRepo.DeleteAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == item.OrderNo);
                await RejectMainRepo.DeleteAsync(it => it.Id == item.Id);
            }
        }
    }
}
