using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 采购退货通知单InfoDto
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class RtninInfoDto : OrderInfo<RtninMainDto, RtninListDto>
    {
        /// <summary>
        /// 是否成功创建
        /// </summary>
        public bool IsSuccessed { get; set; }

        /// <summary>
        /// 原始销售信息
        /// </summary>
        public SaleInfoDto OriginalSaleInfo { get; set; }
    }
}
