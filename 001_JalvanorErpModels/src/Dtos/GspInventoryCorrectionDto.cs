/*
 * Defines two inventory correction shapes: a preview comparing stored stock and ChaiLing stock
 * with caller-supplied After values, and a record of a correction already made. Both compute their
 * differences on read as After minus Pre, so they never drift from the quantities. The preview
 * also derives three flags from those numbers: no batches, already consistent and entirely empty.
 */
using Jalvanor.Erp.Models.Common.Enums;
using System;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// 库存修正预览结果（只读查询，不含写操作）
/// </summary>
public class InventoryCorrectionPreviewDto
{
    /// <summary>
    /// Item identity and display fields; all default to empty strings rather than null.
    /// </summary>
    public string GoodCode { get; set; } = string.Empty;
    public string GoodName { get; set; } = string.Empty;
    public string Spec { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;

    // 修正前
    public int PreStockQuantity { get; set; }
    public int PreChaiLingStockQuantity { get; set; }

    // 以批号库存为准计算（根据分零状态路由）
    public int AfterStockQuantity { get; set; }
    /// <summary>
    /// A preview with zero batches can still need correction. With Pre 5 and After 0, HasNoBatch is
    /// true, IsConsistent is false and IsEmptyStock is false.
    /// </summary>
    public int AfterChaiLingStockQuantity { get; set; }

    /// <summary>
    /// Negative when stock shrinks: Pre 10 and After 7 give -3.
    /// </summary>
    public int StockDiff => AfterStockQuantity - PreStockQuantity;
    public int ChaiLingStockDiff => AfterChaiLingStockQuantity - PreChaiLingStockQuantity;

    /// <summary>
    /// 是否无批号（虚构记录：主数据有，批号记录合计为零）
    /// </summary>
    public bool HasNoBatch => BatchCount == 0;

    /// <summary>参与计算的批号数</summary>
    public int BatchCount { get; set; }

    /// <summary>是否已是一致状态，无需修正</summary>
    public bool IsConsistent => StockDiff == 0 && ChaiLingStockDiff == 0;

    /// <summary>
    /// 是否空库存（批号为0 且 主数据原值为0，无任何数据）。
    /// 空库存场景执行修正无意义，前端应隐藏按钮。
    /// </summary>
    public bool IsEmptyStock =>
        PreStockQuantity == 0 && AfterStockQuantity == 0
        && PreChaiLingStockQuantity == 0 && AfterChaiLingStockQuantity == 0;
}

/// <summary>
/// 修正分页记录 Dto（对应 GSP_InventoryCorrection）
/// </summary>
public class InventoryCorrectionRecordDto
{
    /// <summary>
    /// Record row whose differences are recomputed from its stored Pre and After values, not held
    /// separately.
    /// </summary>
    public Guid Id { get; set; }
    public string BatchId { get; set; } = string.Empty;
    public InventoryCorrectionType CorrectionType { get; set; }

    public string GoodCode { get; set; } = string.Empty;
    public string GoodName { get; set; } = string.Empty;
    public string Spec { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;

    public int PreStockQuantity { get; set; }
    public int AfterStockQuantity { get; set; }
    public int StockDiff => AfterStockQuantity - PreStockQuantity;

    public int PreChaiLingStockQuantity { get; set; }
    public int AfterChaiLingStockQuantity { get; set; }
    public int ChaiLingStockDiff => AfterChaiLingStockQuantity - PreChaiLingStockQuantity;

    /// <summary>
    /// Number of batches the correction was computed over.
    /// </summary>
    public int BatchCount { get; set; }
    public string Remark { get; set; } = string.Empty;
    public string CreatorId { get; set; } = string.Empty;
    public string CreatorName { get; set; } = string.Empty;
    /// <summary>
    /// Creator id and name are stored side by side, so the name needs no lookup.
    /// </summary>
    public DateTime CreationTime { get; set; }
}
