using System;
using System.Threading;
using System.Threading.Tasks;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Busi;
using Jalvanor.Erp.Windows.Busi.启动配置;

namespace Jalvanor.Erp.Windows.App.Shell.Services
{
    /// <summary>
    /// 重启本机 Web 服务（例如切换账套后让服务按新的数据库连接配置启动），并等待后端重新应答。
    /// </summary>
    public static class WebServiceController
    {
        public static Task<RestartWebServiceResult> RestartAsync(Action<string> log)
        {
            return Task.Run(() =>
            {
                try
                {
                    HostBootstrapper.StopService(log);
                    HostBootstrapper.StartService(log);

                    var baseUrl = ManagementGlobal.StartupSetting?.BackendBaseUrl;
                    var deadline = DateTime.UtcNow.AddSeconds(60);
                    while (!HostBootstrapper.TestBackendHealth(baseUrl))
                    {
                        if (DateTime.UtcNow > deadline)
                        {
                            return new RestartWebServiceResult { Ok = false, Error = "Web 服务重启后 60 秒内无应答" };
                        }

                        Thread.Sleep(1000);
                    }

                    return new RestartWebServiceResult { Ok = true };
                }
                catch (Exception ex)
                {
                    return new RestartWebServiceResult { Ok = false, Error = ex.Message };
                }
            });
        }
    }
}
