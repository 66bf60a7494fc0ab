/*
 * Supplies home-screen trade figures from TradeHomeDal: a shift summary, a single sales-data
 * snapshot, and a sales trend returned as a list of the same DTO type.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;

namespace Jalvanor.Erp.Blls
{
    public class TradeHomeBll
    {
        private readonly TradeHomeDal Dal;
        /// <summary>
        /// Null dal throws ArgumentNullException at construction.
        /// </summary>
        public TradeHomeBll(TradeHomeDal dal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); }

        public TradeShiftSummaryDto GetShiftSummary(GetTradeShiftSummaryParam input)
            => Dal.GetShiftSummary(input);

        public TradeHomeSalesDataDto GetSalesData(GetTradeHomeDataParam input)
            => Dal.GetSalesData(input);

        /// <summary>
        /// Shares GetTradeHomeDataParam with GetSalesData but returns a List of the DTO that
        /// GetSalesData returns singly.
        /// </summary>
        public List<TradeHomeSalesDataDto> GetSalesTrend(GetTradeHomeDataParam input)
            => Dal.GetSalesTrend(input);
    }
}
