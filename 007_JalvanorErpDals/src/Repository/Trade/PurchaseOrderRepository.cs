/*
 * Stores purchase orders as one main row plus detail rows, all matched by tenant id and order
 * number. The main table goes through the inherited base repository and the detail table through
 * the injected ListRepo. SaveMainAsync inserts or updates the main row, SyncDetailsAsync
 * reconciles the stored details with a supplied list, and DeleteOrderAsync removes the details and
 * then the main row.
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
    /// 采购订单仓储实现类
    /// </summary>
    public class PurchaseOrderRepository : RepositoryBase<TradePurchaseMainEntity>, IPurchaseOrderRepository
    {
        private readonly IRepositoryBase<TradePurchaseListEntity> ListRepo;

        /// <summary>
        /// 采购订单仓储实现类
        /// </summary>
        public PurchaseOrderRepository(IFreeSql fsql, IJalvanorUnitOfWork jalvanorUow,
            IRepositoryBase<TradePurchaseListEntity> listRepo) : base(fsql, jalvanorUow)
        {
            ListRepo = listRepo ?? throw new ArgumentNullException(nameof(listRepo));
        }

        /// <summary>
        /// 保存订单主表
        /// 逻辑：首次提交执行物理插入，再次保存则执行更新
        /// </summary>
        public async Task SaveMainAsync(BaseParam tenant, TradePurchaseMainEntity main)
        {
            // Insert or update is decided by tenant and order number only, so a row with the same
            // Id but another order number counts as absent.
            var existing = await AnyAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == main.OrderNo);
            if (!existing)
            {
                // Any row of this tenant that already holds main.Id is removed before the insert.
                // An order whose number changed after saving is therefore written anew under the
                // new number.
                await DeleteAsync(it => it.TenantId == tenant.TenantId && it.Id == main.Id);
                await InsertAsync(main);
                return;
            }
            // Only these five columns are overwritten on this path; the other fields of main, Id
            // included, are ignored.
            Orm.Update<TradePurchaseMainEntity>()
                .Set(it => it.SupplierId, main.SupplierId)
                .Set(it => it.OrderTime, main.OrderTime)
                .Set(it => it.PurchaserId, main.PurchaserId)
                .Set(it => it.Remark, main.Remark)
                .Set(it => it.TotalAmt, main.TotalAmt)
                .Where(it => it.TenantId == tenant.TenantId && it.OrderNo == main.OrderNo)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 同步订单明细
        /// 逻辑：删除编辑时注意区分主表Id和单据编号
        /// </summary>
        public async Task SyncDetailsAsync(BaseParam tenant, string orderNo, List<TradePurchaseListEntity> details)
        {
            var dbList = await ListRepo.GetListAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
            // Example: stored details A and B with input B and C delete A, update B and insert C.
            // A null details list makes Select throw ArgumentNullException before any row changes.
            var inputIds = new HashSet<Guid>(details.Select(d => d.Id));

            foreach (var item in dbList)
            {
                if (!inputIds.Contains(item.Id))
                {
                    await ListRepo.DeleteAsync(it => it.Id == item.Id);
                }
            }

            var dbIds = new HashSet<Guid>(dbList.Select(d => d.Id));
            foreach (var item in details)
            {
                if (dbIds.Contains(item.Id))
                {
                    await ListRepo.UpdateAsync(item);
                }
                else
                {
                    await ListRepo.InsertAsync(item);
                }
            }
        }

        /// <summary>
        /// 级联删除订单
        /// </summary>
        public async Task DeleteOrderAsync(BaseParam tenant, string orderNo)
        {
            await ListRepo.DeleteAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
            await DeleteAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
        }
    }
}
