/*
 * Returns one page of device archive records, scoped through UseTenant(input) and limited to rows
 * not marked IsDeleted. Each record carries the user name of its responsible person.
 */
using System;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 设备档案表数据访问层
    /// </summary>
    public class GspDeviceDal : BaseCommonDal<GspDeviceEntity, GspDeviceDto>
    {
        /// <summary>
        /// GSP设备档案列表查询
        /// </summary>
        public PageList<GspDeviceDto> GetGspDeviceList(BaseGetParam input)
        {
            long totalCount = 0;
            var exp = Orm.Select<GspDeviceEntity>()
                .UseTenant(input)
                .Where(x => x.IsDeleted == false);

            // A blank or whitespace keyword adds no filter. Otherwise a device matches when either
            // its DeviceName or its DeviceModel contains the keyword.
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                exp = exp.Where(x => x.DeviceName.Contains(input.Keyword) || x.DeviceModel.Contains(input.Keyword));
            }

            // Rows are sorted newest CreationTime first before paging. The left join keeps devices
            // whose ResponsiblePersonId matches no user account, and the count that UsePage
            // reports becomes TotalCount.
            var result = new PageList<GspDeviceDto>(exp.OrderByDescending(it => it.CreationTime).From<UserAccountEntity>().LeftJoin((detail, ucache) => Guid.Parse(detail.ResponsiblePersonId) == ucache.Id).UsePage(input, out totalCount).ToList((detail, ucache) => new GspDeviceDto()
            {
                ResponsiblePersonName = ucache.UserName
            }), input) { TotalCount = totalCount };

            return result;
        }
    }
}
