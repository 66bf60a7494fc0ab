/*
 * Mutable holder for the fields of a signed request; string properties start non-null (empty
 * unless set), and the encryption and signature types default to SM4 and SM2.
 */
using System;

namespace Jalvanor.Erp.Windows.Service.Services.Nhsa;

/// <summary>
/// 医保接口上报的 sign 字段结构（用于 SM2 签名）。
/// </summary>
internal sealed class NhsaSignPayload
{
    public string AppCode { get; set; } = string.Empty;

    public long Timestamp { get; set; }

    public string Data { get; set; } = string.Empty;

    public string EncType { get; set; } = "SM4";

    public string SignType { get; set; } = "SM2";

    public string Version { get; set; } = string.Empty;

    public string Key { get; set; } = string.Empty;
}
