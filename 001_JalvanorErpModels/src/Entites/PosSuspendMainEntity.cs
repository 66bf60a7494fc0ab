using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;
/// <summary>
/// 挂单主表
/// </summary>
[Description("挂单主表")]
[Table(Name = "qwx_trd_suspendmain")]
public class PosSuspendMainEntity: ISoftDelete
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
    /// 挂单时间
    /// </summary>
    [Column(DbType = "datetime", IsNullable = true)]
    [Description("挂单时间")]
    public DateTime SpdTime { get; set; }
    /// <summary>
    /// 企业编码
    /// </summary>
    [Column(DbType = "varchar(40)", IsNullable = true)]
    [Description("企业编码")]
    public string CorpCode { get; set; }
    /// <summary>
    /// 商品数量
    /// </summary>
    [Column(IsNullable = true)]
    [Description("商品数量")]
    public int GoodQty { get; set; }
    /// <summary>
    /// 总金额
    /// </summary>
    [Column(DbType = "decimal(26,4)", IsNullable = true)]
    [Description("总金额")]
    public decimal TotalAmt { get; set; }
    /// <summary>
    /// 挂单收银机编号
    /// </summary>
    [Column(DbType = "", IsNullable = true)]
    [Description("挂单收银机编号")]
    public string SpdRegisterNo { get; set; }
    /// <summary>
    /// 挂单原因
    /// </summary>
    [Column(DbType = "varchar(512)", IsNullable = true)]
    [Description("挂单原因")]
    public string SpdRsn { get; set; }
    /// <summary>
    /// 会员编码
    /// </summary>
    [Column(DbType = "varchar(11)", IsNullable = true)]
    [Description("会员编码")]
    public string MemberCode { get; set; }
    /// <summary>
    /// 会员姓名
    /// </summary>
    [Column(DbType = "varchar(64)", IsNullable = true)]
    [Description("会员姓名")]
    public string MemberName { get; set; }
    /// <summary>
    /// 会员卡号
    /// </summary>
    [Column(DbType = "varchar(32)", IsNullable = true)]
    [Description("会员卡号")]
    public string CardNo { get; set; }
    /// <summary>
    /// 操作员编码
    /// </summary>
    [Column(DbType = "varchar(11)", IsNullable = true)]
    [Description("操作员编码")]
    public string OperCode { get; set; }
    /// <summary>
    /// 操作员姓名
    /// </summary>
    [Column(DbType = "varchar(32)", IsNullable = true)]
    [Description("操作员姓名")]
    public string OperName { get; set; }
    /// <summary>
    /// 操作时间
    /// </summary>
    [Column(DbType = "datetime", IsNullable = true)]
    [Description("操作时间")]
    public DateTime OperTime { get; set; }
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
    /// 解挂时间
    /// </summary>
    [Column(DbType = "datetime", IsNullable = true)]
    [Description("解挂时间")]
    public DateTime RmvSpdTime { get; set; }
    /// <summary>
    /// 解挂操作员编码
    /// </summary>
    [Column(DbType = "varchar(11)", IsNullable = true)]
    [Description("解挂操作员编码")]
    public string RmvOperCode { get; set; }
    /// <summary>
    /// 解挂操作员名称
    /// </summary>
    [Column(DbType = "varchar(32)", IsNullable = true)]
    [Description("解挂操作员名称")]
    public string RmvOperName { get; set; }
    /// <summary>
    /// 删除
    /// </summary>
    [Column(IsNullable = true)]
    [Description("删除")]
    public bool IsDeleted { get; set; }
}
