using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Jalvanor.Erp.Windows.App.Medical
{
    /// <summary>
    /// 把原生 DLL 加载目录显式注册到<b>当前进程</b>的 DLL 搜索路径。
    /// <para>
    /// <c>SetCurrentDirectory</c> 只改相对路径基准，不改依赖 DLL 的搜索顺序；本类补上搜索目录。
    /// </para>
    /// <para>
    /// 契约：
    /// 1) 进程级 API，应在首次加载读卡器 ActiveX 前调用。
    /// 2) 注册<b>绝对路径</b>。
    /// 3) 旧 Windows（无 <c>SetDefaultDllDirectories</c> / <c>AddDllDirectory</c>）遇到
    ///    <see cref="EntryPointNotFoundException"/> / <see cref="DllNotFoundException"/> 就
    ///    永久退化到 <c>SetDllDirectory</c>。
    /// 4) 与 <see cref="CardReaderNativeEnv"/> 配合使用。
    /// </para>
    /// 目录不存在时静默跳过，不抛入业务路径。
    /// </summary>
    internal static class NativeDllSearchPath
    {
        private const int LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

        private static readonly object Lock = new object();
        private static bool DefaultDirsApplied;   // LOAD_LIBRARY_SEARCH_DEFAULT_DIRS 是全进程 default 切换，只下发一次

        // 先乐观用现代 API；第一次遇到「入口点不存在 / DLL 不存在」时永久记住，
        // 后续调用跳过 AddDllDirectory 直接走 SetDllDirectory 兜底。
        private static bool ModernApiAvailable = true;

        /// <summary>
        /// 把 <c>BaseDirectory</c> 下子目录加入加载路径（如 "HeiLongJiangYB"）；
        /// 目录不存在则先 CreateDirectory 再注册，创建失败则直接返回。
        /// </summary>
        public static void Register(string subdirectoryName)
        {
            if (string.IsNullOrWhiteSpace(subdirectoryName)) return;
            // Unlike RegisterAbsolute, a missing subdirectory is created; if creation fails,
            // nothing is registered.
            var full = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, subdirectoryName);
            if (!Directory.Exists(full))
            {
                try { Directory.CreateDirectory(full); }
                catch { return; }
            }
            RegisterFull(full);
        }

        /// <summary>
        /// 注册绝对目录（如 <see cref="CardReaderNativeEnv"/> 解析出的读卡器 DLL 目录）。
        /// 目录不存在则静默跳过。
        /// </summary>
        public static void RegisterAbsolute(string fullDirectory)
        {
            if (string.IsNullOrWhiteSpace(fullDirectory)) return;
            try { if (!Directory.Exists(fullDirectory)) return; } catch { return; }
            RegisterFull(fullDirectory);
        }

        private static void RegisterFull(string full)
        {
            // Serializes registrations so the one-time default-dirs switch and the fallback flag
            // change only once.
            lock (Lock)
            {
                // 老 OS 上这两个 kernel32 入口点不存在 → 抛 EntryPointNotFoundException，据此退化。
                if (ModernApiAvailable && !DefaultDirsApplied)
                {
                    // After this call, plain LoadLibrary no longer searches the current directory.
                    // Directories must be added explicitly rather than relying on the CWD scope.
                    try { SetDefaultDllDirectories(LOAD_LIBRARY_SEARCH_DEFAULT_DIRS); DefaultDirsApplied = true; }
                    catch (EntryPointNotFoundException) { ModernApiAvailable = false; }
                    catch (DllNotFoundException) { ModernApiAvailable = false; }
                }
                if (ModernApiAvailable)
                {
                    // Returning here skips the fallback; a failed AddDllDirectory (zero handle) is
                    // not detected because it doesn't throw.
                    try { AddDllDirectory(full); return; }
                    catch (EntryPointNotFoundException) { ModernApiAvailable = false; }
                    catch (DllNotFoundException) { ModernApiAvailable = false; }
                }
                // 兜底（老 OS）：加一条搜索目录。
                SetDllDirectory(full);
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetDefaultDllDirectories(int directoryFlags);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr AddDllDirectory(string newDirectory);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);
    }
}
