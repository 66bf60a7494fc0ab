using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// 入库单查询信息(主表+全部明细)
/// </summary>
public class BuyinSearchInfoDto : BuyinMainDto
{
    /// <summary>
    /// 入库单明细
    /// </summary>
    public List<BuyinListDto> Details { get; set; } = [];
}
