namespace Jalvanor.Erp.Licensing.Verifier;

/// <summary>
/// License 校验状态。前 11 个由 LicenseVerifier 按校验步骤产出；其后是宿主 (005) 使用的名称。
/// No aliases: LicenseGuard sends Status.ToString() to the shell, which compares "Valid" and
/// "ValidExpiringSoon", and an enum name shared by two members has no fixed ToString.
/// </summary>
public enum LicenseValidationStatus
{
    /// <summary>本地无 License。</summary>
    NotActivated,

    /// <summary>格式损坏 / 缺 kid / 签名、issuer、audience 校验失败。</summary>
    SignatureInvalid,

    /// <summary>kid 未知或公钥无法解析 (需同步公钥列表)。</summary>
    UnknownKeyId,

    /// <summary>nbf 未到。</summary>
    NotYetValid,

    /// <summary>已过期。</summary>
    Expired,

    /// <summary>租户不匹配。</summary>
    TenantMismatch,

    /// <summary>strict 绑定下机器指纹不一致。</summary>
    DeviceMismatch,

    /// <summary>已吊销。</summary>
    Revoked,

    /// <summary>超出离线宽限 → 只读提示模式。</summary>
    OfflineGraceExceeded,

    /// <summary>可用，剩余天数不超过预警阈值。</summary>
    ValidExpiringSoon,

    /// <summary>可用。</summary>
    Valid,

    /// <summary>尚无 License 或本地企业信息读取失败 (宿主给出的降级结果)。</summary>
    GracePeriod,

    /// <summary>网络不可用。</summary>
    NetworkUnavailable,

    /// <summary>License 损坏。</summary>
    CorruptLicense
}
