/*
 * Maps a user account to qwx_base_user_account. It holds identity, login data, personal and
 * qualification details, role and permission assignments, session and mobile sign-in data, and
 * medical-insurance pharmacist codes. Every column allows null in the table, yet most properties
 * are non-nullable and start with a default. A new object therefore begins with empty strings, a
 * fresh Guid Id, and State, IsManagement and IsSaler set to true.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 用户账户
/// </summary>
[Description("用户账户")]
[TableAttribute(Name = "qwx_base_user_account")]
public class UserAccountEntity : BaseEntity
{
    /// <summary>
    /// 用户主键Id
    /// </summary>
    [ColumnAttribute(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = false, IsNullable = true)]
    public override Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// 用户编码
    /// </summary>
    [ColumnAttribute(DbType = "varchar(16)", IsNullable = true)]
    [Description("用户编码")]
    public string UserCode { get; set; } = string.Empty;

    /// <summary>
    /// 用户名称
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("用户名称")]
    public string UserName { get; set; } = string.Empty;


    /// <summary>
    /// Up to 64 characters; no index or uniqueness is declared for it here.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    [Description("登录名")]
    public string LoginName { get; set; } = string.Empty;

    /// <summary>
    /// A 128-character column whose content is stored exactly as set; this class does no
    /// conversion.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(128)", IsNullable = true)]
    [Description("密码")]
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to 1; this class does not define what each value means.
    /// </summary>
    [Description("性别")]
    [ColumnAttribute(IsNullable = true)]
    public int Sex { get; set; } = 1;

    /// <summary>
    /// A non-nullable DateTime, so an unset birthday is DateTime.MinValue rather than null.
    /// </summary>
    [Description("出生日期")]
    [ColumnAttribute(DbType = "datetime", IsNullable = true)]
    public DateTime Birthday { get; set; }

    [ColumnAttribute(DbType = "varchar(18)", IsNullable = true)]
    public string UserType { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(18)", IsNullable = true)]
    public string Phone { get; set; } = string.Empty;


    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    public string IDCardNo { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    public string School { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    public string Major { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(32)", IsNullable = true)]
    public string Qualification { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(256)", IsNullable = true)]
    public string Address { get; set; } = string.Empty;

    [ColumnAttribute(DbType = "varchar(256)", IsNullable = true)]
    public string Remark { get; set; } = string.Empty;

    [ColumnAttribute(IsNullable = true)]
    public bool IsManagement { get; set; } = true;


    [ColumnAttribute(IsNullable = true)]
    public bool IsSaler { get; set; } = true;

    /// <summary>
    /// Like IsManagement and IsSaler, this defaults to true on a new account.
    /// </summary>
    [Description("状态")]
    [ColumnAttribute(IsNullable = true)]
    public bool State { get; set; } = true;

    /// <summary>
    /// Session token of up to 64 characters; its expiry is kept in TokenUsefulTime.
    /// </summary>
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string Token { get; set; } = string.Empty;

    [ColumnAttribute(IsNullable = true)]
    public int MaritalStatus { get; set; }


    [Description("是否系统管理员")]
    [ColumnAttribute(IsNullable = true)]
    public bool IsSystemUser { get; set; }

    /// <summary>
    /// Holds DateTime.MinValue until it is set, like Birthday.
    /// </summary>
    [ColumnAttribute(DbType = "datetime", IsNullable = true)]
    public DateTime TokenUsefulTime { get; set; }

    [ColumnAttribute(DbType = "datetime", IsNullable = true)]
    public DateTime EntryTime { get; set; }

    [Description("医保签到号")]
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string? SignNo { get; set; }

    /// <summary>
    /// Kept as varchar(64) text, not datetime, so comparing it with a time needs parsing first.
    /// </summary>
    [Description("医保签到号有效期")]
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string? SignNoUsefulTime { get; set; }

    [ColumnAttribute(DbType = "int", IsNullable = true)]
    public int IsDoctor { get; set; }

    [Description("医保药师代码")]
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string? YBPharmacistCode { get; set; }

    [Description("医保药师注册证号")]
    [ColumnAttribute(DbType = "varchar(64)", IsNullable = true)]
    public string? PharmacistRegistNo { get; set; }

    /// <summary>
    /// Stores all role Ids in one text column; the separator is decided by the code that reads and
    /// writes it.
    /// </summary>
    [Description("关联角色")]
    [ColumnAttribute(DbType = "text", IsNullable = true)]
    public string RoleIds { get; set; } = string.Empty;

    /// <summary>
    /// Stored as a single string in the same way as RoleIds, for permissions granted beyond the
    /// roles.
    /// </summary>
    [Description("额外权限")]
    [ColumnAttribute(DbType = "text", IsNullable = true)]
    public string PermissionIds { get; set; } = string.Empty;

    /// <summary>
    /// 上次交班时间
    /// </summary>
    [Description("上次交班时间")]
    [ColumnAttribute(DbType = "datetime", IsNullable = true)]
    public DateTime? LastShiftTime { get; set; }

    [Description("移动端 Refresh Token")]
    [ColumnAttribute(DbType = "varchar(200)", IsNullable = true)]
    public string? MobileRefreshToken { get; set; }

    /// <summary>
    /// Expiry of MobileRefreshToken; it is nullable, so an account that has no token has no expiry
    /// either.
    /// </summary>
    [Description("移动端 Refresh Token 过期时间")]
    [ColumnAttribute(DbType = "datetime", IsNullable = true)]
    public DateTime? MobileRefreshTokenExpireAt { get; set; }

    /// <summary>
    /// A nullable bool, so it has three states: true, false, and null when never set.
    /// </summary>
    [Description("移动端 Refresh Token 是否已吊销")]
    [ColumnAttribute(IsNullable = true)]
    public bool? MobileRefreshTokenRevoked { get; set; }

    [Description("移动端PIN码")]
    [ColumnAttribute(DbType = "varchar(16)", IsNullable = true)]
    public string MobilePin { get; set; } = string.Empty;

    [Description("移动端TOTP密钥")]
    [ColumnAttribute(DbType = "varchar(128)", IsNullable = true)]
    public string TotpSecret { get; set; } = string.Empty;

    [Description("移动端设备ID")]
    [ColumnAttribute(DbType = "varchar(128)", IsNullable = true)]
    public string MobileDeviceId { get; set; } = string.Empty;
}
