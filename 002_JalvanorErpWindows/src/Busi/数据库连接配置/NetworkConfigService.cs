/*
 * Lists the IPv4 addresses of this machine's active network adapters and can turn a DHCP adapter
 * into a static one. Both methods use the same filter of adapters that are up and are neither
 * loopback nor tunnel. LockIP finds the adapter holding the chosen address and reapplies its
 * current mask, gateway and DNS servers through netsh commands run one after another. A netsh
 * failure stops the sequence and returns false.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Jalvanor.Erp.Windows.Busi.数据库连接配置
{
    /// <summary>
    /// 本机网卡 IPv4 地址（供分机连接主机）以及把动态地址固定为静态地址。
    /// </summary>
    public static class NetworkConfigService
    {
        /// <summary>
        /// 已启用、非回环网卡上的 IPv4 地址；网卡关闭了 DHCP 的地址标为已固定。
        /// </summary>
        public static List<IPAddressInfo> GetLocalIPv4Addresses()
        {
            var list = new List<IPAddressInfo>();
            foreach (var nic in UpInterfaces())
            {
                var props = nic.GetIPProperties();
                // DHCP is set per adapter, so every address on one adapter gets the same IsLocked
                // value.
                var locked = !props.GetIPv4Properties().IsDhcpEnabled;
                foreach (var address in props.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    list.Add(new IPAddressInfo { Info = address.Address, IP = address.Address.ToString(), IsLocked = locked });
                }
            }

            return list;
        }

        /// <summary>
        /// 把持有该地址的网卡改为静态：沿用当前的地址、掩码、网关与 DNS（netsh，需要管理员权限）。
        /// </summary>
        public static bool LockIP(IPAddress address)
        {
            foreach (var nic in UpInterfaces())
            {
                var props = nic.GetIPProperties();
                // The address is matched by value, so the IPAddress passed in does not have to be
                // the same instance as the one GetLocalIPv4Addresses returned.
                var unicast = props.UnicastAddresses.FirstOrDefault(a => a.Address.Equals(address));
                if (unicast == null)
                {
                    continue;
                }

                // Only the first IPv4 gateway is kept. Without one, the static address is set with
                // no gateway argument.
                var gateway = props.GatewayAddresses.Select(g => g.Address).FirstOrDefault(g => g.AddressFamily == AddressFamily.InterNetwork);
                // The command carries the adapter name in quotes, then "static", the address, its
                // current mask and, if found, the gateway.
                var ok = Netsh($"interface ipv4 set address name=\"{nic.Name}\" static {address} {unicast.IPv4Mask}" + (gateway != null ? " " + gateway : string.Empty));
                var dns = props.DnsAddresses.Where(d => d.AddressFamily == AddressFamily.InterNetwork).ToList();
                // The first DNS server replaces the list as primary, and the rest are appended at
                // index 2, 3 and so on. The loop stops at the first failed command.
                for (var i = 0; ok && i < dns.Count; i++)
                {
                    ok = i == 0
                        ? Netsh($"interface ipv4 set dnsservers name=\"{nic.Name}\" static {dns[i]} primary")
                        : Netsh($"interface ipv4 add dnsservers name=\"{nic.Name}\" {dns[i]} index={i + 1}");
                }

                // It returns after the first adapter that holds the address. Any other adapter is
                // left untouched.
                return ok;
            }

            // False also means that no adapter that is up holds this address.
            return false;
        }

        private static IEnumerable<NetworkInterface> UpInterfaces() =>
            NetworkInterface.GetAllNetworkInterfaces().Where(n =>
                n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);

        /// <summary>
        /// This blocks until netsh exits, and exit code 0 counts as success. Output is not read,
        /// and no window is shown.
        /// </summary>
        private static bool Netsh(string arguments)
        {
            using (var p = Process.Start(new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                p.WaitForExit();
                return p.ExitCode == 0;
            }
        }
    }
}
