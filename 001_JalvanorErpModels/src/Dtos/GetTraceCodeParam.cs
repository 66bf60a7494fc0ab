/*
 * Carries optional filters for a trace code query, added to whatever BaseGetParam already holds.
 * Each filter is nullable, so a caller can set any mix of goods type, operation types and supplier
 * keyword.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;
using System.ComponentModel.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    public class GetTraceCodeParam : BaseGetParam
    {
        /// <summary>
        /// 商品类型
        /// </summary>
        public GoodsType? GoodType { get; set; }

        /// <summary>
        /// 最后一单操作类型
        /// </summary>
        public OrderType? LastOperationType { get; set; }

        /// <summary>
        /// 当前类型操作单据
        /// </summary>
        public OrderType? OrderType { get; set; }

        /// <summary>
        /// 供应商关键词（供应商名称或供应商编码）
        /// </summary>
        public string? SupplierKeyword { get; set; }
    }
}
