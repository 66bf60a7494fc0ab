/*
 * Revocation checker that treats every jti as not revoked.
 */
namespace Jalvanor.Erp.Licensing.Verifier;

/// <summary>占位实现：永远返回"未吊销"。</summary>
public sealed class NullRevocationChecker : IRevocationChecker
{
    public bool IsRevoked(string jti) => false;
}
