using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// 用户信息表
/// </summary>
[Table(DisableSyncStructure = true)]
public class MisUserDto : Base.BaseDto, IUserInfo<Guid>
{
    /// <summary>
    /// ID（使用GUID）
    /// </summary>
    public override Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// 用户编码
    /// </summary>
    [Description("用户编码")]
    public string UserCode { get; set; } = string.Empty;

    /// <summary>
    /// 用户名称
    /// </summary>
    [Description("用户名称")]
    public string UserName { get; set; } = string.Empty;

    /// <summary>
    /// 登录名
    /// </summary>
    [Description("登录名")]
    public string LoginName { get; set; } = string.Empty;

    /// <summary>
    /// 密码
    /// </summary>
    [Description("密码")]
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// 性别
    /// </summary>
    [Description("性别")]
    public int Sex { get; set; } = 1;

    /// <summary>
    /// 用户类型
    /// </summary>
    public string UserType { get; set; } = string.Empty;

    /// <summary>
    /// 用户电话
    /// </summary>
    public string Phone { get; set; } = string.Empty;

    /// <summary>
    /// 身份证号
    /// </summary>
    public string IDCardNo { get; set; } = string.Empty;

    /// <summary>
    /// 毕业学校
    /// </summary>
    public string School { get; set; } = string.Empty;

    /// <summary>
    /// 所学专业
    /// </summary>
    public string Major { get; set; } = string.Empty;

    /// <summary>
    /// 证件类型
    /// </summary>
    public string Qualification { get; set; } = string.Empty;

    /// <summary>
    /// 用户地址（家庭住址）
    /// </summary>
    public string Address { get; set; } = string.Empty;

    /// <summary>
    /// 备注
    /// </summary>
    public string Remark { get; set; } = string.Empty;

    /// <summary>
    /// 出生日期
    /// </summary>
    [Description("出生日期")]
    public DateTime Birthday { get; set; }

    /// <summary>
    /// 入职日期
    /// </summary>
    public DateTime EntryTime { get; set; }

    /// <summary>
    /// 婚姻状态
    /// </summary>
    public int MaritalStatus { get; set; } = 0;

    /// <summary>
    /// 仅登录使用；用户登录场所使用
    /// </summary>
    public bool IsManagement { get; set; } = true;

    /// <summary>
    /// 收营员专用；为true时，该用户一般放在收银台
    /// </summary>
    public bool IsSaler { get; set; } = true;

    /// <summary>
    /// 是否系统管理员
    /// </summary>
    [Description("是否系统管理员")]
    public bool IsSystemUser { get; set; } = false;

    /// <summary>
    /// 状态
    /// </summary>
    [Description("状态")]
    public bool State { get; set; } = true;

    /// <summary>
    /// jwt令牌
    /// </summary>
    public string Token { get; set; } = string.Empty;

    /// <summary>
    /// jwt令牌失效时间
    /// </summary>
    public DateTime  TokenUsefulTime { get; set; }

    /// <summary>
    /// 移动端PIN码
    /// </summary>
    [Description("移动端PIN码")]
    public string MobilePin { get; set; } = string.Empty;

    /// <summary>
    /// 移动端TOTP密钥
    /// </summary>
    [Description("移动端TOTP密钥")]
    public string TotpSecret { get; set; } = string.Empty;

    //医保信息
    /// <summary>
    /// 医保签到号
    /// </summary>
    [Description("医保签到号")]
    public string SignNo { get; set; }
    /// <summary>
    /// 医保签到号有效期
    /// </summary>
    [Description("医保签到号有效期")]
    public string SignNoUsefulTime { get; set; }

    /// <summary>
    /// 是否是医保执业医师
    /// </summary>
    public int IsDoctor { get; set; } = 0;
    /// <summary>
    /// 医保药师代码
    /// </summary>
    [Description("医保药师代码")]
    public string YBPharmacistCode { get; set; }
    /// <summary>
    /// 医保药师注册证号
    /// </summary>
    [Description("医保药师注册证号")]
    public string PharmacistRegistNo { get; set; }

    /// <summary>
    /// 移动端设备ID
    /// </summary>
    [Description("移动端设备ID")]
    public string MobileDeviceId { get; set; } = string.Empty;

    /// <summary>
    /// 上次交班时间
    /// </summary>
    [Description("上次交班时间")]
    public DateTime? LastShiftTime { get; set; }

    /// <summary>
    /// 临时存放 jwtToken
    /// </summary>
    public string JwtToken { get; set; }
}
