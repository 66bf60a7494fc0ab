/*
 * Maps one detail row of a maintenance order to the qwx_gsp_mtlist table through FreeSql
 * attributes: goods and batch, quantities and prices, quality-check findings and maintenance
 * settings. Properties in the temporary region are ignored by the mapper and live only in memory.
 * Because the class implements ITradeGoodsBatchDetail and IOrderDetailEntity, code written against
 * those interfaces can handle these rows alongside other order details.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;

using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 养护从表实体（质量检查验收实体）
/// </summary>
[Table(Name = "qwx_gsp_mtlist")]
public class GspMtlistEntity : BaseEntity, ITradeGoodsBatchDetail, IOrderDetailEntity
{
    /// <summary>
    /// The Guid key is stored as varchar(36) through MapType, and its standard hyphenated text form
    /// is exactly 36 characters. Each new instance gets a fresh Guid, so callers need not assign
    /// one before insert.
    /// </summary>
    [Column(IsPrimary = true, DbType = "varchar(36)", MapType = typeof(string))]
    public override Guid Id { get; set; } = Guid.NewGuid();

    [Column(DbType = "varchar(36)")]
    [Description("单据编号")]
    public string OrderNo { get; set; }
    [Column(DbType = "varchar(36)")]
    public string GoodCode { get; set; } = string.Empty;
    /// <summary>购进/销售单位</summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("购进/销售单位")]
    public string TradingUnit { get; set; } = string.Empty;
    [Column(DbType = "varchar(36)")]
    [Description("批号")]
    public string BatchNo { get; set; }
    /// <summary>
    /// Defaults to midnight of the local day on which the instance is created. MftDateEx holds the
    /// same date as text, and the entity does not keep the two in step.
    /// </summary>
    [Description("生产日期")]
    [Column(DbType = "datetime", IsNullable = true)]
    public DateTime MftDate { get; set; } = DateTime.Now.Date; 
    [Column(DbType = "datetime", IsNullable = true)]
    [Description("有效期")]
    public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

    [Description("是否拆零")]
    public bool IsChaiLing { get; set; }

    [Column(IsNullable = true)]
    [Description("数量")]
    public int Quantity { get; set; }

    /// <summary>
    /// decimal(26,4) keeps four places after the point, so a price such as 3.12345 cannot be stored
    /// exactly. CostPrice uses the same type, while TotalAmt takes the mapper's default decimal
    /// type.
    /// </summary>
    [Description("单价")]
    [Column(DbType = "decimal(26,4)", IsNullable = true)]
    public decimal Price { get; set; }

    [Column(IsNullable = true)]
    [Description("合计金额")]
    public decimal TotalAmt { get; set; }

    [Column(DbType = "decimal(26,4)", IsNullable = true)]
    [Description("成本价格")]
    public decimal CostPrice { get; set; }

    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("生产日期")]
    public string MftDateEx { get; set; }

    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("有效期")]
    public string UsefulDateEx { get; set; }

    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("供应商Id")]
    public string SupplierId { get; set; }

    [Column(IsNullable = true)]
    [Description("行号")]
    public int Index { get; set; }

    [Description("养护时的库存数量")]
    [Column(IsNullable = true)]
    public int StockQuantity { get; set; }
    #region 质量相关（原业务 质量验收）
    [Column(StringLength = 64, IsNullable = true)]
    [Description("外观质量")]
    public string FaceQlty { get; set; }

    [Column(StringLength = 64, IsNullable = true)]
    [Description("包装情况")]
    public string PackCase { get; set; }

    [Column(StringLength = 50, IsNullable = true)]
    [Description("质量情况")]
    public string Quality { get; set; }

    [Column(StringLength = 50, IsNullable = true)]
    [Description("处理结果")]
    public string Result { get; set; }

    [Column(StringLength = 50, IsNullable = true)]
    [Description("处理意见")]
    public string Solution { get; set; }
    #endregion

    #region 养护相关（原业务 质量验收 设置 + 养护控制）
    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("养护方式")]
    public string MTStyle { get; set; }

    [Column(DbType = "int", IsNullable = true)]
    [Description("效期养护周期")]
    public int MTUseful { get; set; }

    /// <summary>
    /// Both maintenance dates default to DateTime.MinValue, so a new row holds that value until one
    /// is assigned. Date columns drop any time of day.
    /// </summary>
    [Column(DbType = "date", IsNullable = true)]
    [Description("上次养护日期")]
    public DateTime LastMTDate { get; set; } = DateTime.MinValue;

    [Column(DbType = "date", IsNullable = true)]
    [Description("养护日期")]
    public DateTime MTDate { get; set; } = DateTime.MinValue;
    #endregion
    [Column(StringLength = 200, IsNullable = true)]
    [Description("备注")]
    public string? Remark { get; set; }

    #region 临时字段
    /// <summary>
    /// IsIgnore keeps these five display fields out of the table: the mapper neither writes them on
    /// save nor fills them on load, so a query or caller has to set them.
    /// </summary>
    [Column(IsIgnore = true)]
    public string GoodName { get; set; } = string.Empty;
    [Column(IsIgnore = true)]
    public string Factory { get; set; } = string.Empty;
    [Column(IsIgnore = true)]
    public string Spec { get; set; } = string.Empty;
    [Column(IsIgnore = true)]
    public string PackageSpec { get; set; } = string.Empty;
    [Column(IsIgnore = true)]
    public string GoodsUnit { get; set; } = string.Empty;
    #endregion
}
