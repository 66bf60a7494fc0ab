/*
 * Stores requests for quotation as a main row, detail rows and supplier quote rows, all tied
 * together by tenant id and order number. The main table uses the inherited base repository, and
 * ListRepo and QuoteRepo serve the two child tables. The main row is inserted or updated, details
 * are reconciled item by item, and quotes are replaced as a whole. Deleting an order clears
 * quotes, then details, then the main row.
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
    /// RFQ询价仓储实现类
    /// </summary>
    public class RfqRepository : RepositoryBase<TradeRfqMainEntity>, IRfqRepository
    {
        private readonly IRepositoryBase<TradeRfqListEntity> ListRepo;
        private readonly IRepositoryBase<TradeRfqQuoteEntity> QuoteRepo;

        /// <summary>
        /// RFQ询价仓储实现类
        /// </summary>
        public RfqRepository(IFreeSql fsql, IJalvanorUnitOfWork jalvanorUow,
            IRepositoryBase<TradeRfqListEntity> listRepo, IRepositoryBase<TradeRfqQuoteEntity> quoteRepo)
            : base(fsql, jalvanorUow)
        {
            ListRepo = listRepo ?? throw new ArgumentNullException(nameof(listRepo));
            QuoteRepo = quoteRepo ?? throw new ArgumentNullException(nameof(quoteRepo));
        }

        /// <summary>
        /// 保存订单主表
        /// 逻辑：首次提交执行物理插入，再次保存则执行更新
        /// </summary>
        public async Task SaveMainAsync(BaseParam tenant, TradeRfqMainEntity main)
        {
            // The choice between insert and update rests on tenant and order number; main.Id plays
            // no part in this check.
            var existing = await AnyAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == main.OrderNo);
            if (!existing)
            {
                // A same-tenant row that already holds main.Id is deleted first, so a saved RFQ
                // whose order number changed is replaced by the insert.
                await DeleteAsync(it => it.TenantId == tenant.TenantId && it.Id == main.Id);
                await InsertAsync(main);
                return;
            }
            // These eleven columns, including the status and the generated purchase order number,
            // are rewritten on the row matched by tenant and order number.
            Orm.Update<TradeRfqMainEntity>()
                .Set(it => it.SupplierId, main.SupplierId)
                .Set(it => it.SubmissionDeadline, main.SubmissionDeadline)
                .Set(it => it.ExpectedDeliveryDate, main.ExpectedDeliveryDate)
                .Set(it => it.DeliveryAddress, main.DeliveryAddress)
                .Set(it => it.DeliveryWarehouseId, main.DeliveryWarehouseId)
                .Set(it => it.ApplicantId, main.ApplicantId)
                .Set(it => it.Urgency, main.Urgency)
                .Set(it => it.RfqStatus, main.RfqStatus)
                .Set(it => it.TotalEstimatedAmt, main.TotalEstimatedAmt)
                .Set(it => it.GeneratedPoOrderNo, main.GeneratedPoOrderNo)
                .Set(it => it.Remark, main.Remark)
                .Where(it => it.TenantId == tenant.TenantId && it.OrderNo == main.OrderNo)
                .ExecuteAffrows();
        }

        /// <summary>
        /// 同步订单明细
        /// 逻辑：删除编辑时注意区分主表Id和单据编号
        /// </summary>
        public async Task SyncDetailsAsync(BaseParam tenant, string orderNo, List<TradeRfqListEntity> details)
        {
            var dbList = await ListRepo.GetListAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
            var inputIds = new HashSet<Guid>(details.Select(d => d.Id));

            foreach (var item in dbList)
            {
                if (!inputIds.Contains(item.Id))
                {
                    // This delete matches Id alone; the rows it visits were already limited to
                    // this tenant and order.
                    await ListRepo.DeleteAsync(it => it.Id == item.Id);
                }
            }

            var dbIds = new HashSet<Guid>(dbList.Select(d => d.Id));
            foreach (var item in details)
            {
                // Items whose Id is stored under this order are updated and all others are
                // inserted, including an Id that exists under a different order number.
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
        /// 同步供应商报价
        /// 逻辑：先删该询价下全部报价，再批量插入
        /// </summary>
        public async Task SyncQuotesAsync(BaseParam tenant, string orderNo, List<TradeRfqQuoteEntity> quotes)
        {
            await QuoteRepo.DeleteAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
            // With a null or empty list the call ends after the delete, which leaves the RFQ with
            // no quotes.
            if (quotes != null && quotes.Count > 0)
            {
                await QuoteRepo.InsertRangeAsync(quotes);
            }
        }

        /// <summary>
        /// 级联删除订单
        /// </summary>
        public async Task DeleteOrderAsync(BaseParam tenant, string orderNo)
        {
            // Quotes and details are removed before the main row, each delete matching tenant and
            // order number. An order with no rows simply deletes nothing.
            await QuoteRepo.DeleteAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
            await ListRepo.DeleteAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
            await DeleteAsync(it => it.TenantId == tenant.TenantId && it.OrderNo == orderNo);
        }
    }
}
