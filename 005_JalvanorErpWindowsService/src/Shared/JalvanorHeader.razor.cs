/*
 * Runs the top header bar: when initialised it fills the display name, role label, avatar initials
 * and avatar colour from the injected current user, and leaves the built-in defaults when nobody
 * is authenticated. After the first render it starts a script-driven clock once and ignores any
 * failure. The refresh button passes straight to the tab manager, and the dropdown is a single
 * open flag. Logout closes the dropdown and calls a script, using a forced navigation to /login
 * only when that call throws.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services.Tabs;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Shared;

/// <summary>
/// 顶部导航栏组件
/// 包含标签页导航、刷新当前页按钮、通知图标、用户信息和下拉菜单
/// </summary>
public partial class JalvanorHeader : ComponentBase
{
    [Inject] private TabManagerService TabManager { get; set; } = null!;
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    private bool IsDropdownOpen = false;
    private bool IsLoggingOut = false;

    // 实时用户信息
    private string DisplayName = "管理员";
    /// <summary>
    /// These defaults stay in place for unauthenticated users, because LoadUserInfo only overwrites
    /// them inside its IsAuthenticated branch.
    /// </summary>
    private string DisplayRole = "系统管理员";
    private string AvatarInitials = "管";
    private string AvatarColor = "#2563eb";

    protected override void OnInitialized()
    {
        LoadUserInfo();
    }

    /// <summary>
    /// Prevents the clock script from being started twice.
    /// </summary>
    private bool ClockStarted = false;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !ClockStarted)
        {
            try
            {
                // Because firstRender is true only once, a start that throws is never retried, and
                // ClockStarted stays false.
                await JS.InvokeVoidAsync("dashboardCharts.startClock", "globalClockTime", "globalClockDate");
                ClockStarted = true;
            }
            catch { }
        }
    }

    private void OnRefreshClick()
    {
        TabManager.RefreshActive();
    }

    /// <summary>
    /// 加载当前登录用户信息
    /// </summary>
    private void LoadUserInfo()
    {
        if (CurrentUser.IsAuthenticated)
        {
            // Falls back from UserName to LoginName to the default; e.g. UserName " " with
            // LoginName "admin01" shows "admin01".
            DisplayName = string.IsNullOrWhiteSpace(CurrentUser.UserName)
                ? (string.IsNullOrWhiteSpace(CurrentUser.LoginName) ? "管理员" : CurrentUser.LoginName)
                : CurrentUser.UserName;

            // The first flag that is true wins, so a user with both IsSystemUser and IsSaler is
            // shown as 系统管理员.
            DisplayRole = CurrentUser.IsSystemUser ? "系统管理员"
                        : CurrentUser.IsManagement ? "管理员"
                        : CurrentUser.IsSaler ? "收银员"
                        : "普通用户";

            // Initials and colour come from the resolved DisplayName, so a fallback name feeds
            // them too.
            AvatarInitials = GetInitials(DisplayName);
            AvatarColor = GetAvatarColor(DisplayName);
        }
    }

    /// <summary>
    /// 获取头像首字符（支持中文/英文姓名）
    /// </summary>
    /// <param name="name">姓名</param>
    /// <returns>首字符</returns>
    private static string GetInitials(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "?";

        // 中文名取最后两个字（通常姓在前，名在后）
        var trimmed = name.Trim();
        // Names of one or two characters are returned as typed and are not uppercased, e.g. "al"
        // stays "al".
        if (trimmed.Length <= 2)
            return trimmed;

        // 包含中文字符取最后两个字符
        if (trimmed.Any(c => c > 0x4E00 && c < 0x9FFF))
        {
            return trimmed.Length >= 2
                ? trimmed[^2..]
                : trimmed;
        }

        // 英文名取首字母
        var parts = trimmed.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Only the first two words are used, e.g. "mary ann lee" gives "MA".
        if (parts.Length >= 2)
            return $"{char.ToUpper(parts[0][0])}{char.ToUpper(parts[1][0])}";

        // A single word gives its first two letters uppercased, e.g. "admin01" gives "AD".
        return trimmed[..Math.Min(2, trimmed.Length)].ToUpper();
    }

    // 头像颜色池（基于姓名哈希值取模）
    private static readonly string[] ColorPool = new[]
    {
        "#3b82f6", "#10b981", "#f59e0b", "#ef4444",
        "#8b5cf6", "#06b6d4", "#ec4899", "#14b8a6"
    };

    /// <summary>
    /// 获取头像颜色
    /// </summary>
    /// <param name="name">姓名</param>
    /// <returns>CSS 颜色值</returns>
    private static string GetAvatarColor(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return ColorPool[0];

        // The hash is taken modulo the 8 pool entries. .NET randomises string hash codes per
        // process, so a name keeps its colour only within one process run.
        var index = Math.Abs(name.GetHashCode()) % ColorPool.Length;
        return ColorPool[index];
    }

    /// <summary>
    /// 切换下拉菜单
    /// </summary>
    private void ToggleDropdown()
    {
        IsDropdownOpen = !IsDropdownOpen;
    }

    /// <summary>
    /// 关闭下拉菜单
    /// </summary>
    private void CloseDropdown()
    {
        IsDropdownOpen = false;
    }

    /// <summary>
    /// 退出登录
    /// </summary>
    private async Task OnLogoutClick()
    {
        // Once the flag is set, any later click returns at once.
        if (IsLoggingOut) return;
        IsLoggingOut = true;
        IsDropdownOpen = false;

        try
        {
            // Navigation after a successful call is left to the script; the catch passes true to
            // force a full page load.
            await JS.InvokeVoidAsync("authLogout");
        }
        catch
        {
            // JS 调用失败时直接跳转
            NavigationManager.NavigateTo("/login", true);
        }
    }

}
