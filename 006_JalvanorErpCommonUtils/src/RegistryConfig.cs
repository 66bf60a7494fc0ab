using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Runtime.Versioning;

namespace Jalvanor.Erp.CommonUtils
{
    /// <summary>
    /// Wraps one typed value stored as JSON in the registry: SOFTWARE\Melmevel\Config\&lt;name&gt;, value "Data"
    /// (64-bit view). Read from HKLM, then HKCU, the order the bootstrapper's UpdateClient reads StartupSetting.
    /// Windows only: elsewhere (Linux service) a read gives default.
    /// </summary>
    public class RegistryConfig<T>
    {
        private const string KeyRoot = @"SOFTWARE\Melmevel\Config\";

        public T Value { get; set; }

        public string ConfigName { get; set; }

        /// <summary>读取名为 configname 的配置；不存在或读取失败时 Value 为 default。</summary>
        public RegistryConfig(string configname)
        {
            ConfigName = configname;
            Value = Get(configname);
        }

        /// <summary>带值构造，之后调用 Save() 写入。</summary>
        public RegistryConfig(T value, string configname)
        {
            ConfigName = configname;
            Value = value;
        }

        /// <summary>读取配置；不存在或读取失败返回 default。</summary>
        public static T Get(string configname)
        {
            if (!OperatingSystem.IsWindows()) return default;
            try
            {
                foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
                {
                    using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                    using var key = baseKey.OpenSubKey(KeyRoot + configname);
                    if (key?.GetValue("Data") is string json && !string.IsNullOrWhiteSpace(json))
                        return JsonConvert.DeserializeObject<T>(json);
                }
            }
            catch (Exception)
            {
                //读取配置失败
            }
            return default;
        }

        /// <summary>
        /// 写入 HKLM (服务与壳程序共用)；无权限时写入 HKCU。Value 为 null 时不写。
        /// </summary>
        [SupportedOSPlatform("windows")]
        public void Save()
        {
            if (Value == null) return;
            string json = JsonConvert.SerializeObject(Value);
            try
            {
                Write(RegistryHive.LocalMachine, json);
            }
            catch (UnauthorizedAccessException)
            {
                Write(RegistryHive.CurrentUser, json);
            }
        }

        [SupportedOSPlatform("windows")]
        private void Write(RegistryHive hive, string json)
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            using var key = baseKey.CreateSubKey(KeyRoot + ConfigName);
            key.SetValue("Data", json, RegistryValueKind.String);
        }
    }
}
