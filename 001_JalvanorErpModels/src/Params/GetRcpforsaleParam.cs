/*
 * Query filters for prescription sales: two fuzzy text filters and one exact prescription number.
 * Each defaults to an empty string rather than null.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetRcpforsaleParam : BaseGetParam
    {
        /// <summary>销售单号（模糊匹配）</summary>
        public string SaleOrderNo { get; set; } = string.Empty;

        /// <summary>客户名称（模糊匹配）</summary>
        public string ClientName { get; set; } = string.Empty;

        /// <summary>处方单号（精确匹配，获取订单详情时使用）</summary>
        public string CfNo { get; set; } = string.Empty;
    }
}
