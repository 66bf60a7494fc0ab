namespace Jalvanor.Erp.Licensing.Verifier;

/// <summary>吊销检查 (宿主实现，例如按本地吊销表)。</summary>
public interface IRevocationChecker
{
    /// <summary>jti 是否已被吊销。</summary>
    bool IsRevoked(string jti);
}
