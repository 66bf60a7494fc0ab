/*
 * Creates and pages device maintenance records. Both calls pass unchanged to the data-access
 * object injected through the constructor, and the class keeps no other state.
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
    /// GSP设备维护
    /// </summary>
    public class GspDeviceMaintenanceBll
    {
        private readonly GspDeviceMaintenanceDal Dal;
        /// <summary>
        /// Construction fails with `ArgumentNullException` when `dal` is null.
        /// </summary>
        public GspDeviceMaintenanceBll(GspDeviceMaintenanceDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));

        public GspDeviceMaintenanceDto Create(BaseParam<GspDeviceMaintenanceDto> input)
        {
            return Dal.Create(input);
        }
        
        public PageList<GspDeviceMaintenanceDto> GetGspDeviceMaintenanceList(BaseGetParam input)
        {
            return Dal.GetGspDeviceMaintenanceList(input);
        }
    }
}
