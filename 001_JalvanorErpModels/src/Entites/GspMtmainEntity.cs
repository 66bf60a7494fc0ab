/*
 * Maps the header of a maintenance order to qwx_gsp_mtmain, adding operator and maintenance
 * settings to the audit and trade fields of BaseTradeMainWithAuditEntity. MTStyle, MTUseful and
 * MTDate also appear on each GspMtlistEntity row.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 养护主表实体（质量检查验收实体）
/// 继承自 <see cref="BaseTradeMainWithAuditEntity"/>，包含审核及基础交易字段
/// </summary>
[Table(Name = "qwx_gsp_mtmain")]
public class GspMtmainEntity : BaseTradeMainWithAuditEntity
{
    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("录入人Id")]
    public string OperatorId { get; set; }
    /// <summary>
    /// IsIgnore keeps the operator name out of the table despite its DbType, so it exists only in
    /// memory alongside the stored OperatorId.
    /// </summary>
    [Column(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
    [Description("录入人")]
    public string OperatorName { get; set; }
    #region 养护相关（原业务 质量验收 设置 + 养护控制）
    [Column(DbType = "varchar(36)", IsNullable = true)]
    [Description("养护方式")]
    public string MTStyle { get; set; }

    [Column(DbType = "int", IsNullable = true)]
    [Description("效期养护周期")]
    public int MTUseful { get; set; }

    [Column(DbType = "date", IsNullable = true)]
    [Description("养护日期")]
    public DateTime MTDate { get; set; } = DateTime.MinValue;
    #endregion

    [Column(StringLength = 500, IsNullable = true)]
    [Description("备注")]
    public string Remark { get; set; }
    /// <summary>
    /// The enum is stored as its int value, and new headers default to OrderType.YH.
    /// </summary>
    [Column(MapType = typeof(int), IsNullable = true)]
    [Description("订单类型")]
    public override OrderType OrderType { get; set; } = OrderType.YH;
}
