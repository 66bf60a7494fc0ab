/*
 * Brings the CEF engine up once per process and shuts it down on exit. Initialize is idempotent,
 * creates the cache root before handing settings to CEF, and puts the main shell's cache in the
 * "Main" subfolder. Shutdown is guarded the same way and logs failures instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;
using CefSharp;
using CefSharp.Wpf.HwndHost;
using Jalvanor.Erp.Windows.App.Shell.Diagnostics;

namespace Jalvanor.Erp.Windows.App.Shell.Browser
{
    /// <summary>
    /// 浏览器内核（CEF）的进程级初始化与关闭。
    /// 缓存根目录放在 %LocalAppData%\Melmevel\CefCache，主壳、副屏、注册弹窗各用其下的子目录；
    /// UA 带上 "QwxShell"，Web 端据此识别自己运行在壳内。
    /// </summary>
    public static class CefBootstrap
    {
        public static string UserCacheRootPath { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melmevel", "CefCache");

        public static bool Initialize()
        {
            // CEF can be initialized only once per process, so later calls report success without
            // touching any settings.
            if (Cef.IsInitialized)
            {
                return true;
            }

            Directory.CreateDirectory(UserCacheRootPath);
            // A missing entry assembly or version falls back to 1.0; version 3.2.5 gives the token
            // QwxShell/3.2.
            var version = Assembly.GetEntryAssembly()?.GetName().Version;
            var settings = new CefSettings
            {
                RootCachePath = UserCacheRootPath,
                CachePath = Path.Combine(UserCacheRootPath, "Main"),
                Locale = "zh-CN",
                LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "cef.log"),
                UserAgentProduct = $"Chrome/{Cef.ChromiumVersion} QwxShell/{version?.Major ?? 1}.{version?.Minor ?? 0}"
            };
            ShellDiagLog.Write("Cef", "初始化浏览器内核，缓存目录 " + UserCacheRootPath);
            return Cef.Initialize(settings);
        }

        public static void Shutdown()
        {
            try
            {
                if (Cef.IsInitialized)
                {
                    Cef.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed so that application exit carries on.
                ShellDiagLog.Write("Cef", "关闭浏览器内核异常: " + ex.Message);
            }
        }
    }
}
