/*
 * Creates, deletes and pages after-service records. Create and delete go through a `Dal` built
 * when the object is constructed, but the list query is built directly on the shared ORM instance.
 */
using Jalvanor.Erp.Dals;
using System.Linq;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    public class GspAfterserviceBll
    {
        public GspAfterserviceDto Create(CreateGspAfterserviceParam input)
        {
            return Dal.Create(input);
        }
        public bool Delete(BaseDeleteParam input)
        {
            return Dal.Delete(input);
        }
        private GspAfterserviceDal Dal = new GspAfterserviceDal();
        public PageList<GspAfterserviceDto> GetGspAfterserviceList(BaseGetParam input)
        {
            long total = 0;
            // `total` is filled through the out argument while the constructor arguments are
            // evaluated, so it already holds the count when the object initializer copies it into
            // `TotalCount`.
            return new PageList<GspAfterserviceDto>(OrmDb.Instance.Fsql.Select<GspAfterserviceEntity>().UseTenant(input).UsePage(input, out total).ToList<GspAfterserviceDto>(), input) { TotalCount = total };
        }
    }
}
