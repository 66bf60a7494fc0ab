using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;
/// <summary>
/// 会员积分记录Dto类
/// </summary>
[Table(DisableSyncStructure = true)]
public class MemberIntegralRecordDto : Base.BaseDto
{
    #region 核心增强
    /// <summary>
    /// 会员ID
    /// </summary>
    [Description("会员ID")]
    public Guid MemberId { get; set; } = Guid.Empty;

    /// <summary>
    /// 会员编号
    /// </summary>
    [Description("会员编号")]
    public string MemberCode { get; set; } = string.Empty;

    /// <summary>
    /// 姓名
    /// </summary>
    [Description("姓名")]
    public string MemberName { get; set; } = string.Empty;

    /// <summary>
    /// 调整类型
    /// </summary>
    [Description("调整类型")]
    public IntegralRecordType ChangeType { get; set; } = IntegralRecordType.System;

    /// <summary>
    /// 调整积分
    /// </summary>
    [Description("调整积分")]
    public decimal ChangeIntegral { get; set; }

    /// <summary>
    /// 调整前积分
    /// </summary>
    public decimal PreIntegral { get; set; }

    /// <summary>
    /// 调整后积分
    /// </summary>
    public decimal AfterIntegral { get; set; }

    /// <summary>
    /// 调整时间
    /// </summary>
    [Description("调整时间")]
    public DateTime? BusiOrderTime { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string Remark { get; set; } = string.Empty;

    /// <summary>
    /// 业务单据号
    /// </summary>
    [Description("业务单据号")]
    public string BusiOrderNo { get; set; } = string.Empty;

    /// <summary>
    /// 积分有效期
    /// </summary>
    [Description("积分有效期")]
    public DateTime? ExpireTime { get; set; } = new DateTime(2099, 1, 1);

    /// <summary>
    /// 操作员ID
    /// </summary>
    public string OperatorId { get; set; }

    /// <summary>
    /// 操作员姓名
    /// </summary>
    public string OperatorName { get; set; }

    /// <summary>
    /// 已消耗的积分数
    /// </summary>
    [Description("已消耗的积分数")]
    public decimal ConsumedIntegral { get; set; }

    #endregion

}
