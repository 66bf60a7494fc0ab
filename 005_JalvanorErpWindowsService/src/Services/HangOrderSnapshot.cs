/*
 * Freezes a held cart's main record, lines, member and hold time; Summary shows line count and the
 * TotalAmt sum, whose amount prints empty when Details is null.
 */
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 挂单快照：把挂出时的购物车状态整体冻结，呼出时还原。
/// 包含 Main、Details、会员与挂出时间。
/// </summary>
public class HangOrderSnapshot
{
    public SaleMainDto? Main { get; set; }

    public List<SaleListDto>? Details { get; set; }

    public MemberDto? Member { get; set; }

    public DateTime HangTime { get; set; }

    /// <summary>挂单列表行摘要：商品种数 + 应收合计。</summary>
    public string Summary => $"{Details?.Count ?? 0}种 ¥{Details?.Sum(d => d.TotalAmt):N2}";
}
