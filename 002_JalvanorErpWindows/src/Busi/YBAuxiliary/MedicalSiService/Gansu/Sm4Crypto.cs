/*
 * Bundles an SM4 key and data in one object and passes them to SM4Utils. Encrypting turns UTF-8
 * text into hex ciphertext, and decrypting turns hex back into UTF-8 text.
 */
using System.Text;
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.HeiLongJiang;

namespace Jalvanor.Erp.Windows.Busi.YBAuxiliary.MedicalSiService.Gansu
{
    /// <summary>
    /// 电子凭证接口的 SM4 ECB 加解密：Key 为秘钥串（UTF-8 字节），Data 为明文或十六进制密文。
    /// </summary>
    public class Sm4Crypto
    {
        public string Key { get; set; }

        public string Data { get; set; }

        public static string EncryptECB(Sm4Crypto entity) => SM4Utils.EncryptECB(entity.Key, entity.Data);

        public static string DecryptECB(Sm4Crypto entity) => SM4Utils.DecryptECB(entity.Key, entity.Data);
    }
}
