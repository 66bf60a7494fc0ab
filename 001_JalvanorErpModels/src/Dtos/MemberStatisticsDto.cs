/*
 * Holds aggregate member figures: counts, summed balances, and LevelDistribution, an int-to-int
 * map that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// 会员统计 DTO
/// </summary>
public class MemberStatisticsDto
{
    public int TotalCount { get; set; }
    public int MonthNewCount { get; set; }
    public int ActiveCount { get; set; }
    public decimal TotalBalance { get; set; }
    public decimal TotalGiftBalance { get; set; }
    public Dictionary<int, int> LevelDistribution { get; set; } = new();
}
