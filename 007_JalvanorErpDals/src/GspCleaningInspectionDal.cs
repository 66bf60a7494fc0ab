/*
 * Pages pre-cleaning inspection records for the caller's tenant, skipping soft-deleted rows and
 * listing the newest first. Each record is left-joined three times to the user account table, once
 * per role, and the projection fills in the inspector, processor and quality manager names.
 */
using FreeSql;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 清洗作业前检查记录数据交互
    /// </summary>
    public class GspCleaningInspectionDal : BaseCommonDal<GspCleaningInspectionEntity, GspCleaningInspectionDto>
    {

        /// <summary>
        /// Because these are left joins, a record whose role ID has no matching account still
        /// appears, with that name left null.
        /// </summary>
        public PageList<GspCleaningInspectionDto> GetGspCleaningInspectionList(BaseGetParam input)
        {
            long totalCount = 0;
            // The lambda parameters insp, proc and qual bind by position to the three From type
            // arguments, so the join order must match. Role IDs are held as strings and are parsed
            // to Guids for the comparison with account IDs.
            return new PageList<GspCleaningInspectionDto>(Orm.Select<GspCleaningInspectionEntity>().UseTenant(input)
                .Where(x => x.IsDeleted == false)
                .OrderByDescending(it => it.CreationTime)
                .From<UserAccountEntity, UserAccountEntity, UserAccountEntity>() // 这里的obeject就是关联的数据表实体类
                  .LeftJoin((detail, insp, proc, qual) => Guid.Parse(detail.InspectorId) == insp.Id)
                  .LeftJoin((detail, insp, proc, qual) => Guid.Parse(detail.ProcessorId) == proc.Id)
                 .LeftJoin((detail, insp, proc, qual) => Guid.Parse(detail.QualityManagerId) == qual.Id)


            .UsePage(input, out totalCount).ToList((detail, insp, proc, qual) => new GspCleaningInspectionDto()
            {
                InspectorName = insp.UserName,
                ProcessorName = proc.UserName,
                QualityManagerName = qual.UserName,
            }), input)
            { TotalCount = totalCount };
        }
    }
}
