/*
 * Extends the generic OrderInfo with SaleMainDto and SaleListDto and adds sale flags, member data,
 * gift combos and RcpInfo. Of the reference members, only PromotionGiftCombos starts non-null.
 */
using System.Collections.Generic;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class SaleInfoDto : OrderInfo<SaleMainDto, SaleListDto>
    {
        public bool IsSuccessed { get; set; }
        public bool IsHistory { get; set; }
        public MemberDto MemberInfo { get; set; }
        public List<PromotionGiftComboDto> PromotionGiftCombos { get; set; } = new List<PromotionGiftComboDto>();
        public RcpforsaleDto RcpInfo { get; set; }
    }
}
