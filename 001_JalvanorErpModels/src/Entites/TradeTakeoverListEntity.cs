/*
 * Maps one line of a purchase receiving order to qwx_trd_takeoverlist. Each line describes one
 * goods batch: its code, batch number, dates, prices and the quantity counted at each receiving
 * step, from purchased through received, accepted and rejected to returned. Quantity is only an
 * alias for QualifiedQuantity, so reading or writing Quantity works on the accepted amount:
 * setting Quantity to 5 makes QualifiedQuantity 5.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 采购收货单明细
/// </summary>
[TableAttribute(Name = "qwx_trd_takeoverlist")]
[Description("采购收货单明细")]
public class TradeTakeoverListEntity : BaseEntity, ITradeGoodsBatchDetail
{
    /// <summary>
    /// Not marked nullable, so the column is required; it links the line to its order by number.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(36)")]
    [Description("单据编号")]
    public string OrderNo { get; set; }

    [ColumnAttribute(DbType = "varchar(36)")]
    public string GoodCode { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(36)")]
    [Description("批号")]
    public string BatchNo { get; set; }

    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("购进/销售单位")]
    public string TradingUnit { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to false; the column accepts null but the bool property cannot hold one.
    /// </summary>
    [ColumnAttribute(IsNullable = true)]
    [Description("是否拆零")]
    public bool IsChaiLing { get; set; } = false;

    /// <summary>
    /// Defaults to midnight of the local date at the time the object is created, so a line built
    /// without a date carries that day rather than DateTime.MinValue.
    /// </summary>
    [Description("生产日期")]
    [ColumnAttribute(DbType = "datetime", IsNullable = true)]
    public DateTime MftDate { get; set; } = DateTime.Now.Date;

    /// <summary>
    /// Same default as MftDate, evaluated separately, so the two differ by a day only if
    /// construction happens to cross midnight.
    /// </summary>
    [Description("有效期")]
    [ColumnAttribute(DbType = "datetime", IsNullable = true)]
    public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

    /// <summary>
    /// 数量（验收/合格数量）
    /// </summary>
    [Description("数量（验收/合格数量）")]
    public int Quantity { get => QualifiedQuantity; set { QualifiedQuantity = value; } }

    /// <summary>
    /// 单价
    /// </summary>
    [Description("单价")]
    [ColumnAttribute(DbType = "decimal(26,4)", IsNullable = true)]
    public decimal Price { get; set; }

    /// <summary>
    /// 合计金额
    /// </summary>
    [ColumnAttribute(IsNullable = true)]
    [Description("合计金额")]
    public decimal TotalAmt { get; set; }


    /// <summary>
    /// 成本价格
    /// </summary>
    [Description("成本价格")]
    [ColumnAttribute(DbType = "decimal(26,4)", IsNullable = true)]
    public decimal CostPrice { get; set; }


    /// <summary>
    /// Text form of the production date kept beside MftDate in a varchar(36) column; nothing in
    /// this class keeps the two in step.
    /// </summary>
    [Description("生产日期")]
    [ColumnAttribute(DbType = "varchar(36)", IsNullable = true)]
    public string? MftDateEx { get; set; }

    /// <summary>
    /// Text form of UsefulDate, likewise not synchronised with the DateTime property.
    /// </summary>
    [Description("有效期")]
    [ColumnAttribute(DbType = "varchar(36)", IsNullable = true)]
    public string? UsefulDateEx { get; set; }

    /// <summary>
    /// Optional and stored on each line, so the lines of one order can each carry a supplier Id.
    /// </summary>
    [Description("供应商Id")]
    [ColumnAttribute(DbType = "varchar(36)", IsNullable = true)]
    public string? SupplierId { get; set; }

    [ColumnAttribute(IsNullable = true)]
    [Description("行号")]
    public int Index { get; set; }

    /// <summary>
    /// 采购数量
    /// </summary>
    [Description("采购数量")]
    [ColumnAttribute(IsNullable = true)]
    public int PurchaseQuantity { get; set; }

    /// <summary>
    /// 到货数量
    /// </summary>
    [Description("到货数量")]
    [ColumnAttribute(IsNullable = true)]
    public int RecvQuantity { get; set; }

    /// <summary>
    /// 验收数量
    /// </summary>
    [Description("验收数量（合格数量）")]
    [ColumnAttribute(IsNullable = true)]
    public int QualifiedQuantity { get; set; }

    /// <summary>
    /// 不合格数量
    /// </summary>
    [Description("不合格数量")]
    [ColumnAttribute(IsNullable = true)]
    public int UnQualifiedQuantity { get; set; }

    /// <summary>
    /// 退出数量
    /// </summary>
    [Description("退出数量")]
    [ColumnAttribute(IsNullable = true)]
    public int RtnoutQuantity { get; set; }

    /// <summary>
    /// The five strings from here down are nullable free text of up to 64 characters each, and they
    /// stay null until a value is recorded.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string? PackCase { get; set; }

    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string? FaceCase { get; set; }

    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string? QltyCase { get; set; }

    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string? VerifyRst { get; set; }

    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string? UnqlfRsn { get; set; }
}
