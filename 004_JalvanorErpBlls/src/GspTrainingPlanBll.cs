/*
 * Creates and pages training plans. Each call passes unchanged to the injected data-access object,
 * and the class holds no other state.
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
    /// gsp 培训计划
    /// </summary>
    public class GspTrainingPlanBll
    {
        private readonly GspTrainingPlanDal Dal;
        /// <summary>
        /// Construction throws `ArgumentNullException` when `dal` is null.
        /// </summary>
        public GspTrainingPlanBll(GspTrainingPlanDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));
        public GspTrainingPlanDto Create(BaseParam<GspTrainingPlanDto> input)
        {
            return Dal.Create(input);
        }

        public PageList<GspTrainingPlanDto> GetGspTrainingPlanList(BaseGetParam input)
        {
            return Dal.GetGspTrainingPlanList(input);
        }
    }
}
