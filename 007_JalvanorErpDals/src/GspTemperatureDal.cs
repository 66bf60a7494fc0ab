/*
 * Returns one tenant-scoped page of temperature records that are not flagged deleted, newest
 * first, each paired with the recorder's user name.
 */
using System;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    public class GspTemperatureDal : BaseCommonDal<GspTemperatureEntity, GspTemperatureDto>
    {

        public PageList<GspTemperatureDto> GetGspTemperatureList(Models.Params.Common.BaseGetParam input)
        {
            long totalCount = 0;
            return new PageList<GspTemperatureDto>(Orm.Select<GspTemperatureEntity>().UseTenant(input).Where(x => x.IsDeleted == false)
                .OrderByDescending(it => it.CreationTime)
                .From<UserAccountEntity>(null)
               .LeftJoin((detail, record) => Guid.Parse(detail.RecorderId) == record.Id)
                .UsePage(input, out totalCount).ToList((detail, record) => new GspTemperatureDto
               {
                   RecorderName = record.UserName,
               }), input)
            {
                TotalCount = totalCount,
            };
        }

      
    }

}
