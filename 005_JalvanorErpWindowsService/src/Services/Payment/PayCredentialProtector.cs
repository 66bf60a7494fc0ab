using Microsoft.AspNetCore.DataProtection;

namespace Jalvanor.Erp.Windows.Service.Services.Payment
{
    /// <summary>
    /// 商户私钥等支付凭据的本机加密保存（密钥环与 DataProtectionHelper 同在 Configs/DataProtection-Keys）。
    /// </summary>
    public static class PayCredentialProtector
    {
        /// <summary>
        /// Created on first use only. The purpose string must stay the same, or every credential
        /// already stored stops decrypting and reads back as empty.
        /// </summary>
        private static readonly Lazy<IDataProtector> Protector = new(() =>
            DataProtectionProvider
                .Create(new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "Configs", "DataProtection-Keys")))
                .CreateProtector("Jalvanor.Erp.Payment.Credential"));

        /// <summary>加密；空值原样返回空串。</summary>
        public static string Protect(string plainText)
            => string.IsNullOrEmpty(plainText) ? string.Empty : Protector.Value.Protect(plainText);

        /// <summary>解密；空值、密文无效或密钥环不符时返回空串（调用方据此提示重新配置私钥）。</summary>
        public static string Unprotect(string? protectedText)
        {
            if (string.IsNullOrEmpty(protectedText)) return string.Empty;
            // A tampered text, or one protected under another purpose or key ring, also ends up
            // here as an empty string.
            try { return Protector.Value.Unprotect(protectedText); }
            catch { return string.Empty; }
        }
    }
}
