/*
 * Checks a remote update endpoint for a newer bootstrapper executable and installs it in place.
 * CheckAndApplyAsync posts the current file's SHA-256 and machine id, downloads the first listed
 * zip next to the executable and extracts it. It checks the extracted exe's hash against the one
 * the server sent. It then renames the old exe to a backup, moves the new one in, copies the
 * sidecar files and deletes the backup. The finally block removes the temporary zip and extract
 * folder; a null return means no update or success, and any other return is the failure message.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WinFormsApp = System.Windows.Forms.Application;

namespace Jalvanor.Erp.Windows.App.Services
{
    /// <summary>
    /// 启动器（Bootstrapper）的运行时更新。
    ///
    /// 探测一次 host=bootstrapper 通道，命中则**下载到旁路 → SHA256 复验 → 替换**启动器 exe。
    ///
    /// 替换机制：先把当前文件 rename 成 <c>.bak_self_update</c>，再把新文件 rename 到原路径，
    /// 成功后删除 .bak；新文件搬入失败时回滚。
    ///
    /// 失败语义：任何失败仅返回错误描述交调用方写日志，不弹错、不阻塞启动。
    /// </summary>
    internal static class BootstrapperSelfUpdateService
    {
        /// <summary>
        /// One shared client; the five-minute timeout covers both the resolve request and the
        /// package download.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        /// <summary>
        /// 探测并应用启动器更新。
        /// 返回 null = 正常（无需更新或已替换）；非 null = 失败描述（仅用于日志）。
        /// </summary>
        public static async Task<string> CheckAndApplyAsync()
        {
            string zipPath = null;
            string extractDir = null;

            try
            {
                // 当前安装目录：Application.StartupPath。
                var installRoot = WinFormsApp.StartupPath.TrimEnd('\\');
                // No install directory counts as nothing to do, not as a failure.
                if (string.IsNullOrEmpty(installRoot)) return null;

                var bootstrapperPath = Path.Combine(installRoot, "JalvanorBootstrapper.exe");
                var exists = File.Exists(bootstrapperPath);
                // A missing bootstrapper sends an empty hash and the server is still asked, so the
                // update can also perform a first install.
                var currentSha = exists ? Sha256File(bootstrapperPath) : string.Empty;

                var body = JsonConvert.SerializeObject(new
                {
                    appKey = "GSP",
                    host = "bootstrapper",
                    bootstrapperSha256 = currentSha,
                    channel = "stable",
                    platform = "host",
                    tenantId = string.Empty,
                    currentVersion = string.Empty,
                    machineId = ReadMachineId(),
                    osVersion = Environment.OSVersion.VersionString,
                    productVariant = string.Empty,
                });
                var content = new StringContent(body, Encoding.UTF8, "application/json");
                var baseUrl = "https://admin.erp-portal.example/".TrimEnd('/');
                var resp = await Http.PostAsync($"{baseUrl}/api/update/resolve", content).ConfigureAwait(false);
                // A non-success status is treated as "no update" and returns null, so it produces
                // no log message.
                if (!resp.IsSuccessStatusCode) return null;

                var json = JObject.Parse(await resp.Content.ReadAsStringAsync().ConfigureAwait(false));
                var data = json["data"];
                if (data == null) return null;
                // A missing or null updateAvailable counts as false.
                if (!((bool?)data["updateAvailable"]).GetValueOrDefault()) return null;

                var files = data["files"] as JArray;
                if (files == null || files.Count == 0) return null;
                // Only the first file entry is used; any further entries are ignored.
                var file = files[0];
                var url = (string)file["url"];
                var targetSha256 = (string)file["sha256"];
                if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(targetSha256)) return null;

                // 下载 zip 到旁路。
                zipPath = bootstrapperPath + ".zip.new";
                // A leftover zip from an earlier attempt is removed before the new download.
                if (File.Exists(zipPath)) File.Delete(zipPath);
                using (var stream = await Http.GetStreamAsync(url).ConfigureAwait(false))
                using (var fs = File.Create(zipPath))
                {
                    await stream.CopyToAsync(fs).ConfigureAwait(false);
                }

                // 解压到旁路目录，SHA256 复验（zip 包里的是 JalvanorBootstrapper.exe）。
                extractDir = bootstrapperPath + ".extract_tmp";
                // A leftover extract folder is removed because ExtractToDirectory throws when a
                // file it would write already exists.
                if (Directory.Exists(extractDir)) Directory.Delete(extractDir, true);
                ZipFile.ExtractToDirectory(zipPath, extractDir);
                var newExePath = Path.Combine(extractDir, "JalvanorBootstrapper.exe");
                if (!File.Exists(newExePath))
                    return "启动器更新包损坏：未找到 JalvanorBootstrapper.exe";

                var actualSha = Sha256File(newExePath);
                // Sha256File returns lowercase hex, so the case-insensitive compare also accepts
                // an uppercase hash from the server.
                if (!actualSha.Equals(targetSha256, StringComparison.OrdinalIgnoreCase))
                    return "启动器更新包校验失败 (SHA256 不匹配)";

                // 本地没有启动器：直接把新 exe 搬到位，不做 exe↔.bak 替换。
                if (!exists)
                {
                    // With no existing exe, there is nothing to back up or roll back.
                    File.Move(newExePath, bootstrapperPath);
                    CopySidecarFiles(extractDir, installRoot);
                    return null;
                }

                // 同名 .bak 先删；改名失败则整体回滚，不留下半新半旧的启动器。
                var backupPath = bootstrapperPath + ".bak_self_update";

                SafeDeleteFile(backupPath);
                // If this rename fails, for example because the exe is in use, the outer catch
                // reports it and the old exe stays untouched.
                File.Move(bootstrapperPath, backupPath);

                try
                {
                    File.Move(newExePath, bootstrapperPath);
                    // 同步落盘 sidecar 文件（.runtimeconfig.json / .dll 等）。
                    CopySidecarFiles(extractDir, installRoot);
                    SafeDeleteFile(backupPath);
                    return null;
                }
                catch
                {
                    // Rollback deletes whatever new exe reached the target path and moves the
                    // backup back, so the original executable is restored.
                    try
                    {
                        if (File.Exists(backupPath))
                        {
                            if (File.Exists(bootstrapperPath)) File.Delete(bootstrapperPath);
                            File.Move(backupPath, bootstrapperPath);
                        }
                    }
                    catch { /* 回滚失败上抛给统一日志分支 */ }
                    // Rethrown so the outer catch turns it into the returned message.
                    throw;
                }
            }
            catch (Exception ex)
            {
                return "启动器更新失败：" + ex.Message;
            }
            finally
            {
                // Runs after the returns in the try block as well, so temporary files are cleaned
                // up on success, early exit and failure.
                SafeDeleteDir(extractDir);
                SafeDeleteFile(zipPath);
            }
        }

        /// <summary>
        /// 把已解压的 sidecar 文件（.dll / .json 等）逐个搬到安装目录。
        /// 与启动器同名的 .exe 跳过（入口 exe 已单独改名搬入）。
        /// </summary>
        private static void CopySidecarFiles(string extractDir, string installRoot)
        {
            // Only top-level files are moved; subfolders in the package are ignored.
            foreach (var f in Directory.GetFiles(extractDir))
            {
                var fileName = Path.GetFileName(f);
                if (string.Equals(fileName, "JalvanorBootstrapper.exe", StringComparison.OrdinalIgnoreCase))
                    continue;
                var target = Path.Combine(installRoot, fileName);
                // The existing target is deleted first because File.Move does not overwrite.
                SafeDeleteFile(target);
                File.Move(f, target);
            }
        }

        private static string Sha256File(string path)
        {
            using (var sha = SHA256.Create())
            using (var fs = File.OpenRead(path))
                return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
        }

        // 机器编码：读取 HKLM\SOFTWARE\Microsoft\Cryptography 的 MachineGuid，失败时用机器名。
        private static string ReadMachineId()
        {
            try
            {
                // The 64-bit view is opened explicitly so that a 32-bit process reads the real key
                // rather than a redirected one.
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    var v = key?.GetValue("MachineGuid") as string;
                    if (!string.IsNullOrEmpty(v)) return v;
                }
            }
            catch { }
            // Used when the key, the value or registry access is unavailable.
            return Environment.MachineName;
        }

        private static void SafeDeleteFile(string path)
        {
            try { if (!string.IsNullOrEmpty(path) && File.Exists(path)) File.Delete(path); } catch { }
        }

        private static void SafeDeleteDir(string path)
        {
            try { if (!string.IsNullOrEmpty(path) && Directory.Exists(path)) Directory.Delete(path, true); } catch { }
        }
    }
}
