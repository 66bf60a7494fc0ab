/*
 * Signs a gateway request with an access key and secret. Sign first adds X-Sdk-Date and host when
 * the caller left them out. It then builds a canonical request string from the method, normalized
 * path and query, every header and the SHA-256 of the body. It hashes that string into a string to
 * sign, and HMACs it with Secret. The result goes into Authorization, and the headers are copied
 * onto a new HttpWebRequest. The body is only hashed here, so the caller must write exactly the
 * same body to the request stream or the server's hash will differ.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.Gansu
{
    /// <summary>
    /// API 网关 AK/SK 签名（SDK-HMAC-SHA256）：补 X-Sdk-Date 与 host 头，按规范请求串计算 HMAC-SHA256，
    /// 写入 Authorization，返回带全部请求头的 HttpWebRequest（正文由调用方写入）。
    /// </summary>
    public class Signer
    {
        private const string Algorithm = "SDK-HMAC-SHA256";
        private const string HeaderXDate = "X-Sdk-Date";

        public string Key { get; set; }

        public string Secret { get; set; }

        public HttpWebRequest Sign(HttpRequest r)
        {
            // The date is read back from the header when building the string to sign, so both
            // places hold the same UTC value. A date the caller supplies is kept and signed as
            // given.
            if (r.headers[HeaderXDate] == null)
            {
                r.headers.Add(HeaderXDate, DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'"));
            }

            // Authority includes the port when it is not the scheme default, for example
            // host:8443, and the signed host must match what is sent.
            if (r.headers["host"] == null)
            {
                r.headers.Add("host", r.url.Authority);
            }

            // Every header present is signed, including any the caller added, as lowercase names
            // in ordinal order. The lookups below use these lowercase names, which works because
            // WebHeaderCollection matches names case-insensitively.
            var signedHeaders = r.headers.AllKeys.Select(k => k.ToLowerInvariant()).OrderBy(k => k, StringComparer.Ordinal).ToList();
            // Each path segment is unescaped and then escaped again, so a raw "a b" and an encoded
            // "a%20b" both become a%20b.
            var path = string.Join("/", r.url.AbsolutePath.Split('/').Select(s => Uri.EscapeDataString(Uri.UnescapeDataString(s))));
            // Pairs are split on the first '=' only, both sides are normalized like the path, and
            // a bare "k" becomes "k=". The whole pair strings are then sorted ordinally.
            var query = string.Join("&", r.url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => Uri.EscapeDataString(Uri.UnescapeDataString(p[0])) + "=" + (p.Length > 1 ? Uri.EscapeDataString(Uri.UnescapeDataString(p[1])) : string.Empty))
                .OrderBy(p => p, StringComparer.Ordinal));
            var canonicalHeaders = string.Join("\n", signedHeaders.Select(k => k + ":" + r.headers[k].Trim())) + "\n";
            // The lines are: method, path forced to end in '/' (/v1/items becomes /v1/items/),
            // query, the header block, the signed-header list and the body hash. The header block
            // already ends in "\n", so a blank line follows it.
            var canonicalRequest = string.Join("\n", r.method, path.EndsWith("/") ? path : path + "/", query, canonicalHeaders,
                string.Join(";", signedHeaders), Sha256Hex(r.body));
            // These are the algorithm name, the signing date and the hex SHA-256 of the canonical
            // request, joined by newlines.
            var stringToSign = string.Join("\n", Algorithm, r.headers[HeaderXDate], Sha256Hex(canonicalRequest));
            string signature;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret)))
            {
                signature = ToHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            }

            // Authorization is added after signedHeaders was taken, so it is not itself signed.
            // The loop below still copies it out.
            r.headers["Authorization"] = $"{Algorithm} Access={Key}, SignedHeaders={string.Join(";", signedHeaders)}, Signature={signature}";

            var request = (HttpWebRequest)WebRequest.Create(r.url);
            request.Method = r.method;
            foreach (var key in r.headers.AllKeys)
            {
                // Host and Content-Type are restricted on HttpWebRequest and must be set through
                // their properties. Adding them through Headers.Add throws.
                if (string.Equals(key, "host", StringComparison.OrdinalIgnoreCase))
                {
                    request.Host = r.headers[key];
                }
                else if (string.Equals(key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    request.ContentType = r.headers[key];
                }
                else
                {
                    request.Headers.Add(key, r.headers[key]);
                }
            }

            return request;
        }

        /// <summary>
        /// Null text is hashed as the empty string. The output is lowercase hex from ToHex.
        /// </summary>
        private static string Sha256Hex(string text)
        {
            using (var sha = SHA256.Create())
            {
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }

        private static string ToHex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));
    }
}
