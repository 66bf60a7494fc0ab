using System;
using FreeSql.DataAnnotations;
using System.ComponentModel;
namespace Jalvanor.Erp.Models.Entites;
/// <summary>
/// 挂单明细
/// </summary>
[Description("挂单明细")]
[Table(Name = "qwx_trd_suspendlist")]
public class PosSuspendListEntity
{
    /// <summary>
    /// 主键
    /// </summary>
    [Column(MapType = typeof(string), StringLength = 40, IsPrimary = true, IsNullable = true)]
    public Guid ID { get; set; } = Guid.NewGuid();
    /// <summary>
    /// 挂单流水号
    /// </summary>
    [Column(DbType = "varchar(30)", IsNullable = true)]
    [Description("挂单流水号")]
    public string SpdSeqNo { get; set; }
    /// <summary>
    /// 行号
    /// </summary>
    [Column(IsNullable = true)]
    [Description("行号")]
    public int LineNum { get; set; }
    /// <summary>
    /// 商品编号
    /// </summary>
    [Column(DbType = "varchar(11)", IsNullable = true)]
    [Description("商品编号")]
    public string GoodCode { get; set; }
    /// <summary>
    /// 商品标准码
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("商品标准码")]
    public string GoodStdCode { get; set; }
    /// <summary>
    /// 本位码
    /// </summary>
    [Column(DbType = "varchar(20)", IsNullable = true)]
    [Description("本位码")]
    public string GBCode { get; set; }
    /// <summary>
    /// 批号
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("批号")]
    public string BatchNo { get; set; }
    /// <summary>
    /// 生产日期
    /// </summary>
    [Column(DbType = "datetime", IsNullable = true)]
    [Description("生产日期")]
    public DateTime MftDate { get; set; }
    /// <summary>
    /// 有效日期
    /// </summary>
    [Column(DbType = "datetime", IsNullable = true)]
    [Description("有效日期")]
    public DateTime UsefulDate { get; set; }
    /// <summary>
    /// 单位
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("单位")]
    public string Unit { get; set; }
    /// <summary>
    /// 数量
    /// </summary>
    [Column(IsNullable = true)]
    [Description("数量")]
    public int SaleNum { get; set; }
    /// <summary>
    /// 价格
    /// </summary>
    [Column(DbType = "decimal(12,4)", IsNullable = true)]
    [Description("价格")]
    public decimal Price{ get; set; }
    /// <summary>
    /// 总金额
    /// </summary>
    [Column(DbType = "decimal(26,4)", IsNullable = true)]
    [Description("总金额")]
    public decimal TotalAmt { get; set; }
    /// <summary>
    /// 提成金额
    /// </summary>
    [Column(DbType = "decimal(26,4)", IsNullable = true)]
    [Description("提成金额")]
    public decimal CommAmt { get; set; }
    /// <summary>
    /// 积分数
    /// </summary>
    [Column(DbType = "decimal(26,4)", IsNullable = true)]
    [Description("积分数")]
    public decimal Integral { get; set; }
    /// <summary>
    /// 销售员编码
    /// </summary>
    [Column(DbType = "varchar(11)", IsNullable = true)]
    [Description("销售员编码")]
    public string SalerCode { get; set; }
    /// <summary>
    /// 销售员姓名
    /// </summary>
    [Column(DbType = "varchar(32)", IsNullable = true)]
    [Description("销售员姓名")]
    public string SalerName { get; set; }
    /// <summary>
    /// 赠品对应购买商品编码
    /// </summary>
    [Column(DbType = "varchar(32)", IsNullable = true)]
    [Description("赠品对应购买商品编码")]
    public string GiftGoodCode { get; set; }
    /// <summary>
    /// 促销标志
    /// </summary>
    [Column(DbType = "tinyint(1)", IsNullable = true)]
    [Description("促销标志")]
    public bool PromotionFlag { get; set; }
    /// <summary>
    /// 促销方案号
    /// </summary>
    [Column(DbType = "varchar(32)", IsNullable = true)]
    [Description("促销方案号")]
    public string PromotionNo { get; set; }
}
