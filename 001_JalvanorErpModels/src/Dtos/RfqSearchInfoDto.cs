using FreeSql.DataAnnotations;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 搜索详细时使用的Info
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class RfqSearchInfoDto: RfqMainDto
    {
        /// <summary>
        /// 明细List
        /// </summary>
        public List<RfqListDto> Details { get; set; } = new List<RfqListDto>();
    }
}
