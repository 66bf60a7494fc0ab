/*
 * Creates, deletes, lists and fetches body-check records. Each call is forwarded unchanged to the
 * data-access object injected through the constructor, which throws if it is given null.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
    public class GspBodycheckBll
    {
        private readonly GspBodycheckDal Dal;
        public GspBodycheckBll(GspBodycheckDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));
        public GspBodycheckDto Create(CreateGspBodycheckParam input)
        {
            return Dal.Create(input);
        }
        public bool Delete(BaseDeleteParam input)
        {
            return Dal.Delete(input);
        }
        public PageList<GspBodycheckDto> GetGspBodycheckList(BaseGetParam input)
        {
            return Dal.GetGspBodycheckList(input);
        }

        /// <summary>
        /// The single-record lookup goes to the data layer's `GetModelById`, not to a method of the
        /// same name.
        /// </summary>
        public GspBodycheckDto GetGspBodycheckById(BaseGetParam input)
        {
            return Dal.GetModelById(input);
        }
    }
}
