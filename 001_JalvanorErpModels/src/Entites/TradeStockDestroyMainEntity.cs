/*
 * Maps the header row of a stock destruction order to the FreeSql table qwx_trd_stockdestroymain.
 * It holds the estimated total amount and the order type, who managed the stock and who witnessed
 * the destruction, and the reason, method, place and source tag of the destruction. Audit and
 * common order fields come from BaseTradeMainWithAuditEntity.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 销毁出库单主单
/// </summary>
[TableAttribute(Name = "qwx_trd_stockdestroymain")]
[Description("销毁出库单主单")]
public class TradeStockDestroyMainEntity : BaseTradeMainWithAuditEntity, IOrderMainEntity
{
    /// <summary>
    /// 合计销毁金额（按批次成本价估算）
    /// </summary>
    [Description("合计销毁金额（按批次成本价估算）")]
    [ColumnAttribute(DbType = "decimal(26,4)", IsNullable = true)]
    public decimal TotalAmt { get; set; }

    /// <summary>
    /// 订单类型
    /// </summary>
    [Description("订单类型")]
    [ColumnAttribute(MapType = typeof(int), IsNullable = true)]
    public override OrderType OrderType { get; set; } = OrderType.XH;

    [ColumnAttribute(DbType = "varchar(36)", IsNullable = true)]
    [Description("库管员Id")]
    public string StoreManagerId { get; set; } = string.Empty;

    /// <summary>
    /// IsIgnore keeps this off the table: FreeSql neither reads nor writes it, so after a load it
    /// stays empty unless other code fills it from StoreManagerId.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsIgnore = true)]
    [Description("库管员")]
    public string StoreManagerName { get; set; } = string.Empty;

    /// <summary>
    /// Plain text of up to 32 characters rather than an enum, so any reason string is accepted and
    /// the values listed in the description are not enforced.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    [Description("销毁原因（过期/破损/不合格/召回/其他）")]
    public string DestroyReason { get; set; } = string.Empty;

    /// <summary>
    /// Also free text capped at 32 characters, with no check against the methods named in the
    /// description.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    [Description("销毁方式（焚烧/化学/委托第三方/其他）")]
    public string DestroyMethod { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(128)", IsNullable = true)]
    [Description("销毁地点")]
    public string DestroyLocation { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(36)", IsNullable = true)]
    [Description("监督人Id")]
    public string WitnessId { get; set; } = string.Empty;

    /// <summary>
    /// Display name for WitnessId; like StoreManagerName it is ignored by FreeSql and never saved.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsIgnore = true)]
    [Description("监督人")]
    public string WitnessName { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(1024)", IsNullable = true)]
    [Description("订单备注")]
    public string Remark { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("来源标识（如 warning:expired / warning:near-expire / manual）")]
    public string SourceTag { get; set; } = string.Empty;
}
