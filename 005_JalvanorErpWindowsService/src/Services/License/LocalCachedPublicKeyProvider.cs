/*
 * Looks up a signing public key by kid in the local cache table, without network access, and maps
 * the row into a SigningPublicKey. PublicKeySyncService fills that table.
 */
namespace Jalvanor.Erp.Windows.Service.Services.License;

using System;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing.Keys;
using Jalvanor.Erp.Models.Entites;

/// <summary>
/// IPublicKeyProvider 实现: 按 Kid 从本地公钥缓存表查公钥。
/// 缓存由 PublicKeySyncService 从 License Server 拉取后 upsert。
/// </summary>
public class LocalCachedPublicKeyProvider : IPublicKeyProvider
{
    private readonly LocalSigningKeyCacheDal _dal;

    public LocalCachedPublicKeyProvider(LocalSigningKeyCacheDal dal)
    {
        _dal = dal;
    }

    public SigningPublicKey? TryGet(string kid)
    {
        // A blank kid, an uncached kid, or a cached row without PEM text are all reported the same
        // way, as null.
        if (string.IsNullOrWhiteSpace(kid))
            return null;

        var e = _dal.GetByKid(kid);
        if (e == null || string.IsNullOrWhiteSpace(e.PublicKeyPem))
            return null;

        // A missing ValidFrom becomes DateTime.MinValue, so the key counts as valid from the
        // earliest date. ValidUntil and Status are passed through as stored.
        return new SigningPublicKey
        {
            Kid = e.Kid,
            Algorithm = e.Algorithm,
            Pem = e.PublicKeyPem,
            ValidFrom = e.ValidFrom ?? DateTime.MinValue,
            ValidUntil = e.ValidUntil,
            Status = e.Status,
        };
    }
}
