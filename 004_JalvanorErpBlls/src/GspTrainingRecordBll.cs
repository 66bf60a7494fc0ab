/*
 * Creates and pages training records by forwarding each call to the data-access object given to
 * the constructor.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
    /// <summary>
    /// gsp 培训记录
    /// </summary>
    public class GspTrainingRecordBll
    {
        private readonly GspTrainingRecordDal Dal;
        /// <summary>
        /// The null check means `Dal` is always set once an instance exists.
        /// </summary>
        public GspTrainingRecordBll(GspTrainingRecordDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));

        public GspTrainingRecordDto Create(BaseParam<GspTrainingRecordDto> input)
        {
            return Dal.Create(input);
        }

        public PageList<GspTrainingRecordDto> GetGspTrainingRecordList(BaseGetParam input)
        {
            return Dal.GetGspTrainingRecordList(input);
        }
    }
}
