/*
 * Header of a buyin order, holding the total amount, the purchaser, receiver and store manager,
 * linked purchase, takeover and return order numbers, and transport readings for drug shipments.
 * It builds on BaseTradeMainWithAuditDto, defaults OrderType to RK and exposes the inherited
 * OrderNo again as BuyinOrderNo. Each staff name is a FreeSql-ignored companion of its Id field.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

[Table(DisableSyncStructure = true)]
public class BuyinMainDto : BaseTradeMainWithAuditDto
{
    [Description("订单类型")]
    public override OrderType OrderType { get; set; } = OrderType.RK;

    [Description("合计金额")]
    public decimal TotalAmt { get; set; }

    [Description("采购员Id")]
    public string PurchaserId { get; set; }

    [Column(IsIgnore = true), Description("采购员")]
    public string PurchaserName { get; set; }

    [Description("收货员Id")]
    public string TakeoverId { get; set; }

    [Column(IsIgnore = true), Description("收货员")]
    public string TakeoverName { get; set; }

    [Description("库管员Id")]
    public string StoreManagerId { get; set; }

    [Column(IsIgnore = true), Description("库管员")]
    public string StoreManagerName { get; set; }

    [Description("订单备注")]
    public string Remark { get; set; }

    [Description("关联的采购单号")]
    public string PurchaseOrderNo { get; set; }

    [Description("关联的收货/验收单号")]
    public string TakeoverOrderNo { get; set; }

    [Description("关联的入库单号")]
    public string BuyinOrderNo { get => OrderNo; private set => OrderNo = value; }

    [Description("关联的退货/验收单号")]
    public string RtnoutOrderNo { get; set; }

    /// <summary>
    /// 执行提取动作的单据编号。
    /// </summary>
    [Description("执行提取动作的单据编号")]
    public string ExtractSourceOrder { get; set; }

    #region 扩展数据（药品）

    public DateTime? KaiPiaoTime { get; set; }

    public DateTime? QiYunTime { get; set; }

    public DateTime? DaoHuoTime { get; set; }

    [Description("随货同行单号")]
    public string SuiHuoTongXingNo { get; set; }

    [Description("启运温度")]
    public string QiYunTemp { get; set; }

    [Description("到货温度")]
    public string DaoHuoTemp { get; set; }

    [Description("途中温度最高")]
    public string TuZhongTempHigh { get; set; }

    [Description("途中温度最低")]
    public string TuZhongTempLow { get; set; }

    /// <summary>
    /// Humidity readings are nullable decimals, while the temperature readings are free-text
    /// strings.
    /// </summary>
    [Description("启运湿度")]
    public decimal? QiYunHumidity { get; set; }

    [Description("到货湿度")]
    public decimal? DaoHuoHumidity { get; set; }

    [Description("运输工具")]
    public string YunshuTool { get; set; }

    [Description("运输工具编号")]
    public string YunshuToolNo { get; set; }

    [Description("启运地址")]
    public string QiYunAddress { get; set; }

    [Description("到货地址")]
    public string DaoHuoAddress { get; set; }

    [Description("到货地址")]
    public string IsYunshuMiBi { get; set; }

    [Description("到货地址")]
    public string IsYunshuQingJie { get; set; }
    #endregion
}
