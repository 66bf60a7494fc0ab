using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 自动生成采购订单结果。
    /// </summary>
    public class GenerateAutoPurchaseOrderResultDto
    {
        /// <summary>
        /// 总生成订单数。
        /// </summary>
        public int CreatedCount { get; set; }

        /// <summary>
        /// 订单号列表。
        /// </summary>
        public List<string> OrderNos { get; set; } = new();
    }
}
