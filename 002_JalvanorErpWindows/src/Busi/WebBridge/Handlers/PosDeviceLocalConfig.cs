/*
 * Holds the two values PosTerminalLocalStore keeps in a single registry config: the device GUID
 * and the cached POS id.
 */
namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 本机 POS 持久化配置（RegistryConfig&lt;PosDeviceLocalConfig&gt; 的内部值对象）
    /// </summary>
    public class PosDeviceLocalConfig
    {
        public string DeviceGuid { get; set; } = string.Empty;

        public string CachedPosId { get; set; } = string.Empty;
    }
}
