/*
 * Maps a combined receiving and acceptance record to qwx_gsp_receiving_inspection: supplier and
 * delivery, goods and batch, production and expiry dates, quantity, package state and the
 * inspection outcome. Supplier, goods, manufacturer and inspector names are stored as plain text
 * next to their ids or codes, so a row reads on its own. String properties start as empty strings,
 * so unset text is saved as empty rather than NULL.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 收货及验收记录实体（收货、验收重构，合并源使用）
/// </summary>
[Description("收货及验收记录")]
[Table(Name = "qwx_gsp_receiving_inspection")]
public class GspReceivingInspectionEntity : BaseEntity
{
    /// <summary>
    /// Defaults to the local time at which the instance is created, including the time of day.
    /// </summary>
    [Column(IsNullable = true)]
    public DateTime InspectionDate { get; set; } = DateTime.Now;

    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string SupplierId { get; set; } = string.Empty;

    [Column(DbType = "varchar(128)", IsNullable = true)]
    public string SupplierName { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string DeliveryOrderNo { get; set; } = string.Empty;

    [Column(DbType = "varchar(8)", IsNullable = true)]
    public string GoodCode { get; set; } = string.Empty;

    [Column(DbType = "varchar(128)", IsNullable = true)]
    public string GoodName { get; set; } = string.Empty;

    [Column(DbType = "varchar(128)", IsNullable = true)]
    public string Specification { get; set; } = string.Empty;

    [Column(DbType = "varchar(256)", IsNullable = true)]
    public string Manufacturer { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string BatchNo { get; set; } = string.Empty;

    /// <summary>
    /// Unlike ExpiryDate, this column is not marked nullable, so a value is always written. An
    /// unset property writes default(DateTime), which equals DateTime.MinValue.
    /// </summary>
    public DateTime ProductionDate { get; set; }

    [Column(IsNullable = true)]
    public DateTime ExpiryDate { get; set; }

    [Column(DbType = "varchar(32)", IsNullable = true)]
    public string Unit { get; set; } = string.Empty;

    [Column(IsNullable = true)]
    public int Quantity { get; set; }

    /// <summary>
    /// Starts true, so a record counts the package as intact unless a caller sets it to false.
    /// </summary>
    public bool IsPackageIntact { get; set; } = true;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string QualityStatus { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string InspectionResult { get; set; } = string.Empty;

    [Column(DbType = "varchar(36)", IsNullable = true)]
    public string InspectorId { get; set; } = string.Empty;

    [Column(DbType = "varchar(64)", IsNullable = true)]
    public string InspectorName { get; set; } = string.Empty;

    [Column(DbType = "text", IsNullable = true)]
    public string UnqualifiedSituation { get; set; } = string.Empty;

    [Column(DbType = "text", IsNullable = true)]
    public string ProcessingMeasures { get; set; } = string.Empty;

    [Column(DbType = "varchar(512)", IsNullable = true)]
    public string Remark { get; set; } = string.Empty;
}
