/*
 * Pages through the tenant's traditional Chinese medicine bucket-filling records. Deleted rows are
 * filtered out, and optional time and keyword filters are applied before sorting newest first.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 中药装斗记录
    /// </summary>
    public class GspDressupbucketDal : BaseCommonDal<GspDressupbucketEntity, GspDressupbucketDto>
    {
        /// <summary>
        /// Deleted rows are left out; the keyword matches goods code or batch number, the dates
        /// bound OrderTime inclusively, newest first.
        /// </summary>
        public PageList<GspDressupbucketDto> GetGspDressupbucketList(BaseGetParam input)
        {
            long totalCount = 0;
            // The tenant and deleted filters always apply. Each later condition is added only when
            // its input is present.
            var exp = Orm.Select<GspDressupbucketEntity>().UseTenant(input).Where(x => x.IsDeleted == false);
            if (input.StartTime.HasValue)
            {
                exp = exp.Where(x => x.OrderTime >= input.StartTime);
            }
            if (input.EndTime.HasValue)
            {
                exp = exp.Where(x => x.OrderTime <= input.EndTime);
            }
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // The keyword is a substring match against either the goods code or the batch
                // number.
                exp = exp.Where(x => x.GoodCode.Contains(input.Keyword) || x.BatchNo.Contains(input.Keyword));
            }
            exp = exp.OrderByDescending(x => x.OrderTime);
            // UsePage fills totalCount with the filtered row count, and the rows are projected
            // straight into DTOs by the query.
            return new PageList<GspDressupbucketDto>(exp.UsePage(input, out totalCount).ToList<GspDressupbucketDto>(), input) { TotalCount = totalCount };
        }
    }
}
