/*
 * Tells whether a paging request sorts by one of a fixed set of columns, matching names without
 * regard to case.
 */
using FreeSql.Internal.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Utility;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals
{
    public static class ChineseColumns
    {
        public static bool Contains(IPagerParam input)
        {
            try
            {
                // A null input or a missing PagerInfo returns false instead of throwing.
                if (input?.PagerInfo == null)
                {
                    return false;
                }

                var sortFieldName = input.PagerInfo.SortFieldName;
                if (string.IsNullOrWhiteSpace(sortFieldName))
                {
                    return false;
                }

                // The list is rebuilt on each call from lower-cased property names, so sort names
                // such as "GoodCode" or "GOODCODE" both become "goodcode" and match, while
                // "OrderTime" does not.
                var chineseColumns = new List<string>() { nameof(Yl010259.GoodCode).ToLower(), nameof(Yl010259.GoodName).ToLower(), nameof(TradeDetail.Factory).ToLower(), nameof(TradeDetail.FactoryAddr).ToLower(), nameof(TradeDetail.ApvNo).ToLower(), nameof(TradeDetail.DoesType).ToLower(), nameof(TradeDetail.ProductName).ToLower(), nameof(OrderBase.ProjectCode).ToLower(), nameof(Yl010259.Unit).ToLower() };

                return chineseColumns.Contains(sortFieldName.ToLower());
            }
            catch
            {
                // Any exception during the check also gives false.
                return false;
            }
        }
    }
}
