/*
 * Returns one page of device maintenance records, scoped through UseTenant(input) and limited to
 * rows not marked IsDeleted. An optional keyword narrows the list. Each record is enriched with
 * the maintainer's user name and the full device archive entity, so one query serves both.
 */
using System;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 设备维护记录表数据访问层
    /// </summary>
    public class GspDeviceMaintenanceDal : BaseCommonDal<GspDeviceMaintenanceEntity, GspDeviceMaintenanceDto>
    {
        /// <summary>
        /// 设备维护记录列表查询
        /// </summary>
        public PageList<GspDeviceMaintenanceDto> GetGspDeviceMaintenanceList(BaseGetParam input)
        {
            long totalCount = 0;
            var exp = Orm.Select<GspDeviceMaintenanceEntity>()
                .UseTenant(input)
                .Where(x => x.IsDeleted == false);

            // Blank keywords are ignored. Otherwise DeviceName or DeviceModel on the maintenance
            // record itself must contain the keyword.
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                exp = exp.Where(x => x.DeviceName.Contains(input.Keyword) || x.DeviceModel.Contains(input.Keyword));
            }

            // Both joins are left joins, so a record still appears when its MaintenancePersonId or
            // DeviceId matches nothing. The joined GspDeviceEntity is placed whole in Deviceinfo.
            var result = new PageList<GspDeviceMaintenanceDto>(exp.OrderByDescending(it => it.CreationTime).From<UserAccountEntity, GspDeviceEntity>().LeftJoin((detail, ucache, device) => Guid.Parse(detail.MaintenancePersonId) == ucache.Id).LeftJoin((detail, ucache, device) => Guid.Parse(detail.DeviceId) == device.Id).UsePage(input, out totalCount).ToList((detail, ucache, device) => new GspDeviceMaintenanceDto()
            {
                MaintenancePersonName = ucache.UserName,
                Deviceinfo = device
            }), input) { TotalCount = totalCount };

            return result;
        }
    }
}
