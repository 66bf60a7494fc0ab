/*
 * Protects and unprotects data-source connection strings with ASP.NET Core Data Protection, and
 * masks password values for display. The constructor creates one protector from the fixed purpose
 * string, and Encrypt and Decrypt share it. Mask and its helper TryMatchKey work only on plain
 * text and need no instance.
 */
using Microsoft.AspNetCore.DataProtection;

namespace Jalvanor.Erp.Windows.Service.Services.DataPort;

public class DataPortCryptoService
{
 
    /// <summary>
    /// Payloads are bound to this purpose: text protected under any other purpose fails to
    /// unprotect, so changing the constant leaves stored ciphertexts unreadable.
    /// </summary>
    public const string ProtectorPurpose = "Jalvanor.Erp.DataPort.DataSourceConnectionString.v1";

    private readonly IDataProtector Protector;

    public DataPortCryptoService(IDataProtectionProvider provider)
    {
        if (provider == null)
            throw new ArgumentNullException(nameof(provider));

        Protector = provider.CreateProtector(ProtectorPurpose);
    }

    public string Encrypt(string plain)
    {
        // Null and empty both become empty, and Decrypt turns them back into empty, so a blank
        // connection string round-trips without touching the protector.
        if (string.IsNullOrEmpty(plain))
            return string.Empty;
        return Protector.Protect(plain);
    }

    public string Decrypt(string cipher)
    {
        if (string.IsNullOrEmpty(cipher))
            return string.Empty;
        return Protector.Unprotect(cipher);
    }

    public static string Mask(string plain)
    {
        if (string.IsNullOrEmpty(plain))
            return string.Empty;

        var sb = new System.Text.StringBuilder(plain.Length);
        int i = 0;
        while (i < plain.Length)
        {
            int eqIdx = -1;
            bool matched = false;
            // At each position "password" is tried before "pwd". For example, "Server=a;Pwd =
            // x;Db=b" becomes "Server=a;Pwd =***;Db=b": the key up to '=' is copied, the value up
            // to the next ';' is replaced, and that ';' is copied on the next pass.
            if (TryMatchKey(plain, i, "password", out eqIdx))
                matched = true;
            else if (TryMatchKey(plain, i, "pwd", out eqIdx))
                matched = true;

            if (matched && eqIdx > i)
            {
                sb.Append(plain, i, eqIdx - i + 1); // 含 '='
                sb.Append("***");
                // 跳到下一个分号或末尾
                int semi = plain.IndexOf(';', eqIdx);
                i = semi < 0 ? plain.Length : semi;
            }
            else
            {
                sb.Append(plain[i]);
                i++;
            }
        }
        return sb.ToString();
    }

    private static bool TryMatchKey(string s, int start, string key, out int equalSignIndex)
    {
        equalSignIndex = -1;
        if (start + key.Length >= s.Length)
            return false;

        // 大小写不敏感匹配 key
        for (int k = 0; k < key.Length; k++)
        {
            if (char.ToLowerInvariant(s[start + k]) != key[k])
                return false;
        }

        // 必须紧跟 '='（前可有空白）
        int i = start + key.Length;
        while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        if (i >= s.Length || s[i] != '=')
            return false;

        // 前一个字符必须是分号或行首或空格（避免 "Mypassword="）
        if (start > 0)
        {
            // A key counts only at the start of the text or after ';' or whitespace, so
            // "Mypassword=x" is copied unchanged.
            var prev = s[start - 1];
            if (prev != ';' && !char.IsWhiteSpace(prev))
                return false;
        }

        equalSignIndex = i;
        return true;
    }
}
