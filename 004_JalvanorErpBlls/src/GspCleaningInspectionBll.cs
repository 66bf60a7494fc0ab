/*
 * Creates and pages cleaning-inspection records by forwarding each call to the injected
 * data-access object. There is no other state or logic.
 */
using System;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Blls
{
    /// <summary>
    /// GSP 清洁检查记录业务逻辑层
    /// </summary>
    public class GspCleaningInspectionBll
    {
        private readonly GspCleaningInspectionDal Dal;
        
        /// <summary>
        /// The null check throws `ArgumentNullException` at construction, so neither method needs
        /// to check `Dal`.
        /// </summary>
        public GspCleaningInspectionBll(GspCleaningInspectionDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));

        /// <summary>
        /// 创建清洁检查记录
        /// </summary>
        public GspCleaningInspectionDto Create(BaseParam<GspCleaningInspectionDto> input)
        {
            return Dal.Create(input);
        }

        /// <summary>
        /// 分页查询清洁检查记录
        /// </summary>
        public PageList<GspCleaningInspectionDto> GetGspCleaningInspectionList(BaseGetParam input)
        {
            return Dal.GetGspCleaningInspectionList(input);
        }
    }
}
