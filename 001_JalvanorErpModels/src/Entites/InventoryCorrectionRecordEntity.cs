/*
 * Maps one line of an inventory correction to qwx_inv_correction_record, holding for one goods
 * code the whole-package and ChaiLing stock before and after. The change itself is not stored and
 * follows from each pair: PreStockQuantity 10 and AfterStockQuantity 8 mean two packages were
 * removed. Several rows may share a BatchId.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 库存校正记录实体
/// </summary>
[Description("库存校正记录")]
[Table(Name = "qwx_inv_correction_record")]
[Index("idx_inv_corr_batchid", nameof(BatchId), false)]
[Index("idx_inv_corr_goodcode", "TenantId, GoodCode", false)]
public class InventoryCorrectionRecordEntity : BaseEntity
{
    /// <summary>
    /// Required and indexed without uniqueness. The second index names TenantId and GoodCode as a
    /// raw string, so renaming either property would not update it.
    /// </summary>
    [Column(DbType = "varchar(36)", IsNullable = false)]
    [Description("校正批次ID")]
    public string BatchId { get; set; } = string.Empty;

    /// <summary>
    /// Stored as the enum's int value, so renumbering InventoryCorrectionType members would change
    /// the meaning of saved rows. Defaults to Single.
    /// </summary>
    [Column(MapType = typeof(int), IsNullable = false)]
    [Description("校正类型")]
    public InventoryCorrectionType CorrectionType { get; set; } = InventoryCorrectionType.Single;

    [Column(DbType = "varchar(36)", IsNullable = false)]
    [Description("商品编码")]
    public string GoodCode { get; set; } = string.Empty;

    [Column(DbType = "varchar(200)", IsNullable = true)]
    [Description("商品名称")]
    public string GoodName { get; set; } = string.Empty;

    [Column(DbType = "varchar(100)", IsNullable = true)]
    [Description("规格")]
    public string Spec { get; set; } = string.Empty;

    [Column(DbType = "varchar(50)", IsNullable = true)]
    [Description("单位")]
    public string Unit { get; set; } = string.Empty;

    [Column(IsNullable = false)]
    [Description("校正前·整包装库存")]
    public int PreStockQuantity { get; set; }

    [Column(IsNullable = false)]
    [Description("校正后·整包装库存")]
    public int AfterStockQuantity { get; set; }

    [Column(IsNullable = false)]
    [Description("校正前·拆零库存")]
    public int PreChaiLingStockQuantity { get; set; }

    [Column(IsNullable = false)]
    [Description("校正后·拆零库存")]
    public int AfterChaiLingStockQuantity { get; set; }

    /// <summary>
    /// Counts the batch rows summed into this record and is unrelated to the correction BatchId.
    /// </summary>
    [Column(IsNullable = false)]
    [Description("汇总参与的批次行数")]
    public int BatchCount { get; set; }

    [Column(DbType = "varchar(500)", IsNullable = true)]
    [Description("备注")]
    public string Remark { get; set; } = string.Empty;
}
