using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Jalvanor.Erp.Licensing.Device;

/// <summary>
/// 机器指纹："sha256:" + 本机 ID 的 SHA-256 十六进制。
/// 本机 ID：Windows 取 HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid，其它系统取 /etc/machine-id。
/// 读取失败时抛异常，由调用方回退。
/// </summary>
public static class DeviceFingerprint
{
    public static string Compute()
    {
        var machineId = OperatingSystem.IsWindows() ? ReadMachineGuid() : File.ReadAllText("/etc/machine-id");
        if (string.IsNullOrWhiteSpace(machineId)) throw new InvalidOperationException("无法读取本机 ID。");
        return "sha256:" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(machineId.Trim())));
    }

    public static string GetMachineName() => Environment.MachineName;

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static string? ReadMachineGuid()
    {
        // 64-bit view, so a 32-bit process reads the same value
        using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        return key?.GetValue("MachineGuid") as string;
    }
}
