using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// 会员Dto类
/// </summary>
[Table(DisableSyncStructure = true)]
public class MemberDto : Base.BaseDto
{
    #region 基本信息

    /// <summary>
    /// 会员编码
    /// </summary>
    [Description("会员编码")]
    public string MemberCode { get; set; } = string.Empty;

    /// <summary>
    /// 会员姓名
    /// </summary>
    [Description("会员姓名")]
    public string MemberName { get; set; } = string.Empty;

    /// <summary>
    /// 快捷码
    /// </summary>
    [Description("快捷码")]
    public string MemberDoCode { get; set; } = string.Empty;

    /// <summary>
    /// 性别
    /// </summary>
    [Description("性别")]
    public int Sex { get; set; } = 0;

    /// <summary>
    /// 生日
    /// </summary>
    [Description("生日")]
    public DateTime Birthday { get; set; }

    /// <summary>
    /// 证件号码
    /// </summary>
    [Description("证件号码")]
    public string CertNo { get; set; } = string.Empty;

    /// <summary>
    /// 证件类型
    /// </summary>
    [Description("证件类型")]
    public CertType CertType { get; set; }

    /// <summary>
    /// 地址
    /// </summary>
    [Description("地址")]
    public string Address { get; set; } = string.Empty;

    /// <summary>
    /// 联系电话
    /// </summary>
    [Description("联系电话")]
    public string Phone { get; set; } = string.Empty;

    /// <summary>
    /// 卡号
    /// </summary>
    [Description("卡号")]
    public string CardNo { get; set; } = string.Empty;
    #endregion

    #region 余额信息
    /// <summary>
    /// 会员密码
    /// </summary>
    [Description("会员密码")]
    public string PassWord { get; set; } = string.Empty;

    /// <summary>
    /// 会员标签
    /// </summary>
    [Description("会员标签")]
    public string Tags { get; set; } = string.Empty;

    /// <summary>
    /// 备注
    /// </summary>
    [Description("备注")]
    public string Remark { get; set; } = string.Empty;

    /// <summary>
    /// 充值余额
    /// </summary>
    [Description("充值余额")]
    public decimal Balance { get; set; }

    /// <summary>
    /// 注册门店
    /// </summary>
    [Description("注册门店")]
    public string RegisterStore { get; set; } = string.Empty;

    /// <summary>
    /// 推荐人
    /// </summary>
    [Description("推荐人")]
    public string ReferrerName { get; set; } = string.Empty;
    #endregion

    #region 折扣 积分

    /// <summary>
    /// 打折比率
    /// </summary>
    [Description("打折比率")]
    public decimal DiscountRate { get; set; }

    /// <summary>
    /// 初始积分
    /// </summary>
    [Description("初始积分")]
    public decimal InitialIntegral { get; set; } = 0;

    /// <summary>
    /// 累计积分
    /// </summary>
    [Description("累计积分")]
    public decimal TotalIntegral { get; set; } = 0;

    /// <summary>
    /// 已兑积分
    /// </summary>
    [Description("已兑积分")]
    public decimal UsedIntegral { get; set; } = 0;

    /// <summary>
    /// 现有积分
    /// </summary>
    [Description("现有积分")]
    public decimal CurrIntegral { get; set; } = 0;
    #endregion

    #region 同步字段
    /// <summary>
    /// These stay null until the first purchase, redemption or recharge, so code that reads them
    /// must handle null.
    /// </summary>
    [Description("最近消费时间")]
    public DateTime? LastBuyTime { get; set; } //最近消费时间
    [Description("最近兑奖时间")]
    public DateTime? LastConversionTime { get; set; } //最近兑奖时间
    [Description("最近充值时间")]
    public DateTime? LastRechargeTime { get; set; } //最近充值时间
    [Description("会员等级")]
    public int MemberLevel { get; set; }
    /// <summary>
    /// Kept in one region as the totals updated alongside sales, recharges and redemptions.
    /// </summary>
    [Description("累计消费金额")]
    public decimal TotalConsumeAmt { get; set; }
    /// <summary>
    /// Gift balance is held apart from Balance, so the spendable total is the sum of the two.
    /// </summary>
    [Description("赠送余额")]
    public decimal GiftBalance { get; set; }
    [Description("消费次数")]
    public int ConsumeCount { get; set; } = 0;
    #endregion
}
