/*
 * RequestSigner produces the request headers, and Validate hands them to RequestSignatureValidator
 * through a header lookup (null when missing) and a key resolver taking tenant and key version.
 * Signing uses "POST", the bare path and query "b=2&a=1", while validation sees "post", the path
 * with a trailing slash and "a=1&b=2"; SignedRequest_IsAccepted passing shows these differences do
 * not change the signature. The other tests change one thing (body, timestamp, key mode) and check
 * the outcome.
 */
using System.Text;
using Jalvanor.Erp.Licensing.Crypto;
using Jalvanor.Erp.Licensing.Signing;
using Xunit;
using static Jalvanor.Erp.Licensing.Signing.RequestSignatureValidator;

namespace Jalvanor.Erp.Tests.Licensing;

/// <summary>Client RequestSigner against server RequestSignatureValidator, with a made-up tenant key.</summary>
public class RequestSigningTests
{
    private const string Tenant = "tenant-1";
    private const string Path = "/api/huifu-merchant/apply";
    private const string Query = "b=2&a=1";
    private static readonly byte[] TenantKey = Encoding.UTF8.GetBytes("test-tenant-hmac-key-0123456789ab");
    private static readonly byte[] Body = Encoding.UTF8.GetBytes("{\"amount\":100}");

    private static ValidationResult Validate(IReadOnlyDictionary<string, string> headers, byte[] body, Func<string, int, byte[]?>? resolveKey = null)
        => new RequestSignatureValidator().Validate("post", Path + "/", "a=1&b=2", body,
            h => headers.TryGetValue(h, out var v) ? v : null,
            resolveKey ?? ((tenant, version) => tenant == Tenant && version == 3 ? TenantKey : null));

    [Fact]
    public void SignedRequest_IsAccepted()
    {
        var headers = RequestSigner.Sign("POST", Path, Query, Body, Tenant, TenantKey, 3);

        var result = Validate(headers, Body);

        Assert.True(result.IsValid, result.Reason);
        Assert.Equal(Tenant, result.TenantId);
        Assert.Equal(headers["X-Jalvanor-Nonce"], result.Nonce);
    }

    [Fact]
    public void TamperedBody_IsRejected()
    {
        var headers = RequestSigner.Sign("POST", Path, Query, Body, Tenant, TenantKey, 3);

        // The body the validator sees is not the body that was signed.
        var result = Validate(headers, Encoding.UTF8.GetBytes("{\"amount\":999}"));

        Assert.Equal(ValidationError.SignatureMismatch, result.Error);
    }

    [Fact]
    public void StaleTimestamp_IsRejected()
    {
        // Six minutes in the past; the headers are built by hand below because Sign stamps the
        // current time, and the signature is otherwise correct, so only the timestamp can fail.
        var ts = DateTimeOffset.UtcNow.AddMinutes(-6).ToUnixTimeMilliseconds();
        var nonce = RequestSigner.GenerateNonce();
        var headers = new Dictionary<string, string>
        {
            ["X-Jalvanor-Tenant"] = Tenant,
            ["X-Jalvanor-Timestamp"] = ts.ToString(),
            ["X-Jalvanor-Nonce"] = nonce,
            ["X-Jalvanor-KeyVersion"] = "3",
            ["X-Jalvanor-Signature"] = RequestSigner.ComputeHmacSha256Base64(TenantKey,
                SignatureCanonicalizer.Build("POST", Path, Query, ts, nonce, Body))
        };

        var result = Validate(headers, Body);

        Assert.Equal(ValidationError.TimestampOutOfRange, result.Error);
    }

    [Fact]
    public void ActivationRequest_IsVerifiedWithKeyDerivedFromTheCode()
    {
        // Signed with a key derived from the activation code; the resolver below supplies that
        // derived key only for key version 0.
        var headers = RequestSigner.SignActivationRequest("POST", Path, Query, Body, Tenant, "TEST-CODE-0001");

        var result = Validate(headers, Body, (tenant, version) =>
            version == 0 ? HkdfKeyDerivation.DeriveActivationRequestKey("TEST-CODE-0001") : null);

        Assert.True(result.IsValid, result.Reason);
        Assert.Equal("1", headers["X-Jalvanor-Activation-Mode"]);
    }
}
