using FreeSql.DataAnnotations;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 询价单完整信息 DTO（包含主表和明细）
    /// 用于数据传递和接口交互
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class RfqInfoDto
    {
        /// <summary>
        /// 主表数据
        /// </summary>
        public RfqMainDto Main { get; set; }

        /// <summary>
        /// 明细列表
        /// </summary>
        public List<RfqListDto> Details { get; set; } = new List<RfqListDto>();

        /// <summary>
        /// 供应商报价列表（审核后展示）
        /// </summary>
        public List<RfqQuoteDto> Quotes { get; set; } = new List<RfqQuoteDto>();
    }
}
