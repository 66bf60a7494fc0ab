/*
 * Creates and pages temperature records by forwarding each call to the data-access object injected
 * through the constructor.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
    public class GspTemperatureBll
    {
        private readonly GspTemperatureDal Dal;
        /// <summary>
        /// A null `dal` throws at construction.
        /// </summary>
        public GspTemperatureBll(GspTemperatureDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));

        public GspTemperatureDto Create(BaseParam<GspTemperatureDto> input)
        {
            return Dal.Create(input);
        }

        public PageList<GspTemperatureDto> GetGspTemperatureList(BaseGetParam input)
        {
            return Dal.GetGspTemperatureList(input);
        }
    }
}
