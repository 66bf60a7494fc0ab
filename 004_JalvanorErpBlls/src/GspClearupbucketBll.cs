/*
 * Creates, deletes and pages cleanup-bucket records, passing each call to a data-access object the
 * class creates itself.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    public class GspClearupbucketBll
    {
        public GspClearupbucketDto Create(CreateGspClearupbucketParam input)
        {
            return Dal.Create(input);
        }
        public bool Delete(BaseDeleteParam input)
        {
            return Dal.Delete(input);
        }
        /// <summary>
        /// The field initializer runs on every construction, so each instance owns its own
        /// data-access object.
        /// </summary>
        private GspClearupbucketDal Dal = new GspClearupbucketDal();
        public PageList<GspClearupbucketDto> GetGspClearupbucketList(BaseGetParam input)
        {
            return Dal.GetGspClearupbucketList(input);
        }
    }
}
