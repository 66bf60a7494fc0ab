/*
 * Returns one page of maintenance plans, scoped through UseTenant(input). The list is narrowed by
 * an optional inclusive CreateTime range and a keyword, then mapped straight to DTOs.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// GSP保养计划数据访问层
    /// </summary>
    public class GspMaintplanDal : BaseCommonDal<GspMaintplanEntity, GspMaintplanDto>
    {
        public PageList<GspMaintplanDto> GetGspMaintplanList(BaseGetParam input)
        {
            long totalCount = 0;
            var exp = Orm.Select<GspMaintplanEntity>()
                .UseTenant(input);
            // Either bound may be given alone. With both given, only plans created between them
            // inclusive remain.
            if (input.StartTime != null)
            {
                exp = exp.Where(x => x.CreateTime >= input.StartTime);
            }
            if (input.EndTime != null)
            {
                exp = exp.Where(x => x.CreateTime <= input.EndTime);
            }
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // The keyword is compared only with the string form of PlanCycle. A plan whose
                // other fields contain the keyword is not matched by this filter.
                exp = exp.Where(x => x.PlanCycle.ToString().Contains(input.Keyword));
            }

            var result = new PageList<GspMaintplanDto>(exp.UsePage(input, out totalCount).ToList<GspMaintplanDto>(), input) { TotalCount = totalCount };
            return result;
        }
    }
}
