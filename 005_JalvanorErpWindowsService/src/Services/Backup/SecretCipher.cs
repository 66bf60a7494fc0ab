using Microsoft.AspNetCore.DataProtection;

namespace Jalvanor.Erp.Windows.Service.Services.Backup;

/// <summary>
/// 云端备份 SecretId / SecretKey 的本机加密保存（密钥环与 DataProtectionHelper 同在 Configs/DataProtection-Keys）。
/// </summary>
public static class SecretCipher
{
    private static readonly Lazy<IDataProtector> Protector = new(() =>
        DataProtectionProvider
            .Create(new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "Configs", "DataProtection-Keys")))
            .CreateProtector("Jalvanor.Erp.Backup.CloudSecret"));

    /// <summary>加密；空值原样返回空串。</summary>
    public static string Encrypt(string plainText)
        => string.IsNullOrEmpty(plainText) ? string.Empty : Protector.Value.Protect(plainText);

    /// <summary>解密；空值、密文无效或密钥环不符时返回空串（配置视为未填）。</summary>
    public static string Decrypt(string? cipherText)
    {
        if (string.IsNullOrEmpty(cipherText)) return string.Empty;
        try { return Protector.Value.Unprotect(cipherText); }
        catch { return string.Empty; }
    }
}
