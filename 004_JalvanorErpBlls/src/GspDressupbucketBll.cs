/*
 * Creates, deletes and pages dress-up-bucket records, forwarding each call to a data-access object
 * the class builds itself.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    public class GspDressupbucketBll
    {
        public GspDressupbucketDto Create(CreateGspDressupbucketParam input)
        {
            return Dal.Create(input);
        }
        public bool Delete(BaseDeleteParam input)
        {
            return Dal.Delete(input);
        }
        /// <summary>
        /// Each instance creates its own data-access object when it is constructed.
        /// </summary>
        private GspDressupbucketDal Dal = new GspDressupbucketDal();
        public PageList<GspDressupbucketDto> GetGspDressupbucketList(BaseGetParam input)
        {
            return Dal.GetGspDressupbucketList(input);
        }
    }
}
