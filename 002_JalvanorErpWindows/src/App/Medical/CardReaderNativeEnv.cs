/*
 * Prepares the process so a card reader's native DLLs and the libraries they depend on can load.
 * It collects candidate directories from two places: the registry's CLSID InprocServer32 entry,
 * and the host executable's base directory with its parent. It registers each directory that
 * exists with NativeDllSearchPath, and Enter can also switch the working directory to the first
 * one for a while. ReaderDir and ComServerDir cache every answer for the life of the process,
 * misses included. Registration is de-duplicated through one shared set under one lock. Callers
 * must dispose the scope Enter returns so the previous working directory comes back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jalvanor.Erp.CommonUtils.Logging;
using Microsoft.Win32;

namespace Jalvanor.Erp.Windows.App.Medical
{
    /// <summary>
    /// 医保读卡器原生环境初始化（黑龙江/四川/新疆/甘肃共用）。
    ///
    /// 读卡器厂商 DLL（SSSE32HD.dll / SSCertSign.dll / SSNetCall.dll 等）按 CWD 相对路径加载依赖，
    /// 找不到时报 <c>0x8007007E 模块未找到</c>。
    ///
    /// 设计原则：
    /// 1) 临时切 CWD 到读卡器目录，Dispose 时还原为切换前的 CWD；同时把目录注册到 DLL 搜索路径。
    /// 2) 目录来源：COM CLSID 服务器目录、Shell 宿主 EXE 目录（<c>AppDomain.CurrentDomain.BaseDirectory</c>）
    ///    及其上一级目录下的 <c>SSCardReaderDLL</c>，以及各省份子目录。
    /// 3) 缺失目录不 throw（静默跳过）。
    /// </summary>
    internal static class CardReaderNativeEnv
    {
        // 本进程内全局互斥，保护注册与缓存。
        private static readonly object Lock = new object();

        // 已注册到 DLL 搜索顺序的目录（去重）。
        private static readonly HashSet<string> RegisteredDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // 各 CLSID 的 InprocServer32 服务器目录定位缓存。
        private static readonly Dictionary<string, string> ComDirCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // 读卡器 DLL 目录（SSSE32HD.dll 所在目录）已解析结果缓存。
        private static string ReaderDirCache;
        /// <summary>
        /// Kept separate from ReaderDirCache because a failed search caches null, and null alone
        /// could not tell "searched, not found" from "not searched yet".
        /// </summary>
        private static bool ReaderDirResolved;

        // 首次定位失败只打一次日志，避免刷屏。
        private static bool EnterMissLogged;

        // ---------------- 公共 API ----------------

        /// <summary>
        /// 把目录注册到 DLL 搜索路径（去重、不存在则静默跳过）。
        /// </summary>
        public static void RegisterDirs(params string[] dirs)
        {
            // A null array is a no-op; null or empty entries inside it are skipped one by one
            // below.
            if (dirs == null) return;
            lock (Lock)
            {
                foreach (var d in dirs)
                {
                    // The set compares case-insensitively, so C:\Reader and c:\reader count once.
                    // A directory enters the set only after it is registered, so one missing now
                    // is checked again on later calls.
                    if (string.IsNullOrEmpty(d) || RegisteredDirs.Contains(d)) continue;
                    // An exception from the existence check, such as one caused by a malformed
                    // path, is handled like a missing directory.
                    try { if (!Directory.Exists(d)) continue; } catch { continue; }
                    // Registration happens before the set is updated, so a throwing registration
                    // leaves the directory unrecorded and it is tried again next time.
                    NativeDllSearchPath.RegisterAbsolute(d);
                    RegisteredDirs.Add(d);
                    AppLoggerFactory.Logger?.Info("CardReaderEnv", "已注册读卡器 DLL 搜索目录：" + d);
                }
            }
        }

        /// <summary>
        /// 以第一个存在的候选目录作为进程 CWD 执行一段操作（如调用 ActiveX 方法）；
        /// 所有存在的候选目录都注册到 DLL 搜索路径。
        /// Dispose 时还原为切换前的当前 CWD；未定位到目录时不切 CWD。
        /// </summary>
        public static IDisposable Enter(params string[] candidateDirs)
        {
            string target = null;
            var candidates = new List<string>();
            if (candidateDirs != null)
            {
                // Every non-empty candidate is added to the log list. Each existing candidate is
                // registered, but only the first existing one becomes the working-directory
                // target, so argument order sets priority. Example: (null, D:\A missing, D:\B,
                // D:\C) registers B and C and switches to B.
                foreach (var raw in candidateDirs)
                {
                    var d = raw;
                    if (string.IsNullOrEmpty(d)) continue;
                    candidates.Add(d);
                    bool dirExists;
                    try { dirExists = Directory.Exists(d); } catch { dirExists = false; }
                    if (dirExists)
                    {
                        RegisterDirs(d);
                        if (target == null) target = d;
                    }
                }
            }

            // The warning is written once per process; later misses stay silent even when their
            // candidate lists differ.
            if (target == null && !EnterMissLogged)
            {
                EnterMissLogged = true;
                AppLoggerFactory.Logger?.Warning("CardReaderEnv",
                    "未定位到读卡器原生目录(CWD 未切换)，若读卡仍报 0x8007007E 请用 procmon 查实际探测路径。已尝试："
                    + (candidates.Count == 0 ? "<空>" : string.Join(" | ", candidates)));
            }

            // A scope is returned even when target is null. It then does nothing on dispose, so
            // callers can always wrap their work in a using block.
            return new CwdScope(target);
        }

        /// <summary>黑龙江：以读卡器 DLL 目录 / COM 服务器目录 / HeiLongJiangYB 子目录为 CWD。</summary>
        public static IDisposable EnterHeiLongJiang()
            => Enter(ReaderDir(), ComServerDir(HljClsid), ShellSubDir("HeiLongJiangYB"));

        /// <summary>四川：以 COM 服务器目录 / SiChuanYB 子目录为 CWD。</summary>
        public static IDisposable EnterSiChuan()
            => Enter(ComServerDir(SiChuanClsid), ShellSubDir("SiChuanYB"));

        /// <summary>甘肃：注册读卡器 DLL 目录与 GansuYB 子目录。</summary>
        public static void RegisterGansu() => RegisterDirs(ReaderDir(), ShellSubDir("GansuYB"));

        /// <summary>新疆：注册读卡器 DLL 目录与 XinJiangYB 子目录。</summary>
        public static void RegisterXinJiang() => RegisterDirs(ReaderDir(), ShellSubDir("XinJiangYB"));

        // ---------------- 目录定位 ----------------

        /// <summary>读卡器 DLL 目录（含 <c>SSCardReaderDLL/SSSE32HD.dll</c> 的目录）；
        /// 依次在 COM 服务器目录及其上一级、ShellBase 及其上一级下探测。</summary>
        public static string ReaderDir()
        {
            // The first check skips the lock in the usual cached case. The repeat inside the lock
            // keeps two threads racing on the first call from searching twice.
            if (ReaderDirResolved) return ReaderDirCache;
            lock (Lock)
            {
                if (ReaderDirResolved) return ReaderDirCache;
                // Runs at most once per process. A null result is kept, so a reader installed
                // after this point is not found until the process restarts.
                ReaderDirCache = LocateReaderDir();
                ReaderDirResolved = true;
                return ReaderDirCache;
            }
        }

        private static string LocateReaderDir()
        {
            // Builds an ordered, de-duplicated list of base directories: each listed CLSID's
            // server directory and its parent, then the shell base directory and its parent. The
            // first base whose SSCardReaderDLL subfolder holds SSSE32HD.dll wins, and the method
            // returns that subfolder, not the base.
            var chain = new List<string>();
            // 候选 1/2：COM CLSID 注册服务器目录
            foreach (var clsid in new[] { HljClsid })
            {
                var dir = ComServerDir(clsid);
                AddIfNew(chain, dir);        // CLSID 自身目录（DLL 本身所在目录）
                // When the CLSID is not registered, dir is null. SafeParent then returns null
                // through its catch, and AddIfNew ignores both values.
                AddIfNew(chain, SafeParent(dir)); // 服务器子目录的上一级
            }
            // 候选 3：Shell 宿主 EXE 目录
            var shellBase = ShellBaseDir;
            AddIfNew(chain, shellBase);
            AddIfNew(chain, SafeParent(shellBase));

            foreach (var b in chain)
            {
                if (string.IsNullOrEmpty(b)) continue;
                var p = Path.Combine(b, "SSCardReaderDLL");
                var probe = Path.Combine(p, "SSSE32HD.dll");
                // An exception while probing one candidate moves on to the next candidate instead
                // of ending the search.
                try { if (File.Exists(probe)) return p; } catch { /* 探测失败继续下一个候选 */ }
            }
            return null;
        }

        /// <summary>
        /// COM 服务器目录（CLSID→InprocServer32→CodeBase 或默认值路径→目录）。
        /// 先 Registry32 后 Registry64 双视图查找。
        /// 未命中返回 <c>null</c>。
        /// </summary>
        public static string ComServerDir(string clsid)
        {
            if (string.IsNullOrEmpty(clsid)) return null;
            lock (Lock)
            {
                string cached;
                // Misses are cached as null too, so the registry is read at most once per CLSID
                // per process.
                if (ComDirCache.TryGetValue(clsid, out cached)) return cached;
                var result = ResolveComServerDir(clsid);
                ComDirCache[clsid] = result;
                return result;
            }
        }

        private static string ResolveComServerDir(string clsid)
        {
            // The 32-bit view is tried before the 64-bit view. A view whose key exists but points
            // to no existing file falls through to the next view.
            foreach (var view in new[] { RegistryView.Registry32, RegistryView.Registry64 })
            {
                try
                {
                    using (var root = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view))
                    using (var inproc = root.OpenSubKey(@"CLSID\{" + clsid + @"}\InprocServer32"))
                    {
                        if (inproc == null) continue;
                        var codebase = inproc.GetValue("CodeBase") as string;
                        Uri uri;
                        if (!string.IsNullOrWhiteSpace(codebase)
                            && Uri.TryCreate(codebase, UriKind.Absolute, out uri)
                            && uri.IsFile)
                        {
                            var path = uri.LocalPath;
                            if (File.Exists(path)) return Path.GetDirectoryName(path);
                        }
                        // Fallback to the key's unnamed default value, which is treated as a plain
                        // file path.
                        var def = inproc.GetValue(null) as string;
                        // .NET 注册的 ActiveX 默认值是 "mscoree.dll"，不是服务器所在路径，跳过。
                        if (!string.IsNullOrWhiteSpace(def) && def.IndexOf("mscoree", StringComparison.OrdinalIgnoreCase) < 0 && File.Exists(def))
                            return Path.GetDirectoryName(def);
                    }
                }
                catch { /* 注册表访问失败继续另一视图 */ }
            }
            return null;
        }

        /// <summary>
        /// 宿主目录下子目录（如 <c>HeiLongJiangYB</c> / <c>SiChuanYB</c>）的完整物理路径。
        /// 不存在返回 <c>null</c>。
        /// </summary>
        public static string ShellSubDir(string subfolderName)
        {
            // Returns the combined path only when the directory exists; a null or empty name, a
            // missing base directory, or a failed check all give null.
            if (string.IsNullOrEmpty(subfolderName)) return null;
            var baseDir = ShellBaseDir;
            if (string.IsNullOrEmpty(baseDir)) return null;
            var p = Path.Combine(baseDir, subfolderName);
            try { return Directory.Exists(p) ? p : null; }
            catch { return null; }
        }

        /// <summary>Shell 宿主目录（AppDomain.CurrentDomain.BaseDirectory，去掉末尾分隔符）。</summary>
        public static string ShellBaseDir
        {
            // BaseDirectory normally ends with a separator. Trimming it keeps SafeParent and
            // string comparisons consistent.
            get { return TrimSlash(AppDomain.CurrentDomain.BaseDirectory); }
        }

        private static void AddIfNew(List<string> list, string dir)
        {
            if (string.IsNullOrEmpty(dir)) return;
            // Uses ordinal, case-sensitive matching, unlike RegisteredDirs, so paths that differ
            // only in case stay as separate probes.
            if (!list.Contains(dir)) list.Add(dir);
        }

        private static string SafeParent(string dir)
        {
            // Trailing separators are trimmed first because GetParent of C:\App\ returns C:\App
            // itself, while C:\App gives C:\. A null dir throws inside the try and comes back as
            // null.
            try { return Directory.GetParent(TrimSlash(dir))?.FullName; }
            catch { return null; }
        }

        /// <summary>
        /// Removes every trailing backslash or forward slash; null and empty strings are returned
        /// unchanged.
        /// </summary>
        private static string TrimSlash(string p) => string.IsNullOrEmpty(p) ? p : p.TrimEnd('\\', '/');

        /// <summary>
        /// 临时 CWD 作用域：构造时暂存当前 CWD 并切到目标目录，Dispose 还原到暂存值。
        /// 目标为空、不存在或切换失败时什么也不做。
        /// </summary>
        private sealed class CwdScope : IDisposable
        {
            private readonly string Previous;
            /// <summary>
            /// True only after SetCurrentDirectory has succeeded, so Dispose restores only a switch
            /// that actually happened.
            /// </summary>
            private readonly bool Changed;

            public CwdScope(string target)
            {
                if (string.IsNullOrEmpty(target)) return;               // 未定位到目录：不切 CWD
                try
                {
                    if (!Directory.Exists(target)) return;
                    // The old directory is captured before the switch; if the switch then throws,
                    // Changed stays false and this value is never used.
                    Previous = Directory.GetCurrentDirectory();         // 构造时暂存旧值 → Dispose 还原
                    Directory.SetCurrentDirectory(target);
                    Changed = true;
                }
                catch
                {
                    Changed = false;                                    // 切换失败 → Dispose 不还原
                }
            }

            public void Dispose()
            {
                if (!Changed) return;
                // A restore failure is swallowed so that Dispose, which may run while an exception
                // is already unwinding, does not replace that exception.
                try { Directory.SetCurrentDirectory(Previous); } catch { /* 还原失败忽略，避免吞掉原始业务异常 */ }
            }
        }

        // ---------------- 已知产品 CLSID ----------------
        private const string HljClsid = "0344F082-98AD-4CAA-925F-EC6B94115CF8";   // 黑龙江
        /// <summary>
        /// Used only by EnterSiChuan. LocateReaderDir probes only HljClsid.
        /// </summary>
        private const string SiChuanClsid = "B8F5A354-3FF7-47F7-80B7-948FECF6D15E"; // 四川
    }
}
