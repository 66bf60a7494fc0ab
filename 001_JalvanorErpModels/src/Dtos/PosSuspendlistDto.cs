using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// 挂单表
/// </summary>
[Table(DisableSyncStructure = true)]
public class PosSuspendlistDto : IGoodBasePos
{
    /// <summary>
    /// ID
    /// </summary>
    public Guid ID { get; set; } = Guid.NewGuid();

    /// <summary>
    /// 挂单流水号
    /// </summary>
    [Description("挂单流水号")]
    public string SpdSeqNo { get; set; }

    /// <summary>
    /// 行号
    /// </summary>
    [Description("行号")]
    public int LineNum { get; set; }

    /// <summary>
    /// 商品编号
    /// </summary>
    [Description("商品编号")]
    public string GoodCode { get; set; }

    /// <summary>
    /// 商品标准码
    /// </summary>
    [Description("商品标准码")]
    public string GoodStdCode { get; set; }

    /// <summary>
    /// 本位码
    /// </summary>
    [Description("本位码")]
    public string GBCode { get; set; }

    /// <summary>
    /// 批号
    /// </summary>
    [Description("批号")]
    public string BatchNo { get; set; }

    /// <summary>
    /// 生产日期
    /// </summary>
    [Description("生产日期")]
    public DateTime MftDate { get; set; }

    /// <summary>
    /// 有效日期
    /// </summary>
    [Description("有效日期")]
    public DateTime UsefulDate { get; set; }

    /// <summary>
    /// 单位
    /// </summary>
    [Description("单位")]
    public string Unit { get; set; }

    /// <summary>
    /// 数量
    /// </summary>
    [Description("数量")]
    public int SaleNum { get; set; }

    /// <summary>
    /// 价格
    /// </summary>
    [Description("价格")]
    public decimal Price { get; set; }

    /// <summary>
    /// 总金额
    /// </summary>
    [Description("总金额")]
    public decimal TotalAmt { get; set; }

    /// <summary>
    /// 提成金额
    /// </summary>
    [Description("提成金额")]
    public decimal CommAmt { get; set; }

    /// <summary>
    /// 积分数
    /// </summary>
    [Description("积分数")]
    public decimal Integral { get; set; }

    /// <summary>
    /// 销售员编码
    /// </summary>
    [Description("销售员编码")]
    public string SalerCode { get; set; }

    /// <summary>
    /// 销售员姓名
    /// </summary>
    [Description("销售员姓名")]
    public string SalerName { get; set; }

    /// <summary>
    /// 赠品对应购买商品编码
    /// </summary>
    [Description("赠品对应购买商品编码")]
    public string GiftGoodCode { get; set; }

    /// <summary>
    /// 促销标志
    /// </summary>
    [Description("促销标志")]
    public bool PromotionFlag { get; set; }

    /// <summary>
    /// 促销方案号
    /// </summary>
    [Description("促销方案号")]
    public string PromotionNo { get; set; }

    /// <summary>
    /// These goods fields come from IGoodBasePos and repeat the goods data for each suspended line,
    /// so a resumed sale does not need a fresh goods lookup.
    /// </summary>
    public string GoodName { get; set; }
    public string ProductName { get; set; }
    public string DoCode { get; set; }
    /// <summary>
    /// Mirrors the interface; the spelling must stay as it is to match it.
    /// </summary>
    public string DoesType { get; set; }
    public string Style { get; set; }
    public bool IsImport { get; set; }
    public string GoodType { get; set; }
    public string GoodBarCode { get; set; }
    public string Factory { get; set; }
    public string FactoryAddr { get; set; }
    public int DrugType { get; set; }
    public string ApvNo { get; set; }
    public string MedicalInsuranceCode { get; set; }
    public string CountryType { get; set; }
    public decimal SalePrice { get; set; }
    /// <summary>
    /// Both prices are copied in at suspend time, so a price change afterwards does not reach a
    /// resumed sale unless it is reloaded.
    /// </summary>
    public decimal MemberPrice { get; set; }
}
