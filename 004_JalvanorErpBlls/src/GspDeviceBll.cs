/*
 * Creates and pages instrument and device records by forwarding each call to the injected
 * data-access object.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
    /// <summary>
    /// gsp 仪器设备
    /// </summary>
    public class GspDeviceBll
    {
        private readonly GspDeviceDal Dal;
        /// <summary>
        /// A null argument throws at once, so `Dal` is never null afterwards.
        /// </summary>
        public GspDeviceBll(GspDeviceDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));

        public GspDeviceDto Create(BaseParam<GspDeviceDto> input)
        {
            return Dal.Create(input);
        }
        public PageList<GspDeviceDto> GetGspDeviceList(BaseGetParam input)
        {
            return Dal.GetGspDeviceList(input);
        }
    }
}
