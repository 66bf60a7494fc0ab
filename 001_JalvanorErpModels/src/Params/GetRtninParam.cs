/*
 * Filters sales-return sheets by return number, sale number and client name. Each is nullable, so
 * a filter the caller leaves unset stays null.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetRtninParam : BaseGetParam
    {
        /// <summary>销退单号</summary>
        public string? OrderNo { get; set; }

        /// <summary>销售单号</summary>
        public string? SaleNo { get; set; }

        /// <summary>客户名称</summary>
        public string? ClientName { get; set; }
    }
}
