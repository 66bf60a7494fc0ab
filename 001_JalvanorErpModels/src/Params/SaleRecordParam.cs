/*
 * Filters sale records by order number and the dtStart to dtEnd range. Both dates are
 * non-nullable, so an unset one is DateTime.MinValue.
 */
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Models.Params
{
    public class SaleRecordParam : BaseGetParam
    {
        public string? OrderNo { get; set; }
        public DateTime dtStart { get; set; }
        public DateTime dtEnd { get; set; }
    }
}
