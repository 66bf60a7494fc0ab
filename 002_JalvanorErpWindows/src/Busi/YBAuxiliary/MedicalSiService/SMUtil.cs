/*
 * Implements the encryption and signing for the electronic prescription and voucher interfaces.
 * encrypt and decrypt both use a data key derived from appId and appSecret through DataKey. sign
 * and verify both build the same signing text through SignText, so a signature only checks out
 * when both sides drop the same keys and order fields the same way. Keys arrive as base64: a raw D
 * for signing, and X||Y (optionally with a prefix byte) for verifying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService
{
    /// <summary>
    /// 国家医保电子处方流转 / 电子凭证接口的国密工具（与平台示例 SMUtil 同一约定）：
    /// 数据密钥 = SM4(key=appId 前 16 位, appSecret) 的大写十六进制前 16 个字符；
    /// encData 为 SM4 ECB 密文的大写十六进制；
    /// 签名串 = 除 signData/encData/extra 外的非空字段按键名排序拼成 k=v&amp;...，末尾加 &amp;key=appSecret，
    /// 用 SM3withSM2（用户 ID 为 appSecret）签名，签名值 r||s 以 base64 传输。
    /// </summary>
    public static class SMUtil
    {
        /// <summary>
        /// These fields are never part of the signing text, so adding or changing them leaves a
        /// signature valid.
        /// </summary>
        private static readonly string[] UnsignedKeys = { "signData", "encData", "extra" };

        /// <summary>
        /// The ciphertext is returned as uppercase hex.
        /// </summary>
        public static string encrypt(string data, string appId, string appSecret) =>
            Hex.ToHexString(GmUtil.Sm4EncryptECB(DataKey(appId, appSecret), Encoding.UTF8.GetBytes(data))).ToUpperInvariant();

        /// <summary>密文可以是十六进制串，也可以是 base64。</summary>
        public static string decrypt(string data, string appId, string appSecret)
        {
            // Data of even length made only of hex digits is read as hex, so a base64 string that
            // happens to look like that is decoded as hex. Anything else goes to FromBase64String,
            // which throws on invalid input.
            var isHex = data.Length % 2 == 0 && data.All(Uri.IsHexDigit);
            var cipher = isHex ? Hex.Decode(data) : Convert.FromBase64String(data);
            return Encoding.UTF8.GetString(GmUtil.Sm4DecryptECB(DataKey(appId, appSecret), cipher));
        }

        public static string sign(JObject jsonObject, string appSecret, string privateKey)
        {
            // The base64 holds D as big-endian bytes, and sign 1 forces a positive number even
            // when the top bit is set.
            var key = GmUtil.GetPrivatekeyFromD(new BigInteger(1, Convert.FromBase64String(privateKey)));
            var signature = GmUtil.SignSm3WithSm2(Encoding.UTF8.GetBytes(SignText(jsonObject, appSecret)), Encoding.UTF8.GetBytes(appSecret), key);
            return Convert.ToBase64String(signature);
        }

        public static bool verify(JObject jsonObject, string appSecret, string publicKey, string signData)
        {
            var point = Convert.FromBase64String(publicKey);
            // A 65-byte key starts with the uncompressed-point prefix byte, which is skipped.
            // Otherwise X is read from offset 0 and Y from offset 32.
            var offset = point.Length == 65 ? 1 : 0;
            var key = GmUtil.GetPublickeyFromXY(new BigInteger(1, point, offset, 32), new BigInteger(1, point, offset + 32, 32));
            return GmUtil.VerifySm3WithSm2(Encoding.UTF8.GetBytes(SignText(jsonObject, appSecret)), Encoding.UTF8.GetBytes(appSecret),
                Convert.FromBase64String(signData), key);
        }

        private static byte[] DataKey(string appId, string appSecret)
        {
            // Substring throws when appId is shorter than 16 characters.
            var encrypted = GmUtil.Sm4EncryptECB(Encoding.UTF8.GetBytes(appId.Substring(0, 16)), Encoding.UTF8.GetBytes(appSecret));
            // The uppercase hex of the ciphertext is cut to 16 characters, giving 16 ASCII bytes,
            // which is the SM4 key size.
            return Encoding.UTF8.GetBytes(Hex.ToHexString(encrypted).ToUpperInvariant().Substring(0, 16));
        }

        private static string SignText(JObject jsonObject, string appSecret)
        {
            var parts = new List<string>();
            // Names are ordered by ordinal comparison, so "Zeta" sorts before "alpha" because
            // uppercase letters come first.
            foreach (var property in jsonObject.Properties().Where(p => !UnsignedKeys.Contains(p.Name)).OrderBy(p => p.Name, StringComparer.Ordinal))
            {
                // Strings are used as they are. JSON null is dropped. Numbers, booleans, objects
                // and arrays are written as compact JSON with object keys sorted at every level,
                // so {b:1,a:2} becomes {"a":2,"b":1}.
                var value = property.Value.Type == JTokenType.String ? (string)property.Value
                    : property.Value.Type == JTokenType.Null ? null
                    : Sorted(property.Value).ToString(Formatting.None);
                // Empty strings and nulls are left out, so a field sent as "" signs the same as
                // one not sent at all.
                if (!string.IsNullOrEmpty(value))
                {
                    parts.Add(property.Name + "=" + value);
                }
            }

            // For {b:"2", a:"1", signData:"x"} and secret S the result is "a=1&b=2&key=S". With no
            // fields left it is "&key=S".
            return string.Join("&", parts) + "&key=" + appSecret;
        }

        /// <summary>对象的键按名称排序（逐层），使签名串与键的书写顺序无关。</summary>
        private static JToken Sorted(JToken token) =>
            token is JObject obj ? new JObject(obj.Properties().OrderBy(p => p.Name, StringComparer.Ordinal).Select(p => new JProperty(p.Name, Sorted(p.Value))))
            : token is JArray array ? new JArray(array.Select(Sorted))
            : token;
    }
}
