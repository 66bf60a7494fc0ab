/*
 * Reports whether a Windows service named MELMEVEL-MYSQL is registered, together with the server
 * time. The same flag is returned under two property names.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.ServiceProcess;

namespace Jalvanor.Erp.Windows.Service.Controllers
{
    /// <summary>
    /// 首次安装设置控制器（无需认证）
    /// </summary>
    [ApiController]
    [Route("api/setup")]
    public class SetupController : ControllerBase
    {
        /// <summary>
        /// 获取 MySQL 服务状态
        /// </summary>
        [HttpGet("status")]
        public IActionResult GetStatus()
        {
            bool isInstalled = IsMySqlServiceInstalled();
            return Ok(new { qwxIsInstalled = isInstalled, isInstalled, serverTime = DateTime.Now });
        }

        private static bool IsMySqlServiceInstalled()
        {
            // Non-Windows hosts, and any failure while enumerating services, report the service as
            // not installed.
            if (!OperatingSystem.IsWindows()) return false;
            try
            {
                var services = ServiceController.GetServices();
                return services.Any(s => string.Equals(s.ServiceName, "MELMEVEL-MYSQL", StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                return false;
            }
        }
    }
}
