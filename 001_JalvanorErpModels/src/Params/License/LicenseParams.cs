using System.ComponentModel.DataAnnotations;

namespace Jalvanor.Erp.Models.Params.License;

/// <summary>
/// 激活请求参数
/// </summary>
public class ActivateCodeParam
{
    /// <summary>
    /// 激活码
    /// </summary>
    [Required]
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// 租户ID
    /// </summary>
    [Required]
    public string TenantId { get; set; } = string.Empty;

    /// <summary>
    /// 手机号
    /// </summary>
    [Required]
    public string Mobile { get; set; } = string.Empty;

    /// <summary>
    /// 企业信息ID
    /// </summary>
    public string EntpInfoId { get; set; } = string.Empty;

    /// <summary>
    /// 设备指纹
    /// </summary>
    [Required]
    public string DeviceFingerprint { get; set; } = string.Empty;

    /// <summary>
    /// 机器名称
    /// </summary>
    public string MachineName { get; set; } = string.Empty;
}

/// <summary>
/// 续费请求参数
/// </summary>
public class RenewLicenseParam : ActivateCodeParam
{
}

/// <summary>
/// 试用激活请求参数
/// </summary>
public class TrialActivateParam
{
    /// <summary>
    /// 租户ID
    /// </summary>
    [Required]
    public string TenantId { get; set; } = string.Empty;

    /// <summary>
    /// 手机号
    /// </summary>
    [Required]
    public string Mobile { get; set; } = string.Empty;

    /// <summary>
    /// 企业信息ID
    /// </summary>
    public string EntpInfoId { get; set; } = string.Empty;

    /// <summary>
    /// 设备指纹
    /// </summary>
    [Required]
    public string DeviceFingerprint { get; set; } = string.Empty;

    /// <summary>
    /// 机器名称
    /// </summary>
    public string MachineName { get; set; } = string.Empty;
}

/// <summary>
/// 激活状态同步参数
/// </summary>
public class SyncLicenseParam
{
    /// <summary>
    /// 租户ID
    /// </summary>
    [Required]
    public string TenantId { get; set; } = string.Empty;

    /// <summary>
    /// 手机号
    /// </summary>
    [Required]
    public string Mobile { get; set; } = string.Empty;

    /// <summary>
    /// 企业信息ID
    /// </summary>
    public string EntpInfoId { get; set; } = string.Empty;

    /// <summary>
    /// 设备指纹
    /// </summary>
    [Required]
    public string DeviceFingerprint { get; set; } = string.Empty;

    /// <summary>
    /// 机器名称
    /// </summary>
    public string MachineName { get; set; } = string.Empty;
}

/// <summary>
/// 心跳参数
/// </summary>
public class HeartbeatParam
{
    /// <summary>
    /// 租户ID
    /// </summary>
    [Required]
    public string TenantId { get; set; } = string.Empty;

    /// <summary>
    /// JTI 标识
    /// </summary>
    public string Jti { get; set; } = string.Empty;

    /// <summary>
    /// 设备指纹
    /// </summary>
    [Required]
    public string DeviceFingerprint { get; set; } = string.Empty;

    /// <summary>
    /// 机器名称
    /// </summary>
    public string MachineName { get; set; } = string.Empty;

    /// <summary>
    /// 客户端版本
    /// </summary>
    public string ClientVersion { get; set; } = string.Empty;
}

/// <summary>
/// 解绑设备参数
/// </summary>
public class UnbindDeviceParam
{
    /// <summary>
    /// 租户ID
    /// </summary>
    [Required]
    public string TenantId { get; set; } = string.Empty;

    /// <summary>
    /// JTI 标识
    /// </summary>
    [Required]
    public string Jti { get; set; } = string.Empty;

    /// <summary>
    /// 解绑原因
    /// </summary>
    public string Reason { get; set; } = string.Empty;
}

/// <summary>
/// 校验授权参数
/// </summary>
public class ValidateLicenseParam
{
    /// <summary>
    /// 租户ID
    /// </summary>
    [Required]
    public string TenantId { get; set; } = string.Empty;

    /// <summary>
    /// JTI 标识
    /// </summary>
    public string Jti { get; set; } = string.Empty;
}

/// <summary>
/// 作废授权参数
/// </summary>
public class RevokeLicenseParam
{
    /// <summary>
    /// JTI 标识
    /// </summary>
    [Required]
    public string Jti { get; set; } = string.Empty;

    /// <summary>
    /// 租户ID
    /// </summary>
    public string TenantId { get; set; } = string.Empty;

    /// <summary>
    /// 作废原因
    /// </summary>
    public string Reason { get; set; } = string.Empty;
}
