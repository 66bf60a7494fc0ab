using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 获取仓库货架列表参数
    /// </summary>
    public class GetWarehouseShelfListParam : BaseGetParam
    {
        /// <summary>
        /// 是否启用筛选（null=全部，true=启用，false=停用）
        /// </summary>
        public bool? IsActive { get; set; }

        /// <summary>
        /// 名称/编号关键字模糊匹配
        /// </summary>
        public string Keyword { get; set; } = string.Empty;

        /// <summary>
        /// 所属仓库ID筛选
        /// </summary>
        public string WarehouseId { get; set; } = string.Empty;

        /// <summary>
        /// 所属分区ID筛选
        /// </summary>
        public string ZoneId { get; set; } = string.Empty;
    }
}
