using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 创建单号参数模型
    /// </summary>
    public class CreateOrdernoParam : ITenant
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public string PosId { get; set; } = string.Empty;

        /// <summary>
        /// 单号类型
        /// </summary>
        public OrderType OrderType { get; set; }

        /// <summary>
        /// 租户ID
        /// </summary>
        public string TenantId { get; set; }
    }
}
