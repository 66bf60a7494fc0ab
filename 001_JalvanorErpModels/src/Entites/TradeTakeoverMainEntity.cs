/*
 * Maps the header of a receiving order to qwx_trd_takeovermain. Next to the amounts and the Ids of
 * the purchaser, reviewer, receiver and handler, it links related documents by order number and
 * records transport details such as times, temperatures, humidity, vehicle and addresses. The
 * display names paired with those Ids are marked IsIgnore and are never stored. TakeoverOrderNo
 * has no value of its own: it reads and writes the inherited OrderNo.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// Takeover/入库，一张入库单，对应一个供应商
/// 总量单据，入库、验收批次、行单据，共用此单据
/// </summary>
[TableAttribute(Name = "qwx_trd_takeovermain")]
public class TradeTakeoverMainEntity : BaseTradeMainWithAuditEntity, IOrderMainEntity
{
    /// <summary>
    /// Four decimal places and up to 22 digits before the point, the same precision as the other
    /// money columns here.
    /// </summary>
    [ColumnAttribute(DbType = "decimal(26,4)", IsNullable = true)]
    [Description("合计金额")]
    public decimal TotalAmt { get; set; }


    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("采购员Id")]
    public string? PurchaserId { get; set; }


    /// <summary>
    /// IsIgnore overrides the DbType: FreeSql keeps no column for it, so it stays empty after a
    /// load unless it is filled from PurchaserId.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
    [Description("采购员")]
    public string? PurchaserName { get; set; }


    [ColumnAttribute(DbType = "varchar(36)", IsNullable = true)]
    [Description("复核员Id")]
    public string? RePsnId { get; set; }

    [ColumnAttribute(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
    [Description("复核员")]
    public string? RePsnName { get; set; }

    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("收货员Id")]
    public string? TakeoverId { get; set; }

    [ColumnAttribute(DbType = "varchar(64)", IsIgnore = true, IsNullable = true)]
    [Description("收货员")]
    public string? TakeoverName { get; set; }


    /// <summary>
    /// 经手人字段
    /// </summary>
    [ColumnAttribute(DbType = "varchar(36)", MapType = typeof(string), IsNullable = true)]
    [Description("经手人Id")]
    public string? HandlerId { get; set; }

    /// <summary>
    /// Display name paired with HandlerId and ignored by FreeSql like the other name fields.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", MapType = typeof(string), IsIgnore = true, IsNullable = true)]
    [Description("经手人")]
    public string? HandlerName { get; set; }

    /// <summary>
    /// 待付款总额
    /// </summary>
    [ColumnAttribute(DbType = "decimal(26,4)", IsNullable = true)]
    [Description("待付款总额")]
    public decimal WaitPayAmt { get; set; }

    /// <summary>
    /// 已付款总额
    /// </summary>
    [ColumnAttribute(DbType = "decimal(26,4)", IsNullable = true)]
    [Description("已付款总额")]
    public decimal PaymentAmt { get; set; }

    [ColumnAttribute(DbType = "varchar(1024)", IsNullable = true)]
    [Description("订单备注")]
    public string? Remark { get; set; }

    /// <summary>
    /// Saved as the enum's integer value because MapType is int; a new order holds
    /// default(TakeoverStatus), the value zero.
    /// </summary>
    [ColumnAttribute(MapType = typeof(int), StringLength = 32, IsNullable = true)]
    public TakeoverStatus TakeoverStatus { get; set; }

    /// <summary>
    /// 关联的采购单号
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("关联的采购单号")]
    public string? PurchaseOrderNo { get; set; }


    /// <summary>
    /// 关联的收货/验收单号
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("关联的收货/验收单号")]
    public string TakeoverOrderNo { get { return OrderNo; } private set { OrderNo = value; } }

    /// <summary>
    /// 关联的入库单号
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("关联的入库单号")]
    public string? BuyinOrderNo { get; set; }

    /// <summary>
    /// 关联的退货/验收单号
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("关联的退货/验收单号")]
    public string? RtnoutOrderNo { get; set; }

    /// <summary>
    /// 执行提取动作的单据编号
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("执行提取动作的单据编号")]
    public string? ExtractSourceOrder { get; set; }

    /// <summary>
    /// 关联的拒收单号
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("关联的拒收单号")]
    public string? RejectOrderNo { get; set; }

    /// <summary>
    /// Unlike the properties around it, this one has no ColumnAttribute, so FreeSql maps it by
    /// convention from its nullable DateTime type.
    /// </summary>
    public DateTime? KaiPiaoTime { get; set; }
    [ColumnAttribute(IsNullable = true)]
    public DateTime? QiYunTime { get; set; }
    [ColumnAttribute(IsNullable = true)]
    public DateTime? DaoHuoTime { get; set; }

    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("随货同行单号")]
    public string? SuiHuoTongXingNo { get; set; }

    /// <summary>
    /// Temperatures are kept as text of up to 32 characters, not as numbers, so SQL compares them
    /// as strings and any unit or format written into them is kept as given.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    [Description("启运温度")]
    public string? QiYunTemp { get; set; }
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    [Description("到货温度")]
    public string? DaoHuoTemp { get; set; }
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    [Description("途中温度最高")]
    public string? TuZhongTempHigh { get; set; }
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    [Description("途中温度最低")]
    public string? TuZhongTempLow { get; set; }

    /// <summary>
    /// decimal(5,2) holds values up to 999.99 with two decimals; null when no reading was entered.
    /// </summary>
    [ColumnAttribute(DbType = "decimal(5,2)", IsNullable = true)]
    [Description("启运湿度")]
    public decimal? QiYunHumidity { get; set; }
    [ColumnAttribute(DbType = "decimal(5,2)", IsNullable = true)]
    [Description("到货湿度")]
    public decimal? DaoHuoHumidity { get; set; }

    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    [Description("运输工具")]
    public string? YunshuTool { get; set; }
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    [Description("运输工具编号")]
    public string? YunshuToolNo { get; set; }
    /// <summary>
    /// Departure and arrival addresses are each capped at 64 characters.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("启运地址")]
    public string? QiYunAddress { get; set; }
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("到货地址")]
    public string? DaoHuoAddress { get; set; }

    /// <summary>
    /// These yes/no answers are stored as text rather than bool, so the saved wording is whatever
    /// the caller supplies.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    [Description("运输是否密封")]
    public string? IsYunshuMiBi { get; set; }
    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    [Description("运输是否清洁")]
    public string? IsYunshuQingJie { get; set; }

    /// <summary>
    /// Stored as an int through MapType; a new receiving header starts with OrderType.SH.
    /// </summary>
    [ColumnAttribute(MapType = typeof(int), IsNullable = true)]
    [Description("订单类型")]
    public override OrderType OrderType { get; set; } = OrderType.SH;
}
