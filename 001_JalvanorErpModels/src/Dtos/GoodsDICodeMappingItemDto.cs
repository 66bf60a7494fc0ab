/*
 * Describes one traceability identifier at one packaging level; each Description attribute
 * supplies the field's display label.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    public class GoodsDICodeMappingItemDto
    {
        /// <summary>
        /// 追溯码
        /// </summary>
        [Description("追溯码标识码")]
        public string DICode { get; set; } = string.Empty;
        /// <summary>
        /// Level and quantity both default to 1 rather than 0, and string fields default to empty,
        /// never null.
        /// </summary>
        [Description("包装等级")]
        public int PackageLevel { get; set; } = 1;
        [Description("包装数量")]
        public int PackageQty { get; set; } = 1;
        [Description("包装规格描述")]
        public string PackageSpec { get; set; } = string.Empty;
    }
}
