/*
 * Issue builds claims for a fixed tenant and device fingerprint and signs them with an RSA key
 * pair created in memory under Kid. Verify builds a LicenseVerifier from a key provider and a
 * revocation checker, then validates against the same tenant. Each test changes one input
 * (duration, signing key, key id, binding, revocation or last-online time) and checks the status
 * and usability flags that result.
 */
using System.Security.Cryptography;
using Jalvanor.Erp.Licensing.Issuer;
using Jalvanor.Erp.Licensing.Keys;
using Jalvanor.Erp.Licensing.Verifier;
using Xunit;

namespace Jalvanor.Erp.Tests.Licensing;

/// <summary>
/// Licences are signed with LicenseIssuer and an RSA key pair made here in memory; the verifier gets the
/// public half through an IPublicKeyProvider. No key or licence here is one the program would accept.
/// </summary>
public class LicenseVerifierTests
{
    private const string Kid = "test-kid";
    private const string Tenant = "11111111-2222-3333-4444-555555555555";
    private const string Fingerprint = "sha256:test-device";

    /// <summary>
    /// A new 2048-bit pair for each test instance; it is never written anywhere.
    /// </summary>
    private readonly RSA _key = RSA.Create(2048);

    private sealed class KeyProvider(string kid, string pem) : IPublicKeyProvider
    {
        /// <summary>
        /// Returns a key only for the exact kid and null for any other, which is what UnknownKeyId
        /// relies on.
        /// </summary>
        public SigningPublicKey? TryGet(string k) => k == kid ? new SigningPublicKey { Kid = kid, Pem = pem } : null;
    }

    private sealed class RevokedList(params string[] jtis) : IRevocationChecker
    {
        public bool IsRevoked(string jti) => jtis.Contains(jti);
    }

    /// <summary>
    /// A negative durationDays issues a licence that has already expired; signWith signs with
    /// another private key while Verify still holds _key's public half; the JwtId is returned so a
    /// revocation list can name it.
    /// </summary>
    private (string Jws, string Jti) Issue(int durationDays, int offlineGraceDays = 0, string binding = "none", RSA? signWith = null)
    {
        var claims = LicenseIssuer.BuildClaims(Tenant, "entp-1", "测试药店", "cust-1", "prod-1", "ERP", new List<string> { "pos" },
            5, Fingerprint, "test-pc", binding, offlineGraceDays, durationDays, "CODE-1");
        return (new LicenseIssuer((signWith ?? _key).ExportRSAPrivateKeyPem(), Kid).Sign(claims), claims.JwtId);
    }

    /// <summary>
    /// The default fingerprint is the one that was issued, so only the binding test sees a
    /// different device.
    /// </summary>
    private LicenseValidationResult Verify(string jws, DateTime? lastSeenOnline = null, IRevocationChecker? revocation = null,
        IPublicKeyProvider? keys = null, string fingerprint = Fingerprint)
        => new LicenseVerifier(keys ?? new KeyProvider(Kid, _key.ExportSubjectPublicKeyInfoPem()), revocation ?? new NullRevocationChecker())
            .Validate(jws, Tenant, fingerprint, lastSeenOnline);

    [Fact]
    public void ValidLicence_IsUsable()
    {
        var result = Verify(Issue(365).Jws, DateTime.UtcNow);

        Assert.Equal(LicenseValidationStatus.Valid, result.Status);
        Assert.True(result.IsUsable);
        Assert.Equal(Tenant, result.Claims!.TenantId);
    }

    [Fact]
    public void LicenceWithin30Days_IsUsableButExpiringSoon()
    {
        // 10 days left counts as expiring soon, but the licence is still usable.
        var result = Verify(Issue(10).Jws);

        Assert.Equal(LicenseValidationStatus.ValidExpiringSoon, result.Status);
        Assert.True(result.IsUsable);
    }

    [Fact]
    public void ExpiredLicence_IsRefused()
    {
        var result = Verify(Issue(-1).Jws);

        Assert.Equal(LicenseValidationStatus.Expired, result.Status);
        Assert.False(result.IsUsable);
    }

    [Fact]
    public void LicenceSignedWithAnotherKey_FailsSignature()
    {
        using var otherKey = RSA.Create(2048);

        // Signed by otherKey but checked against _key's public key.
        var result = Verify(Issue(365, signWith: otherKey).Jws);

        Assert.Equal(LicenseValidationStatus.SignatureInvalid, result.Status);
        Assert.False(result.IsUsable);
    }

    [Fact]
    public void UnknownKeyId_IsReported()
    {
        // The provider only knows "other-kid", so it returns null for the licence's "test-kid".
        var result = Verify(Issue(365).Jws, keys: new KeyProvider("other-kid", _key.ExportSubjectPublicKeyInfoPem()));

        Assert.Equal(LicenseValidationStatus.UnknownKeyId, result.Status);
    }

    [Fact]
    public void StrictBindingOnAnotherDevice_IsRefused()
    {
        var result = Verify(Issue(365, binding: "strict").Jws, fingerprint: "sha256:other-device");

        Assert.Equal(LicenseValidationStatus.DeviceMismatch, result.Status);
    }

    [Fact]
    public void RevokedLicence_IsRefused()
    {
        var (jws, jti) = Issue(365);

        var result = Verify(jws, revocation: new RevokedList(jti));

        Assert.Equal(LicenseValidationStatus.Revoked, result.Status);
        Assert.False(result.IsUsable);
    }

    [Fact]
    public void OfflineLongerThanGrace_GoesReadOnly()
    {
        // Last online 10 days ago against a 7-day grace: 10 > 7, so read-only and not usable, with
        // the day count reported.
        var result = Verify(Issue(365, offlineGraceDays: 7).Jws, lastSeenOnline: DateTime.UtcNow.AddDays(-10));

        Assert.Equal(LicenseValidationStatus.OfflineGraceExceeded, result.Status);
        Assert.True(result.IsReadOnlyMode);
        Assert.False(result.IsUsable);
        Assert.Equal(10, result.DaysSinceLastOnline);
    }
}
