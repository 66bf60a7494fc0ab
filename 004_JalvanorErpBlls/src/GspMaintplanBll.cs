/*
 * Creates, deletes and pages maintenance-plan records. The list method builds its tenant-filtered,
 * paged query on the shared ORM instance instead of going through `Dal`.
 */
using Jalvanor.Erp.Dals;
using System.Linq;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    public class GspMaintplanBll
    {
        public GspMaintplanDto Create(CreateGspMaintplanParam input)
        {
            return Dal.Create(input);
        }
        public bool Delete(BaseDeleteParam input)
        {
            return Dal.Delete(input);
        }
        private GspMaintplanDal Dal = new GspMaintplanDal();
        public PageList<GspMaintplanDto> GetGspMaintplanList(BaseGetParam input)
        {
            long total = 0;
            // Because `total` is written while the constructor arguments are evaluated, it is
            // already set when `TotalCount` is assigned.
            return new PageList<GspMaintplanDto>(OrmDb.Instance.Fsql.Select<GspMaintplanEntity>().UseTenant(input).UsePage(input, out total).ToList<GspMaintplanDto>(), input) { TotalCount = total };
        }
    }
}
