/*
 * Handles maintenance orders as a main record plus detail lines. Create, delete and both list
 * queries are forwarded to the injected data-access object.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
    public class GspMtOrderBll
    {
        private readonly GspMtOrderDal Dal;
        public GspMtOrderBll(GspMtOrderDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));
        /// <summary>
        /// Create takes an order parameter and returns the resulting main-record DTO.
        /// </summary>
        public GspMtmainDto Create(CreateGspMtOrderParam input)
        {
            return Dal.Create(input);
        }
        public bool Delete(BaseDeleteParam input)
        {
            return Dal.Delete(input);
        }
        public PageList<GspMtmainDto> GetGspMtmainList(BaseGetParam input)
        {
            return Dal.GetGspMtmainList(input);
        }
        /// <summary>
        /// Detail lines are paged with an order-detail parameter type, separate from the main
        /// list's parameter.
        /// </summary>
        public PageList<GspMtlistDto> GetGspMtlistList(BaseGetOrderDetailParam input)
        {
            return Dal.GetGspMtlistList(input);
        }
    }
}
