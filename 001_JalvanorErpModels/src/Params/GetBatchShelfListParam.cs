/*
 * Batch-on-shelf query filters by keyword, goods code, batch, shelf, warehouse and zone, on top of
 * BaseGetParam.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetBatchShelfListParam : BaseGetParam
    {
        /// <summary>
        /// 名称模糊查询
        /// </summary>
        public string Keyword { get; set; } = string.Empty;

        /// <summary>
        /// This and the following filters default to empty strings rather than null.
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;

        public string BatchNo { get; set; } = string.Empty;

        public string ShelfId { get; set; } = string.Empty;

        public string WarehouseId { get; set; } = string.Empty;

        public string ZoneId { get; set; } = string.Empty;

    }
}
