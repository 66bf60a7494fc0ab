/*
 * Reads and writes one tenant's purchase agreements. It returns a filtered, paged list, with each
 * good's latest purchase-in price and a running row number added to each row. It also looks up one
 * agreement, inserts or updates one, changes status in bulk, soft-deletes drafts, finds the agreed
 * price in force for a supplier and good, and counts agreements by status. Status 0 is draft, 1
 * active, 2 expired and 3 is what Terminate writes. Both the list filter and the summary also
 * treat a status-1 agreement as expired once its end date has passed.
 */
using FreeSql;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public class PurchaseAgreementDal : BaseDal<PurchaseAgreementEntity>
    {
        public PurchaseAgreementDal(Jalvanor.Erp.Dals.Repository.IRepositoryBase<PurchaseAgreementEntity> repo) : base(repo) { }

        /// <summary>
        /// The page number starts at 1. statusFilter 1, 2 and 3 select active, expired and draft
        /// agreements, and any other value applies no status filter. total counts every matching
        /// row before paging, so it can exceed the list length.
        /// </summary>
        public (List<PurchaseAgreementEntity> list, long total) GetList(string tenantId, string keyword, string supplierId, int statusFilter, int page, int pageSize)
        {
            var select = Orm.Select<PurchaseAgreementEntity>().Where(x => x.TenantId == tenantId && x.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                select = select.Where(x => x.GoodName.Contains(keyword) || x.GoodCode.Contains(keyword) || x.SupplierName.Contains(keyword));
            }
            if (!string.IsNullOrWhiteSpace(supplierId))
            {
                select = select.Where(x => x.SupplierId == supplierId);
            }

            // Using the local date at midnight keeps an agreement whose EndDate is today counted
            // as active for the whole day.
            var now = DateTime.Now.Date;
            if (statusFilter == 1) // active: within date range
            {
                // A status-1 agreement whose StartDate is still ahead matches neither this filter
                // nor the expired one.
                select = select.Where(x => x.Status == 1 && x.StartDate <= now && x.EndDate >= now);
            }
            else if (statusFilter == 2) // expired: Status=2 or Status=1 with EndDate < now
            {
                select = select.Where(x => x.Status == 2 || (x.Status == 1 && x.EndDate < now));
            }
            else if (statusFilter == 3) // draft
            {
                select = select.Where(x => x.Status == 0);
            }

            var total = select.Count();
            var list = select.OrderByDescending(x => x.CreationTime).Skip((page - 1) * pageSize).Take(pageSize).ToList();

            // Fetch last buyin price for each good
            if (list.Count > 0)
            {
                var goodCodes = list.Select(x => x.GoodCode).Distinct().ToList();
                // The rows are sorted newest first so that FirstOrDefault below picks each good's
                // most recent purchase-in price. Goods with no purchase-in keep their
                // LastBuyinPrice unchanged.
                var buyins = Orm.Select<TradeBuyinListEntity>()
                    .Where(x => x.TenantId == tenantId && goodCodes.Contains(x.GoodCode))
                    .OrderByDescending(x => x.CreationTime)
                    .ToList(x => new { x.GoodCode, x.Price });
                foreach (var item in list)
                {
                    var buyin = buyins.FirstOrDefault(x => x.GoodCode == item.GoodCode);
                    if (buyin != null) item.LastBuyinPrice = buyin.Price;
                }
            }

            for (int i = 0; i < list.Count; i++)
            {
                // Row numbers continue across pages: on page 3 with pageSize 20, the first row is
                // numbered 41.
                list[i].RowNumber = (page - 1) * pageSize + i + 1;
            }
            return (list, total);
        }

        public PurchaseAgreementEntity GetById(string tenantId, Guid id)
        {
            return Orm.Select<PurchaseAgreementEntity>().Where(x => x.TenantId == tenantId && x.Id == id).First();
        }

        public void Save(PurchaseAgreementEntity entity)
        {
            // Existence is checked by Id alone. A found row is overwritten from entity, and
            // otherwise entity is inserted.
            var existing = Orm.Select<PurchaseAgreementEntity>().Where(x => x.Id == entity.Id).First();
            if (existing == null)
            {
                Orm.Insert(entity).ExecuteAffrows();
            }
            else
            {
                Orm.Update<PurchaseAgreementEntity>().SetSource(entity).ExecuteAffrows();
            }
        }

        public int Activate(string tenantId, List<Guid> ids)
        {
            // This sets status 1 on the tenant's listed ids whatever their current status, and
            // returns the number of rows changed.
            return Orm.Update<PurchaseAgreementEntity>().Set(x => x.Status, 1).Where(x => x.TenantId == tenantId && ids.Contains(x.Id)).ExecuteAffrows();
        }

        public int Terminate(string tenantId, List<Guid> ids)
        {
            return Orm.Update<PurchaseAgreementEntity>().Set(x => x.Status, 3).Where(x => x.TenantId == tenantId && ids.Contains(x.Id)).ExecuteAffrows();
        }

        public int Delete(string tenantId, Guid id)
        {
            // This is a soft delete that applies only to drafts (status 0), so it returns 0 for a
            // missing or non-draft agreement.
            return Orm.Update<PurchaseAgreementEntity>().Set(x => x.IsDeleted, true).Where(x => x.TenantId == tenantId && x.Id == id && x.Status == 0).ExecuteAffrows();
        }

        public decimal? GetActiveAgreedPrice(string tenantId, string supplierId, string goodCode)
        {
            var now = DateTime.Now.Date;
            // When several active agreements match, the most recently created one supplies the
            // price. A null result means none is in force today.
            var result = Orm.Select<PurchaseAgreementEntity>()
                .Where(x => x.TenantId == tenantId && x.SupplierId == supplierId && x.GoodCode == goodCode && x.Status == 1 && x.StartDate <= now && x.EndDate >= now && x.IsDeleted == false)
                .OrderByDescending(x => x.CreationTime)
                .First();
            return result?.AgreedPrice;
        }

        public (int totalCount, int activeCount, int expiredCount, int draftCount) GetSummary(string tenantId)
        {
            var now = DateTime.Now.Date;
            // The counts are made in memory with the same rules as GetList's filters. The total
            // also includes status 3 and not-yet-started agreements, so it can exceed the sum of
            // the other three.
            var list = Orm.Select<PurchaseAgreementEntity>().Where(x => x.TenantId == tenantId && x.IsDeleted == false).ToList(x => new { x.Status, x.StartDate, x.EndDate });
            int total = list.Count;
            int active = list.Count(x => x.Status == 1 && x.StartDate <= now && x.EndDate >= now);
            int expired = list.Count(x => x.Status == 2 || (x.Status == 1 && x.EndDate < now));
            int draft = list.Count(x => x.Status == 0);
            return (total, active, expired, draft);
        }
    }
}
