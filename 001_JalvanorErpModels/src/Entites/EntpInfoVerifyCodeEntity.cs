using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites;

/// <summary>
/// 管理员修改密码验证码记录表
/// </summary>
[Table(Name = "qwx_adm_entpinfo_verifycode")]
public class EntpInfoVerifyCodeEntity : BaseEntity
{
    /// <summary>
    /// Overridden to store the tenant as a non-null varchar(64).
    /// </summary>
    [Description("租户Id")]
    [Column(DbType = "varchar(64)", MapType = typeof(string), IsNullable = false)]
    public override string TenantId { get; set; }

    [Description("管理人员手机号码")]
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public virtual string Mobile { get; set; }

    [Description("验证码")]
    [Column(DbType = "varchar(36)", IsNullable = true)]
    public virtual string VerifyCode { get; set; }

    /// <summary>
    /// The expiry time is set in code, and FreeSql stores that value as given on
    /// insert.
    /// </summary>
    [Description("验证码有效期")]
    [Column(IsNullable = true)]
    public virtual DateTime VerifyCodeUsefulTime { get; set; }
}
