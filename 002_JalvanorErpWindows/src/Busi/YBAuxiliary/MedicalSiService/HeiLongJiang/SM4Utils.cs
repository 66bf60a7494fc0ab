/*
 * Text-level SM4 ECB for message payloads: the key string and text are UTF-8 encoded, and the
 * ciphertext travels as lowercase hex.
 */
using System.Text;
using Org.BouncyCastle.Utilities.Encoders;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang
{
    /// <summary>
    /// 医保报文 SM4 ECB 加解密：密钥为 16 个字符的秘钥串（UTF-8 字节），密文为十六进制串。
    /// </summary>
    public static class SM4Utils
    {
        public static string EncryptECB(string secretKey, string plainText) =>
            Hex.ToHexString(GmUtil.Sm4EncryptECB(Encoding.UTF8.GetBytes(secretKey), Encoding.UTF8.GetBytes(plainText)));

        /// <summary>
        /// Whitespace around the hex is trimmed before decoding, and the decrypted bytes are read
        /// as UTF-8.
        /// </summary>
        public static string DecryptECB(string secretKey, string cipherText) =>
            Encoding.UTF8.GetString(GmUtil.Sm4DecryptECB(Encoding.UTF8.GetBytes(secretKey), Hex.Decode(cipherText.Trim())));
    }
}
