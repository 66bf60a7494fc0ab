/*
 * Returns one tenant-scoped page of training records mapped straight onto the DTO, ordered by
 * training date and then by creation time, both descending.
 */
using FreeSql;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public class GspTrainingRecordDal : BaseCommonDal<GspTrainingRecordEntity, GspTrainingRecordDto>
    {
        public virtual PageList<GspTrainingRecordDto> GetGspTrainingRecordList(Models.Params.Common.BaseGetParam input)
        {
            long totalCount = 0;
            return new PageList<GspTrainingRecordDto>(Orm.Select<GspTrainingRecordEntity>().UseTenant(input)
                .UsePage(input, out totalCount)
                .OrderByDescending(x => x.TrainingDate)
                .OrderByDescending(x => x.CreationTime)
                .ToList<GspTrainingRecordDto>())
            {
                TotalCount = totalCount,
            };

        }

    }
}
