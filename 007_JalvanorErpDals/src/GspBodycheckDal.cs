/*
 * Pages staff health-check records for the caller's tenant, filtered by an optional check-date
 * range and a keyword matched against user name or hospital.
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
    /// 人员体检记录表
    /// </summary>
    public class GspBodycheckDal : BaseCommonDal<GspBodycheckEntity, GspBodycheckDto>
    {
        public PageList<GspBodycheckDto> GetGspBodycheckList(BaseGetParam input)
        {
            long totalCount = 0;
             var query = Orm.Select<GspBodycheckEntity>().UseTenant(input);
        // A start time equal to DateTime.MinValue counts as unset, so no lower bound is applied.
        if(input.StartTime != null && input.StartTime != DateTime.MinValue)
            {
                query = query.Where(it => it.CheckDate >= input.StartTime);
            }
        // End times of DateTime.MinValue or the day after it (0001-01-02 00:00) are treated as
        // unset; any other value becomes an inclusive upper bound.
        if(input.EndTime != null && input.EndTime != DateTime.MinValue && input.EndTime != DateTime.MinValue.Date.AddDays(1))
            {
                query = query.Where(it => it.CheckDate <= input.EndTime);
            }
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // Containing the keyword in either field is enough for a record to match.
                query = query.Where(it => it.UserName.Contains(input.Keyword) || it.Hospital.Contains(input.Keyword));
            }
            // TotalCount is taken from UsePage, so it reflects the date and keyword filters.
            return new PageList<GspBodycheckDto>(query.UsePage(input, out totalCount).ToList<GspBodycheckDto>(), input) { TotalCount = totalCount };
        }
    }
}
