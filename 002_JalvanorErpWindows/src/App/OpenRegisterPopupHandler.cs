/*
 * Handles the bridge action that opens the hospital registration page in a separate
 * RegisterPopupWindow. The page loads from the caller's URL when one is given; otherwise it loads
 * the admin register route, with tenant and machine code prefilled. The window opens without
 * blocking and is attached to the caller's window when that window is still alive. Closing it asks
 * the owner to reload its login page, and any exception is reported in the result instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.App.Shell;
using static Jalvanor.Erp.Windows.Busi.ManagementGlobal;
using Jalvanor.Erp.Windows.Busi.WebBridge;

namespace Jalvanor.Erp.Windows.App
{
    /// <summary>
    /// 打开「医院开通注册」单次弹窗。
    ///
    /// 在独立 <see cref="RegisterPopupWindow"/> 中加载 Admin 的 <c>/register</c> 页。
    /// 弹窗关闭时通知 owner 刷新登录页。
    /// </summary>
    public class OpenRegisterPopupHandler : WebBridgeActionHandler<OpenRegisterPopupInput, OpenRegisterPopupResult>
    {
        public override string ActionName => BridgeActions.OpenRegisterPopup;

        protected override OpenRegisterPopupResult Handle(OpenRegisterPopupInput input, IShellHost owner)
        {
            try
            {
                // 登录页已知租户/机器码时让开通页直接带上 tenantId/machineCode。
                var tenantId = input?.TenantId ?? string.Empty;
                var machineCode = input?.MachineCode ?? string.Empty;

                // A URL supplied by the caller is used as given; tenantId and machineCode only
                // shape the generated URL.
                var url = input?.Url;
                if (string.IsNullOrWhiteSpace(url))
                {
                    // 取 Admin 基址拼 SPA 路径 /register。
                    var adminBase = "https://admin.erp-portal.example/".TrimEnd('/');
                    if (string.IsNullOrEmpty(adminBase))
                    {
                        return new OpenRegisterPopupResult { Opened = false, Error = "Admin 注册页地址未配置。" };
                    }
                    // Example: tenantId "T 1" with an empty machineCode gives
                    // .../register?tenantId=T%201.
                    url = adminBase + "/register" + BuildQueryString(tenantId, machineCode);
                }

                // backendBaseUrl（Bridge fetch 代理基址）取全局配置。
                var backend = (StartupSetting.BackendBaseUrl ?? string.Empty).TrimEnd('/');
                var win = new RegisterPopupWindow(url, backend);

                if (owner != null)
                {
                    // The handler is attached only when there is an owner, and a failed reload is
                    // swallowed.
                    win.Closed += (s, e) =>
                    {
                        try { owner.ReloadLoginPage(); } catch { /* 刷新失败不阻断，主 Shell 仍可用 */ }
                    };
                }

                // owner 是本进程仍存活的 Window → 设为 Owner；否则居中显示。
                if (owner is Window ownerWin && owner.IsAlive)
                {
                    win.Owner = ownerWin;
                }
                else
                {
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                // Show returns at once, so Opened = true means the window appeared, not that
                // registration finished.
                win.Show();
                return new OpenRegisterPopupResult { Opened = true };
            }
            catch (Exception ex)
            {
                // Only the exception message is passed back; the exception itself is not thrown
                // any further.
                return new OpenRegisterPopupResult { Opened = false, Error = ex.Message };
            }
        }

        /// <summary>
        /// 拼接 tenantId/machineCode query string（注册页 SPA 支持 query 预填）。
        /// </summary>
        private static string BuildQueryString(string tenantId, string machineCode)
        {
            var hasTenant = !string.IsNullOrWhiteSpace(tenantId);
            var hasMachine = !string.IsNullOrWhiteSpace(machineCode);
            // Example: both values blank returns an empty string, so the URL ends at /register
            // with no question mark.
            if (!hasTenant && !hasMachine) return string.Empty;
            var parts = new List<string>();
            if (hasTenant) parts.Add("tenantId=" + Uri.EscapeDataString(tenantId));
            if (hasMachine) parts.Add("machineCode=" + Uri.EscapeDataString(machineCode));
            return "?" + string.Join("&", parts);
        }
    }
}
