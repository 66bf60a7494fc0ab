/*
 * Creates, deletes and pages drug-recall main records. Create and delete use the class's own
 * `Dal`, while the list query runs directly on the shared ORM instance.
 */
using Jalvanor.Erp.Dals;
using System.Linq;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    public class GspDrugrecallmainBll
    {
        public GspDrugrecallmainDto Create(CreateGspDrugrecallmainParam input)
        {
            return Dal.Create(input);
        }
        public bool Delete(BaseDeleteParam input)
        {
            return Dal.Delete(input);
        }
        private GspDrugrecallmainDal Dal = new GspDrugrecallmainDal();
        public PageList<GspDrugrecallmainDto> GetGspDrugrecallmainList(BaseGetParam input)
        {
            long total = 0;
            // The out argument sets `total` before the object initializer runs, so `TotalCount`
            // receives the count of the paged query.
            return new PageList<GspDrugrecallmainDto>(OrmDb.Instance.Fsql.Select<GspDrugrecallmainEntity>().UseTenant(input).UsePage(input, out total).ToList<GspDrugrecallmainDto>(), input) { TotalCount = total };
        }
    }
}
