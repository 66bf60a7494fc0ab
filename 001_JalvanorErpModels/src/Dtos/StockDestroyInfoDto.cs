using Jalvanor.Erp.Models.Common.Interfaces;
using FreeSql.DataAnnotations;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 库存销毁单信息DTO（主卡信息）
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class StockDestroyInfoDto
    {
        /// <summary>
        /// 销毁单主信息
        /// </summary>
        public StockDestroyMainDto Main { get; set; } = new StockDestroyMainDto();

        /// <summary>
        /// 销毁单详情列表
        /// </summary>
        public List<StockDestroyListDto> Details { get; set; } = new List<StockDestroyListDto>();
    }
}
