/*
 * Returns one tenant-scoped page of training plans mapped straight onto the DTO, ordered by plan
 * time and then by creation time, both descending.
 */
using FreeSql;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public class GspTrainingPlanDal : BaseCommonDal<GspTrainingPlanEntity, GspTrainingPlanDto>
    {
        public virtual PageList<GspTrainingPlanDto> GetGspTrainingPlanList(Models.Params.Common.BaseGetParam input)
        {
            long totalCount = 0;
            return new PageList<GspTrainingPlanDto>(Orm.Select<GspTrainingPlanEntity>().UseTenant(input)
                .UsePage(input, out totalCount)
                .OrderByDescending(x => x.PlanTime)
                .OrderByDescending(x => x.CreationTime)
                .ToList<GspTrainingPlanDto>())
            {
                TotalCount = totalCount,
            };

        }

    }
}
