/*
 * Encrypts and decrypts one sensitive setting with ASP.NET Core Data Protection, using a key ring
 * kept in a folder under the program directory.
 */
using Microsoft.AspNetCore.DataProtection;

namespace Jalvanor.Erp.Licensing.Crypto;

/// <summary>
/// 本机加密保存敏感值 (TenantApiSecret)。密钥环放在程序目录 Configs/DataProtection-Keys；
/// Windows 上密钥环本身再由 DPAPI 保护。换机或删掉密钥环后旧密文无法解开。
/// </summary>
public static class DataProtectionHelper
{
    /// <summary>
    /// Lazy delays creating the key folder and protector until the first call. The purpose string
    /// isolates these values, so text protected under any other purpose will not unprotect here.
    /// </summary>
    private static readonly Lazy<IDataProtector> Protector = new(() =>
        DataProtectionProvider
            .Create(new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "Configs", "DataProtection-Keys")))
            .CreateProtector("Jalvanor.Erp.Licensing.TenantApiSecret"));

    /// <summary>加密，返回可存库的文本。</summary>
    public static string Protect(string plainText) => Protector.Value.Protect(plainText);

    /// <summary>解密；密文无效或密钥环不符时抛 CryptographicException。</summary>
    public static string Unprotect(string protectedText) => Protector.Value.Unprotect(protectedText);
}
