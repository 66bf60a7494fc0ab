namespace Jalvanor.Erp.Licensing.Keys;

/// <summary>按 kid 提供签名公钥 (宿主实现，例如本地公钥缓存)。</summary>
public interface IPublicKeyProvider
{
    /// <summary>找不到返回 null。</summary>
    SigningPublicKey? TryGet(string kid);
}
