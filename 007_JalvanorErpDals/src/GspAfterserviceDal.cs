/*
 * Pages after-service records for the caller's tenant, narrowed by an optional entry-time range
 * and an optional keyword, then wraps the current page together with the filtered total count.
 */
using System;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Dtos;
using FreeSql;
using System.Linq;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 售后服务记录表
    /// </summary>
    public class GspAfterserviceDal : BaseCommonDal<GspAfterserviceEntity, GspAfterserviceDto>
    {
        public PageList<GspAfterserviceDto> GetGspAfterserviceList(BaseGetParam input)
        {
            long totalCount = 0;
            var query = Orm.Select<GspAfterserviceEntity>().UseTenant(input);
            if (input.StartTime.HasValue)
            {
                // Both bounds are inclusive; with only a start time given, every later entry
                // qualifies.
                query = query.Where(x => x.EnterTime >= input.StartTime);
            }
            if (input.EndTime.HasValue)
            {
                query = query.Where(x => x.EnterTime <= input.EndTime);
            }
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // A record matches when the keyword occurs in any one of these seven text fields;
                // a null, empty or whitespace-only keyword adds no filter.
                query = query.Where(x => x.ServiceID.Contains(input.Keyword) || x.GoodCode.Contains(input.Keyword) || x.PurchaserName.Contains(input.Keyword) || x.Phone.Contains(input.Keyword) || x.SaleNo.Contains(input.Keyword) || x.PersonCharge.Contains(input.Keyword) || x.AfterServiceMessage.Contains(input.Keyword));
            }
            // Paging is applied after every filter, so the count written to totalCount covers all
            // matching rows, not only those on the page.
            return new PageList<GspAfterserviceDto>(query.UsePage(input, out totalCount).ToList<GspAfterserviceDto>(), input) { TotalCount = totalCount };
        }
    }
}
