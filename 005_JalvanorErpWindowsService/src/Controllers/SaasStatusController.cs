/*
 * Provides two authenticated read-only diagnostic endpoints that exist only in multi-merchant mode
 * and answer 404 otherwise. GetDiag gathers process uptime and memory, table counts per qwx_db_
 * schema, and the non-idle MySQL process list. Each part is in its own try block, so a failure
 * adds an error key while the other parts are still returned. GetStatus reports the executable's
 * last write time and up to what the merchant registry's ListForStatus(50) returns, mapped to
 * short display rows that are flagged by whether their app stamp is current.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Saas;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Windows.Service.Services.Saas;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Controllers
{
    /// <summary>
    /// SaaS 模式运维自助查询（仅多商户模式生效，否则 404）：
    /// /api/saas/diag   ——进程/库表容量/实时会话快照
    /// /api/saas/status ——二进制时间 + 商户开通任务
    /// </summary>
    [ApiController]
    [Route("api/saas")]
    public class SaasStatusController : ControllerBase
    {
        private readonly IServiceProvider AppServices;

        public SaasStatusController(IServiceProvider services)
        {
            AppServices = services;
        }

        [HttpGet("diag")]
        [Authorize]
        public IActionResult GetDiag()
        {
            if (!SaasModeDetector.IsMultiMerchant()) return NotFound();

            var result = new Dictionary<string, object?>();

            try
            {
                using var p = Process.GetCurrentProcess();
                // Uptime uses local time on both sides, in minutes rounded to one decimal.
                result["processUptimeMinutes"] = Math.Round((DateTime.Now - p.StartTime).TotalMinutes, 1);
                // Integer division truncates, so 157,286,400 bytes gives 150 MB.
                result["workingSetMb"] = p.WorkingSet64 / 1024 / 1024;
            }
            catch (Exception ex) { result["processInfoError"] = ex.Message; }

            var fsql = OrmDb.Instance.MasterFsql;
            try
            {
                var dt = fsql.Ado.ExecuteDataTable(
                    "SELECT TABLE_SCHEMA, COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA LIKE 'qwx_db_%' GROUP BY TABLE_SCHEMA");
                var list = new List<object>();
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    var schema = row[0]?.ToString() ?? string.Empty;
                    // Schema names are cut to their first 15 characters for display.
                    list.Add(new { tenant = schema.Length > 15 ? schema.Substring(0, 15) : schema, tables = Convert.ToInt32(row[1]) });
                }
                result["merchantDbTableCounts"] = list;
            }
            catch (Exception ex) { result["tableCountError"] = ex.Message; }

            try
            {
                var dt = fsql.Ado.ExecuteDataTable("SHOW FULL PROCESSLIST");
                var list = new List<object>();
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    var command = row["Command"]?.ToString() ?? string.Empty;
                    // Idle "Sleep" connections are dropped.
                    if (command == "Sleep") continue;
                    var info = row["Info"]?.ToString() ?? string.Empty;
                    // The row for the SHOW FULL PROCESSLIST query itself is skipped, because its
                    // Info contains PROCESSLIST.
                    if (info.Contains("PROCESSLIST", StringComparison.OrdinalIgnoreCase)) continue;
                    list.Add(new
                    {
                        db = row["db"]?.ToString(),
                        command,
                        timeSec = row["Time"]?.ToString(),
                        state = row["State"]?.ToString(),
                        info = info.Length > 260 ? info.Substring(0, 260) : info
                    });
                }
                result["liveQueries"] = list;
            }
            catch (Exception ex) { result["processlistError"] = ex.Message; }

            result["serverNow"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return Ok(result);
        }

        [HttpGet("status")]
        [Authorize]
        public IActionResult GetStatus()
        {
            if (!SaasModeDetector.IsMultiMerchant()) return NotFound();

            var registry = AppServices.GetService(typeof(SaasMerchantRegistryDal)) as SaasMerchantRegistryDal;
            // A registry missing from the service provider gives 404, the same as non-SaaS mode.
            if (registry == null) return NotFound();

            string binTimeFormatted;
            try
            {
                var exe = typeof(SaasStatusController).Assembly.Location;
                // Uses the assembly file's last write time. An empty location, a missing file or
                // any exception gives "unknown".
                binTimeFormatted = !string.IsNullOrEmpty(exe) && System.IO.File.Exists(exe)
                    ? System.IO.File.GetLastWriteTime(exe).ToString("yyyy-MM-dd HH:mm:ss")
                    : "unknown";
            }
            catch { binTimeFormatted = "unknown"; }

            List<object> onboardRows;
            try
            {
                onboardRows = registry.ListForStatus(50).Select(x =>
                {
                    // Only the first 8 characters of the merchant id are shown, or the whole id if
                    // it is shorter.
                    var shortId = x.MerchantId.Length >= 8 ? x.MerchantId.Substring(0, 8) : x.MerchantId;
                    var shopName = x.ShopName;
                    var statusInt = x.Status;
                    // Codes 0 to 4 get text labels. Any other code is shown as its number, so 7
                    // becomes "7".
                    var statusDesc = x.Status switch
                    {
                        0 => "排队",
                        1 => "开通中",
                        2 => "就绪",
                        3 => "失败",
                        4 => "待验证码",
                        _ => x.Status.ToString()
                    };
                    return new
                    {
                        merchant = shortId,
                        shopName,
                        status = statusInt,
                        statusDesc,
                        createdTime = x.CreatedTime.ToString("MM-dd HH:mm:ss"),
                        readyTime = x.ReadyTime?.ToString("MM-dd HH:mm:ss"),
                        isCurrentStamp = x.AppStamp == SaasProvisioningHelpers.CurrentAppStamp,
                        error = string.IsNullOrEmpty(x.ErrorMessage) ? null : x.ErrorMessage.Length > 160 ? x.ErrorMessage.Substring(0, 160) : x.ErrorMessage
                    };
                }).ToList<object>();
            }
            catch (Exception ex) { return Ok(new { binTimeFormatted, error = ex.Message }); }

            return Ok(new { binTimeFormatted, currentAppStamp = SaasProvisioningHelpers.CurrentAppStamp, serverNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), onboardRows });
        }
    }
}
