/*
 * A plain row model that pairs an IPAddressInfo with its displayed IP text and status text.
 */
using Jalvanor.Erp.Windows.Busi.数据库连接配置;

namespace Jalvanor.Erp.Windows.App.Shell.Settings;

public class IpRowVm {
    public IPAddressInfo Source { get; set; }

    public string IP { get; set; } = string.Empty;

    public string StatusText { get; set; } = string.Empty;
}
