/*
 * Checks a management server for a newer build, downloads each component archive into a staging
 * folder, verifies its SHA-256, then unpacks it over the install directory after copying the old
 * files aside. LoadConfig gathers a LauncherConfig from launcher.json, version.txt and the
 * registry. ResolveAsync posts that config to the server and returns a ResolveResult.
 * DownloadAndApplyAsync consumes both and reports an UpdateProgress at each stage. All HTTP
 * traffic goes through one shared static HttpClient, and every path built from server data passes
 * through CombineInside, which throws if the path would leave its base folder.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Bootstrapper
{
    /// <summary>引导程序配置</summary>
    public class LauncherConfig
    {
        /// <summary>
        /// These defaults stay in force when launcher.json is absent or lacks a key; ResolveAsync
        /// and ReportAsync trim a trailing slash from AdminUrl before appending the API path.
        /// </summary>
        public string AdminUrl = "https://admin.update-portal.example/";
        public string ProductCode = "GSP";
        public string Channel = "stable";
        /// <summary>
        /// LoadConfig overwrites this with ReadMode, which yields only "host" or "client";
        /// DownloadAndApplyAsync stops the web service only when the value equals "host".
        /// </summary>
        public string Mode = "host";
        /// <summary>
        /// LoadConfig sets this to the executable's base directory without its trailing backslash,
        /// and all staging, install and backup paths are built under it.
        /// </summary>
        public string InstallRoot = "";
        /// <summary>
        /// After a successful apply, the target version is written back to version.txt, so the next
        /// LoadConfig reports the new version.
        /// </summary>
        public string CurrentVersion = "0.0.0.0";
        public string MachineId = "";
        public string License = "";
        public string Province = "";
    }

    /// <summary>resolve 返回的单个文件</summary>
    public class ResolveFile
    {
        public string ComponentId;
        public string ComponentName;
        /// <summary>
        /// Folder, relative to the install root, that the component archive is extracted into; it
        /// is resolved through CombineInside, which throws if it points outside the root.
        /// </summary>
        public string TargetPath;
        public string Url;
        /// <summary>
        /// Expected hex digest of the downloaded zip, compared case-insensitively; an empty or null
        /// value skips verification for that file.
        /// </summary>
        public string Sha256;
        /// <summary>
        /// Used only for progress: the sizes are summed as the download total, and 0 is taken when
        /// the server omits the value.
        /// </summary>
        public long FileSize;
    }

    /// <summary>
    /// ResolveAsync returns null instead of this object whenever the server call fails, so callers
    /// must check for null before reading it.
    /// </summary>
    public class ResolveResult
    {
        public bool UpdateAvailable;
        public string TargetVersion;
        public bool Forced;
        public string ReleaseNotes;
        public List<ResolveFile> Files = new List<ResolveFile>();
    }

    public class UpdateProgress
    {
        public string Stage;   // 阶段描述
        public int Percent;    // 0~100
        public string Detail;  // 详情
    }

    /// <summary>下载 + SHA256 校验 + 原子替换 + 生成历史备份</summary>
    public class UpdateClient
    {
        /// <summary>
        /// Shared across all instances and calls, including the report that is not awaited.
        /// </summary>
        private static readonly HttpClient Http;

        static UpdateClient()
        {
            Http = new HttpClient { Timeout = TimeSpan.FromMinutes(30) };
            // Adds TLS 1.2 to the enabled protocols without removing any others; if the platform
            // rejects the change, the failure is ignored.
            try { System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12; } catch { }
        }

        // ============ 配置与环境 ============

        /// <summary>加载引导器配置（launcher.json + version.txt + StartupSetting）</summary>
        public LauncherConfig LoadConfig()
        {
            var cfg = new LauncherConfig();
            cfg.InstallRoot = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');

            // launcher.json（管理平台分发的引导配置）
            try
            {
                var jsonPath = Path.Combine(cfg.InstallRoot, "launcher.json");
                if (File.Exists(jsonPath))
                {
                    // A malformed file, or a value that cannot cast to string, throws into the
                    // empty catch and keeps whatever fields were already set; a missing key casts
                    // to null and keeps the current value.
                    var obj = JObject.Parse(File.ReadAllText(jsonPath));
                    cfg.AdminUrl = (string)obj["AdminUrl"] ?? cfg.AdminUrl;
                    cfg.ProductCode = (string)obj["ProductCode"] ?? cfg.ProductCode;
                    cfg.Channel = (string)obj["Channel"] ?? cfg.Channel;
                    cfg.License = (string)obj["License"] ?? cfg.License;
                    cfg.Province = (string)obj["Province"] ?? cfg.Province;
                }
            }
            catch { }

            // 版本号（version.txt）
            cfg.CurrentVersion = ReadLocalVersion(cfg.InstallRoot);

            // 安装模式（注册表 StartupSetting）
            cfg.Mode = ReadMode();

            // 唯一机器码（MachineGuid）
            cfg.MachineId = ReadMachineId();
            return cfg;
        }

        private static string ReadLocalVersion(string root)
        {
            try
            {
                var p = Path.Combine(root, "version.txt");
                if (File.Exists(p)) return File.ReadAllText(p).Trim();
            }
            catch { }
            return "0.0.0.0";
        }

        private static string ReadMode()
        {
            // LocalMachine is checked before CurrentUser, so the machine-wide setting wins; an
            // error in one hive just moves on to the next.
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            {
                try
                {
                    using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                    using (var key = baseKey.OpenSubKey("SOFTWARE\\Melmevel\\Config\\StartupSetting"))
                    {
                        var data = key?.GetValue("Data") as string;
                        if (!string.IsNullOrEmpty(data))
                        {
                            // Pulls the Mode value out of the stored text, with or without quotes:
                            // for example, {"Mode": "Client"} captures Client, which lowercases to
                            // client.
                            var m = Regex.Match(data, "\"Mode\"\\s*:\\s*\"?(?<m>[A-Za-z]+)\"?", RegexOptions.IgnoreCase);
                            if (m.Success)
                            {
                                var mode = m.Groups["m"].Value.ToLowerInvariant();
                                // "client" is tested before "host"; a value containing neither
                                // falls through to the next hive and finally to the "host"
                                // default.
                                if (mode.Contains("client")) return "client";
                                if (mode.Contains("host")) return "host";
                            }
                        }
                    }
                }
                catch { }
            }
            return "host";
        }

        private static string ReadMachineId()
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography"))
                {
                    var guid = key?.GetValue("MachineGuid") as string;
                    if (!string.IsNullOrEmpty(guid)) return guid;
                }
            }
            catch { }
            // Falls back to the computer name when the MachineGuid value is missing or cannot be
            // read.
            return Environment.MachineName;
        }

        // ============ 检查更新 ============

        public async Task<ResolveResult> ResolveAsync(LauncherConfig cfg)
        {
            // Property names serialize exactly as written here, while the response is read with
            // camelCase keys under a top-level data object.
            var body = new
            {
                ProductCode = cfg.ProductCode,
                CurrentVersion = cfg.CurrentVersion,
                Channel = cfg.Channel,
                Mode = cfg.Mode,
                License = cfg.License,
                MachineId = cfg.MachineId,
                Os = Environment.OSVersion.VersionString,
                Province = cfg.Province
            };
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                var resp = await Http.PostAsync(cfg.AdminUrl.TrimEnd('/') + "/api/update/resolve", content);
                // A non-success status, a missing data object, or any exception (network, timeout,
                // bad JSON) all end as null rather than as a thrown error.
                if (!resp.IsSuccessStatusCode) return null;

                var text = await resp.Content.ReadAsStringAsync();
                var token = JObject.Parse(text)["data"];
                if (token == null) return null;

                var res = new ResolveResult
                {
                    UpdateAvailable = (bool?)token["updateAvailable"] ?? false,
                    TargetVersion = (string)token["targetVersion"] ?? "",
                    Forced = (bool?)token["forced"] ?? false,
                    ReleaseNotes = (string)token["releaseNotes"] ?? ""
                };
                var files = token["files"] as JArray;
                if (files != null)
                {
                    foreach (var f in files)
                    {
                        res.Files.Add(new ResolveFile
                        {
                            ComponentId = (string)f["componentId"],
                            ComponentName = (string)f["componentName"],
                            TargetPath = (string)f["targetPath"],
                            Url = (string)f["url"],
                            Sha256 = (string)f["sha256"],
                            FileSize = (long?)f["fileSize"] ?? 0
                        });
                    }
                }
                return res;
            }
            catch { return null; }
        }

        // ============ 下载 + 校验 + 原子替换 ============

        public async Task DownloadAndApplyAsync(LauncherConfig cfg, ResolveResult res, Action<UpdateProgress> onProgress)
        {
            // Staging lives at InstallRoot\_update_staging\TargetVersion, and CombineInside also
            // checks the version string; any leftover folder from an earlier run is wiped so stale
            // zips cannot be applied.
            var staging = CombineInside(Path.Combine(cfg.InstallRoot, "_update_staging"), res.TargetVersion);
            if (Directory.Exists(staging)) Directory.Delete(staging, true);
            Directory.CreateDirectory(staging);

            // Math.Max keeps the divisor at least 1 when the file list is empty or every size is
            // 0.
            long total = Math.Max(1, (long)(res.Files.Sum(f => f.FileSize)));
            long done = 0;

            // 1) 逐个下载并校验到 staging
            foreach (var f in res.Files)
            {
                // Called only for its check: a TargetPath outside the install root throws here,
                // before any download begins.
                CombineInside(cfg.InstallRoot, f.TargetPath);
                var zip = CombineInside(staging, f.ComponentId + ".zip");
                await DownloadFileAsync(f.Url, zip, chunk =>
                {
                    done += chunk;
                    // Runs synchronously for every chunk, so onProgress must not be null.
                    // Downloading maps to 0–90%: with a 200 MB total and 100 MB done, 100*90/200 =
                    // 45.
                    onProgress(new UpdateProgress
                    {
                        Stage = "正在下载更新…",
                        Percent = (int)(done * 90 / total),  // 0~90
                        Detail = f.ComponentName + " · " + Human(done) + " / " + Human(total)
                    });
                });

                // Each zip is hashed once its download completes. A mismatch aborts the whole
                // update before any installed file is touched, because applying starts only after
                // this loop has finished.
                var hash = Sha256File(zip);
                if (!string.IsNullOrEmpty(f.Sha256) && !hash.Equals(f.Sha256, StringComparison.OrdinalIgnoreCase))
                    throw new Exception("组件 " + f.ComponentName + " 校验失败 (SHA256 不匹配)");
            }

            onProgress(new UpdateProgress { Stage = "正在准备安装…", Percent = 92, Detail = "" });

            // 2) 停止被占用的进程
            if (cfg.Mode == "host" && res.Files.Any(f => f.ComponentId == "webservice"))
                StopWebServiceViaShell(cfg.InstallRoot);

            // The service stop above runs the exe still on disk, since new files are copied only
            // in ApplyAll; it happens only in host mode when some component has the id webservice.
            onProgress(new UpdateProgress { Stage = "正在安装…", Percent = 95, Detail = "" });

            // 3) 解压 → 备份同名旧文件 → 原子覆盖
            ApplyAll(cfg.InstallRoot, staging, res.Files);

            // 4) 更新版本号
            try { File.WriteAllText(Path.Combine(cfg.InstallRoot, "version.txt"), res.TargetVersion); } catch { }

            // fire-and-forget 回报
            _ = ReportAsync(cfg, res.TargetVersion);

            // 清理 staging
            try { Directory.Delete(staging, true); } catch { }

            // Reached only if ApplyAll did not throw. By then version.txt holds TargetVersion (a
            // write failure is ignored), and the report runs without being awaited, with its
            // errors swallowed inside ReportAsync.
            onProgress(new UpdateProgress { Stage = "更新完成", Percent = 100, Detail = "" });
        }

        /// <summary>解压所有组件并原子覆盖</summary>
        private static void ApplyAll(string root, string staging, List<ResolveFile> files)
        {
            // One stamp serves the whole run, so every component's backup folder gets the same
            // name: "v." followed by 14 digits from the UTC clock shifted by 8 hours, down to the
            // second.
            var stamp = "v." + DateTime.UtcNow.AddHours(8).ToString("yyyyMMddHHmmss");

            foreach (var f in files)
            {
                var zip = CombineInside(staging, f.ComponentId + ".zip");
                var extractDir = CombineInside(staging, "ex_" + f.ComponentId);
                // Deleted first because ExtractToDirectory throws if a file it would write already
                // exists.
                if (Directory.Exists(extractDir)) Directory.Delete(extractDir, true);
                ZipFile.ExtractToDirectory(zip, extractDir);

                // Created when missing so that both the backup and the copy have a folder to work
                // in.
                var target = CombineInside(root, f.TargetPath);
                Directory.CreateDirectory(target);

                // 先备份旧文件
                BackupDirectoryFiles(target, stamp);

                // 原子复制：逐文件覆盖
                CopyDirectoryOverwrite(extractDir, target);
            }
        }

        /// <summary>将目录下所有旧文件复制到以 stamp 命名的备份子目录</summary>
        private static void BackupDirectoryFiles(string dir, string stamp)
        {
            // Copies only the files directly inside dir, not its subfolders, into dir\stamp. A
            // file that cannot be copied is skipped silently, and a second run within the same
            // second overwrites the same backup.
            if (!Directory.Exists(dir)) return;
            // 在备份子目录中保存（避免文件名冲突）
            var backupDir = Path.Combine(dir, stamp);
            Directory.CreateDirectory(backupDir);
            foreach (var file in Directory.GetFiles(dir))
            {
                var name = Path.GetFileName(file);
                var dest = Path.Combine(backupDir, name);
                try { File.Copy(file, dest, true); } catch { }
            }
        }

        private static void CopyDirectoryOverwrite(string src, string dst)
        {
            // Recurses depth-first, copying the current folder's files and then each subfolder,
            // and creates destination folders as it goes; files in dst with no counterpart in src
            // are left in place.
            Directory.CreateDirectory(dst);
            foreach (var f in Directory.GetFiles(src))
            {
                var name = Path.GetFileName(f);
                var dest = Path.Combine(dst, name);
                // 重试机制（文件可能被占用）
                CopyFileWithRetry(f, dest, retries: 30, delayMs: 1000);
            }
            foreach (var d in Directory.GetDirectories(src))
            {
                var name = Path.GetFileName(d);
                CopyDirectoryOverwrite(d, Path.Combine(dst, name));
            }
        }

        /// <summary>
        /// Retries only on IOException and UnauthorizedAccessException, waiting delayMs between
        /// attempts. The when filter lets the last failure propagate, so with 30 retries and 1000
        /// ms, a file still locked after about 29 seconds aborts the update. Any other exception
        /// type propagates at once.
        /// </summary>
        private static void CopyFileWithRetry(string src, string dst, int retries, int delayMs)
        {
            for (int i = 0; i < retries; i++)
            {
                try { File.Copy(src, dst, true); return; }
                catch (IOException) when (i < retries - 1) { System.Threading.Thread.Sleep(delayMs); continue; }
                catch (UnauthorizedAccessException) when (i < retries - 1) { System.Threading.Thread.Sleep(delayMs); continue; }
            }
        }

        /// <summary>调用当前（新装的）EXE 执行 --stop-service</summary>
        private static void StopWebServiceViaShell(string root)
        {
            try
            {
                var exe = Path.Combine(root, "Jalvanor.Erp.Windows.App.exe");
                // Returns quietly if the exe is absent, and any start failure is ignored;
                // WaitForExit caps the wait at 60 seconds, after which the update continues
                // regardless.
                if (!File.Exists(exe)) return;
                var psi = new System.Diagnostics.ProcessStartInfo(exe, "--stop-service")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                var p = System.Diagnostics.Process.Start(psi);
                p?.WaitForExit(60000);
            }
            catch { }
        }

        // ============ 启动 + 回报 ============

        /// <summary>启动 Shell</summary>
        public void LaunchShell(LauncherConfig cfg)
        {
            // Starts the app through the shell with the install root as its working directory; it
            // does nothing if the exe is missing and does not wait for the process.
            var exe = Path.Combine(cfg.InstallRoot, "Jalvanor.Erp.Windows.App.exe");
            if (File.Exists(exe))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exe)
                {
                    UseShellExecute = true,
                    WorkingDirectory = cfg.InstallRoot
                });
            }
        }

        private async Task ReportAsync(LauncherConfig cfg, string newVersion)
        {
            try
            {
                // Sends the same identity fields as the resolve request, plus the version just
                // installed; the response is never inspected.
                var body = new
                {
                    ProductCode = cfg.ProductCode,
                    MachineId = cfg.MachineId,
                    License = cfg.License,
                    Channel = cfg.Channel,
                    Mode = cfg.Mode,
                    Version = newVersion,
                    Os = Environment.OSVersion.VersionString,
                    Province = cfg.Province
                };
                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                await Http.PostAsync(cfg.AdminUrl.TrimEnd('/') + "/api/update/report", content);
            }
            catch { }
        }

        // ============ 工具方法 ============

        private static async Task DownloadFileAsync(string url, string dest, Action<long> onChunk)
        {
            // ResponseHeadersRead lets the body stream to disk in 80 KB chunks instead of
            // buffering the whole file; a non-2xx status throws from EnsureSuccessStatusCode.
            using (var resp = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                resp.EnsureSuccessStatusCode();
                using (var src = await resp.Content.ReadAsStreamAsync())
                using (var fs = new FileStream(dest, FileMode.Create, FileAccess.Write, FileShare.None, 81920))
                {
                    var buf = new byte[81920];
                    int n;
                    while ((n = await src.ReadAsync(buf, 0, buf.Length)) > 0)
                    {
                        await fs.WriteAsync(buf, 0, n);
                        // Reports each chunk's byte count after it is written, which drives the
                        // running total in DownloadAndApplyAsync.
                        onChunk(n);
                    }
                }
            }
        }

        private static string CombineInside(string baseDir, string relative)
        {
            // Resolves relative against baseDir and throws unless the result is baseDir itself or
            // lies beneath it, compared case-insensitively; a null relative resolves to the base.
            // The separator appended to the base keeps C:\App from accepting C:\AppX, and for base
            // C:\App, ..\x resolves to C:\x and throws.
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            var full = Path.GetFullPath(Path.Combine(fullBase, relative ?? ""));
            var trimmedBase = fullBase.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var trimmedFull = full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!string.Equals(trimmedFull, trimmedBase, StringComparison.OrdinalIgnoreCase)
                && !full.StartsWith(trimmedBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("路径超出安装目录: " + relative);
            return full;
        }

        private static string Sha256File(string path)
        {
            // Produces 64 lowercase hex digits without dashes, the form that is compared against
            // ResolveFile.Sha256.
            using (var sha = SHA256.Create())
            using (var fs = File.OpenRead(path))
                return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
        }

        private static string Human(long bytes)
        {
            string[] u = { "B", "KB", "MB", "GB" };
            double v = bytes;
            int i = 0;
            // Divides by 1024 until the value is below 1024 or the unit reaches GB: 1536 gives 1.5
            // KB, and 5368709120 gives 5 GB.
            while (v >= 1024 && i < u.Length - 1) { v /= 1024; i++; }
            return string.Format("{0:0.#} {1}", v, u[i]);
        }
    }
}
