/*
 * Passes shortage-registration records to ShortageRegistrationDal. Create takes the DTO wrapped in
 * BaseParam and returns the record the Dal produces, and the list call pages records by
 * BaseGetParam.
 */
using System;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    public class ShortageRegistrationBll
    {
        private readonly Dals.ShortageRegistrationDal Dal;
        /// <summary>
        /// Null dal throws ArgumentNullException at construction.
        /// </summary>
        public ShortageRegistrationBll(Dals.ShortageRegistrationDal dal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); }

        public TradeShortageRegistrationDto Create(BaseParam<TradeShortageRegistrationDto> input)
            => Dal.Create(input);

        public PageList<TradeShortageRegistrationDto> GetShortageRegistrationList(BaseGetParam input)
            => Dal.GetShortageRegistrationList(input);
    }
}
