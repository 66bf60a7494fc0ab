using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.ServiceProcess;
using System.Threading;
using Jalvanor.Erp.Windows.App.Shell.Diagnostics;

namespace Jalvanor.Erp.Windows.Busi.启动配置
{
    /// <summary>
    /// 主机模式下本机 Web 服务（Windows 服务 MELMEVEL-SERVICE，程序为安装目录下的
    /// Jalvanor.Erp.Windows.Service.exe）的注册、启停、卸载与健康检查。
    /// 出错时抛异常，由调用方转成提示文字。
    /// </summary>
    public static class HostBootstrapper
    {
        public const string WebServiceName = "MELMEVEL-SERVICE";
        private const string WebServiceExe = "Jalvanor.Erp.Windows.Service.exe";
        private static readonly TimeSpan StatusTimeout = TimeSpan.FromSeconds(30);

        public static bool IsServiceExists(string serviceName)
        {
            try
            {
                using (var sc = new ServiceController(serviceName))
                {
                    // Status 在服务不存在时抛 InvalidOperationException
                    _ = sc.Status;
                    return true;
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public static bool IsServiceRunning(string serviceName)
        {
            using (var sc = new ServiceController(serviceName))
            {
                return sc.Status == ServiceControllerStatus.Running;
            }
        }

        public static void StopService(Action<string> log = null)
        {
            if (!IsServiceExists(WebServiceName))
            {
                Log(log, "Web 服务未注册，无需停止");
                return;
            }

            using (var sc = new ServiceController(WebServiceName))
            {
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    Log(log, "停止 Web 服务");
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeout);
                }
            }
        }

        public static void StartService(Action<string> log = null)
        {
            using (var sc = new ServiceController(WebServiceName))
            {
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    Log(log, "启动 Web 服务");
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running, StatusTimeout);
                }
            }
        }

        public static void UninstallService(Action<string> log = null)
        {
            if (!IsServiceExists(WebServiceName))
            {
                Log(log, "Web 服务未注册，无需卸载");
                return;
            }

            StopService(log);
            Log(log, "卸载 Web 服务");
            RunSc($"delete {WebServiceName}");
        }

        /// <summary>
        /// 确保后端可用：服务未注册则注册（自动启动），未运行则启动，然后等待 http://127.0.0.1:port 应答（最多 60 秒）。
        /// </summary>
        public static void EnsureBackendProcessAlive(int port, Action<string> log)
        {
            if (!IsServiceExists(WebServiceName))
            {
                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, WebServiceExe);
                if (!File.Exists(exe))
                {
                    throw new FileNotFoundException("未找到 Web 服务程序", exe);
                }

                Log(log, "注册 Web 服务");
                RunSc($"create {WebServiceName} binPath= \"\\\"{exe}\\\"\" start= auto DisplayName= \"{WebServiceName}\"");
            }

            StartService(log);

            var baseUrl = "http://127.0.0.1:" + port;
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!TestBackendHealth(baseUrl))
            {
                if (DateTime.UtcNow > deadline)
                {
                    throw new System.TimeoutException("Web 服务已启动，但 60 秒内 " + baseUrl + " 无应答");
                }

                Thread.Sleep(1000);
            }

            Log(log, "Web 服务已就绪: " + baseUrl);
        }

        /// <summary>
        /// GET {baseUrl}/api/time 在 5 秒内返回成功状态即视为健康。
        /// </summary>
        public static bool TestBackendHealth(string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                return false;
            }

            try
            {
                using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                {
                    return http.GetAsync(baseUrl.TrimEnd('/') + "/api/time").GetAwaiter().GetResult().IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }

        private static void RunSc(string arguments)
        {
            var psi = new ProcessStartInfo("sc.exe", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new InvalidOperationException($"sc {arguments} 失败 (ExitCode={p.ExitCode}): {output.Trim()}");
                }
            }
        }

        private static void Log(Action<string> log, string message)
        {
            ShellDiagLog.Write("HostBootstrapper", message);
            log?.Invoke(message);
        }
    }
}
