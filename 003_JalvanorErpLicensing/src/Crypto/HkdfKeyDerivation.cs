using System.Security.Cryptography;
using System.Text;

namespace Jalvanor.Erp.Licensing.Crypto;

/// <summary>
/// HKDF-SHA256 密钥派生：同一输入在客户端与服务端派生出同一把 32 字节密钥，
/// 不同用途用不同 info 隔开。
/// </summary>
public static class HkdfKeyDerivation
{
    private const int KeyLength = 32;

    /// <summary>激活请求签名密钥：由激活码派生 (RequestSigner.SignActivationRequest，key version 0)。</summary>
    public static byte[] DeriveActivationRequestKey(string activationCode)
        => Derive(Encoding.UTF8.GetBytes(activationCode), "jalvanor-activation-request-v1");

    /// <summary>Mobile JWT 签名密钥：由 TenantApiSecret (解密后的 Base64 文本) 派生。</summary>
    public static byte[] DeriveMobileJwtKey(string tenantApiSecretBase64)
        => Derive(Convert.FromBase64String(tenantApiSecretBase64), "jalvanor-mobile-jwt-v1");

    private static byte[] Derive(byte[] inputKey, string info)
        => HKDF.DeriveKey(HashAlgorithmName.SHA256, inputKey, KeyLength, salt: Array.Empty<byte>(), info: Encoding.UTF8.GetBytes(info));
}
