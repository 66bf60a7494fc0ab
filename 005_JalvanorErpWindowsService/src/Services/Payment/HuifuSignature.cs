using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvanor.Erp.Windows.Service.Services.Payment
{
    /// <summary>
    /// 汇付 dg 接口签名：data 按键名排序成紧凑 JSON，SHA256withRSA 签名；
    /// 密钥为 Base64（私钥 PKCS#8，公钥 X.509 SubjectPublicKeyInfo）。
    /// </summary>
    public static class HuifuSignature
    {
        /// <summary>请求 data 规范化：键名按序排列的紧凑 JSON（签名串与请求体用同一份）。</summary>
        public static string CanonicalizeData(IDictionary<string, object> data)
            => CanonicalizeToken(JObject.FromObject(data));

        /// <summary>任意 JSON 节点规范化：对象键名按序（序数比较）递归排列，紧凑输出。</summary>
        public static string CanonicalizeToken(JToken token)
            => Sort(token).ToString(Formatting.None);

        private static JToken Sort(JToken token) => token switch
        {
            JObject o => new JObject(o.Properties().OrderBy(p => p.Name, StringComparer.Ordinal).Select(p => new JProperty(p.Name, Sort(p.Value)))),
            JArray a => new JArray(a.Select(Sort)),
            _ => token.DeepClone()
        };

        public static string Sign(string content, string privateKey)
        {
            using var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKey), out _);
            return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(content), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>验签；公钥或签名不是合法 Base64 / 密钥时返回 false。</summary>
        public static bool Verify(string content, string sign, string publicKey)
        {
            try
            {
                using var rsa = RSA.Create();
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                return rsa.VerifyData(Encoding.UTF8.GetBytes(content), Convert.FromBase64String(sign), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (FormatException) { return false; }
            catch (CryptographicException) { return false; }
        }

        /// <summary>解析网关响应信封（sign + data）。</summary>
        public static JObject ParseResponse(string responseBody)
            => JObject.Parse(responseBody);

        /// <summary>取响应中 "data" 对象的原始文本（网关按原样签名）；找不到时返回空串。</summary>
        public static string ExtractRawDataSegment(string responseBody)
        {
            using var reader = new JsonTextReader(new StringReader(responseBody));
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.PropertyName || (string?)reader.Value != "data" || reader.Depth != 1) continue;
                if (!reader.Read() || reader.TokenType != JsonToken.StartObject) return string.Empty;
                var start = Position(responseBody, reader.LineNumber, reader.LinePosition) - 1;
                reader.Skip();
                var end = Position(responseBody, reader.LineNumber, reader.LinePosition);
                return responseBody.Substring(start, end - start);
            }
            return string.Empty;
        }

        // JsonTextReader reports 1-based lines and the column just after the current token.
        private static int Position(string text, int line, int column)
        {
            var index = 0;
            for (var l = 1; l < line; l++) index = text.IndexOf('\n', index) + 1;
            return index + column;
        }

        /// <summary>生成商户密钥对 (私钥 PKCS#8 Base64, 公钥 X.509 Base64)。</summary>
        public static (string PrivateKey, string PublicKey) GenerateMerchantKeyPair()
        {
            using var rsa = RSA.Create(2048);
            return (Convert.ToBase64String(rsa.ExportPkcs8PrivateKey()), Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()));
        }

        /// <summary>由私钥推导公钥。</summary>
        public static string DerivePublicKey(string privateKey)
        {
            using var rsa = RSA.Create();
            rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKey), out _);
            return Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo());
        }
    }
}
