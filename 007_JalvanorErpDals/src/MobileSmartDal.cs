/*
 * Gathers phone-facing compliance and stock data for one tenant, taken from CurrentUser.TenantId,
 * through the Orm query builder inherited from BaseDal. RunSelfInspection runs eight GSP checks in
 * a fixed order; SafeCheck wraps each one, and every check appends its findings to one shared list
 * that is then tallied by severity and sorted. ValidateTraceCode screens a scanned trace code by
 * format and by earlier use in trade records. ReportTraceAlert, GetTraceAlertList and
 * IgnoreTraceAlert store, list and close alerts as mobile message rows whose MessageType is
 * TraceAlert. GetReorderSuggestion combines on-sale goods with their sales in a day window to rank
 * items that need restocking, and the class keeps no mutable state of its own between calls.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.CommonUtils;
using Microsoft.Extensions.DependencyInjection;
using Mapster;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 手机专属智能化增值能力：药监自查 / 串码监控
    /// </summary>
    public class MobileSmartDal : BaseDal
    {
        /// <summary>
        /// Source of the tenant id that scopes every query here, and of the user name and id
        /// written into results and alerts.
        /// </summary>
        private readonly ICurrentUser CurrentUser;
        /// <summary>
        /// Read only to get the enterprise name shown on the self-inspection result.
        /// </summary>
        private readonly ISystemContext SystemCtx;

        /// <summary>
        /// Both dependencies are required, so a null argument fails at construction rather than at
        /// the first query.
        /// </summary>
        public MobileSmartDal(ICurrentUser currentUser, ISystemContext systemCtx)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            SystemCtx = systemCtx ?? throw new ArgumentNullException(nameof(systemCtx));
        }

        #region ① 药监自查 RunSelfInspection

        /// <summary>
        /// 运行药监自查
        /// 8 大检查项，任一数据源异常均不影响其余项
        /// </summary>
        public SelfInspectionResultDto RunSelfInspection()
        {
            // The timer covers only the eight checks. It is stopped before counting and sorting,
            // so ElapsedMs excludes that work.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var tenantId = CurrentUser.TenantId;
            // All checks except CheckUnqualified take today from this single reading, so their
            // windows agree even if the run crosses midnight.
            var now = DateTime.Now;
            var today = now.Date;

            // Shared accumulator: each check appends zero or more items, and SafeCheck appends a
            // fallback item when a check throws.
            var items = new List<SelfInspectionItemDto>();

            // The call order here sets the order of items within each severity after the final
            // sort, because OrderBy keeps equal keys in input order. A check that throws partway
            // through keeps the items it already appended, and the fallback Info item is added
            // after them.
            SafeCheck("温湿度", items, () => CheckTempHumidity(items, tenantId, today));
            SafeCheck("证照", items, () => CheckCertificates(items, tenantId, today));
            SafeCheck("养护", items, () => CheckMaintenance(items, tenantId, today));
            SafeCheck("首营", items, () => CheckFirstApv(items, tenantId, today));
            SafeCheck("巡查", items, () => CheckInspection(items, tenantId, today));
            SafeCheck("体检", items, () => CheckBodycheck(items, tenantId, today));
            SafeCheck("效期", items, () => CheckExpiring(items, tenantId, today));
            SafeCheck("不合格品", items, () => CheckUnqualified(items, tenantId));

            sw.Stop();

            // Severities are plain strings. An item with any other value is counted in none of
            // these four totals and shares sort rank 3 with Passed.
            var critical = items.Count(i => i.Severity == "Critical");
            var warning = items.Count(i => i.Severity == "Warning");
            var info = items.Count(i => i.Severity == "Info");
            var passed = items.Count(i => i.Severity == "Passed");

            // EntpName wins whenever it is non-null, even if it is empty. EntpNameSimple is used
            // only when EntpName or EntpInfo itself is null. Any exception while reading the
            // context leaves the name empty instead of failing the run.
            var storeName = string.Empty;
            try
            {
                storeName = SystemCtx.EntpInfo?.EntpName ?? SystemCtx.EntpInfo?.EntpNameSimple ?? string.Empty;
            }
            catch
            {
                storeName = string.Empty;
            }

            // TotalIssues leaves out Passed items, so a run where every check passes reports zero
            // issues and a PassedCount equal to the number of Passed items.
            var dto = new SelfInspectionResultDto
            {
                RunAt = now,
                TotalIssues = critical + warning + info,
                Critical = critical,
                Warning = warning,
                Info = info,
                PassedCount = passed,
                Items = items.OrderBy(i => i.Severity switch
                {
                    "Critical" => 0,
                    "Warning" => 1,
                    "Info" => 2,
                    _ => 3
                }).ToList(),
                ElapsedMs = sw.ElapsedMilliseconds,
                StoreName = storeName,
                RunByName = CurrentUser.UserName ?? string.Empty
            };

            return dto;
        }

        /// <summary>安全执行单个检查项；异常时生成一条"信息"级提示而非上抛</summary>
        private void SafeCheck(string category, List<SelfInspectionItemDto> items, Action action)
        {
            // One failing data source cannot abort the remaining checks. The exception is logged,
            // and the user sees an Info item that names only the exception type.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[SelfInspection] {Category} 检查失败", category);
                items.Add(new SelfInspectionItemDto
                {
                    Category = category,
                    Severity = "Info",
                    Title = $"{category} 检查未能完成",
                    Description = $"该项数据源查询失败 ({ex.GetType().Name}), 请联系管理员检查表结构 / 配置。"
                });
            }
        }

        /// <summary>① 温湿度未按期采集：近 30 天缺失 / 异常</summary>
        private void CheckTempHumidity(List<SelfInspectionItemDto> items, string tenantId, DateTime today)
        {
            // The window is 30 days counted inclusively, from today minus 29 through today. The
            // query's upper bound of tomorrow's midnight keeps rows timed later today.
            var windowStart = today.AddDays(-29);
            var list = Orm.Select<GspTemperatureEntity>()
                .Where(t => t.TenantId == tenantId && t.IsDeleted == false)
                .Where(t => t.RecordDate >= windowStart && t.RecordDate < today.AddDays(1))
                .ToList(r => new
                {
                    r.RecordDate,
                    r.MorningTemperature,
                    r.MorningHumidity,
                    r.AfternoonTemperature,
                    r.AfternoonHumidity,
                    r.MorningDisposalMeasures,
                    r.AfternoonDisposalMeasures
                });

            // Rows are grouped by calendar date, so several rows on one day are judged together.
            var dateMap = list
                .GroupBy(r => r.RecordDate.Date)
                .ToDictionary(g => g.Key, g => g.ToList());

            var missedDays = 0;
            var abnormalDays = 0;

            // Walks each of the 30 days. d starts at midnight, which matches the Date keys of
            // dateMap.
            for (var d = windowStart; d <= today; d = d.AddDays(1))
            {
                // A day with no row at all counts as missed.
                if (!dateMap.TryGetValue(d, out var day))
                {
                    missedDays++;
                    continue;
                }
                // A day that has rows still counts as missed when either slot, morning or
                // afternoon, has no temperature or humidity value in any of its rows. Either
                // reading alone fills a slot. Example: 3 empty days plus 1 day with only morning
                // readings give missedDays 4, which is Warning.
                var hasMorning = day.Any(r => r.MorningTemperature.HasValue || r.MorningHumidity.HasValue);
                var hasAfternoon = day.Any(r => r.AfternoonTemperature.HasValue || r.AfternoonHumidity.HasValue);
                if (!hasMorning || !hasAfternoon) missedDays++;

                // This counts rows, not days. Each row whose morning or afternoon disposal text is
                // non-blank adds one, so a row with both filled adds one, while two such rows on
                // one day add two.
                abnormalDays += day.Count(r =>
                    !string.IsNullOrWhiteSpace(r.MorningDisposalMeasures) ||
                    !string.IsNullOrWhiteSpace(r.AfternoonDisposalMeasures));
            }

            if (missedDays > 0)
            {
                // 5 or more missed days is Critical, 2 to 4 is Warning, and 1 is Info.
                var sev = missedDays >= 5 ? "Critical" : missedDays >= 2 ? "Warning" : "Info";
                items.Add(new SelfInspectionItemDto
                {
                    Category = "温湿度",
                    Severity = sev,
                    Title = $"温湿度记录缺失 {missedDays} 天",
                    Description = "GSP 要求每日上午 / 下午各采集一次温湿度, 近 30 天存在缺记录。",
                    Suggestion = "立即补登当日温湿度, 并在岗位上设定采集提醒。",
                    Route = "quality/temp-humidity",
                    Count = missedDays
                });
            }
            else
            {
                // Reached only when all 30 days have both slots filled. The abnormal-reading item
                // below can still be added alongside this Passed item.
                items.Add(new SelfInspectionItemDto
                {
                    Category = "温湿度",
                    Severity = "Passed",
                    Title = "温湿度记录完整",
                    Description = "近 30 天每日 ≥2 次采集已达标。"
                });
            }

            // Reported independently of missed days: 3 or more flagged rows is Warning, and fewer
            // is Info.
            if (abnormalDays > 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "温湿度",
                    Severity = abnormalDays >= 3 ? "Warning" : "Info",
                    Title = $"温湿度异常 {abnormalDays} 次",
                    Description = "近 30 天记录到超范围温湿度, 处置措施已登记。",
                    Suggestion = "核查当日异常处置是否及时, 补充养护记录。",
                    Route = "quality/temp-humidity",
                    Count = abnormalDays
                });
            }
        }

        /// <summary>② 证照过期 / 即将到期（供应商证照 + 商品批准文号）</summary>
        private void CheckCertificates(List<SelfInspectionItemDto> items, string tenantId, DateTime today)
        {
            // Dates from today through today plus 30 count as expiring soon, and dates before
            // today count as expired.
            var deadline = today.AddDays(30);

            var suppliers = Orm.Select<SupplierEntity>()
                .Where(s => s.TenantId == tenantId && s.IsDeleted == false)
                .ToList(s => new
                {
                    s.SupplierName,
                    s.DrugTradeLicenseValidity,
                    s.DrugProductLicenseValidity,
                    s.GspLicenseValidity,
                    s.GmpLicenseValidity,
                    s.ShpTradeLicenseValidity
                });

            var expiredSupplier = 0;
            var soonSupplier = 0;

            // This counts licence dates, not suppliers, so a supplier with two expired licences
            // adds 2 to expiredSupplier. Unset validity fields are skipped.
            foreach (var s in suppliers)
            {
                var validities = new List<DateTime>();
                if (s.DrugTradeLicenseValidity.HasValue) validities.Add(s.DrugTradeLicenseValidity.Value);
                if (s.DrugProductLicenseValidity.HasValue) validities.Add(s.DrugProductLicenseValidity.Value);
                if (s.GspLicenseValidity.HasValue) validities.Add(s.GspLicenseValidity.Value);
                if (s.GmpLicenseValidity.HasValue) validities.Add(s.GmpLicenseValidity.Value);
                if (s.ShpTradeLicenseValidity.HasValue) validities.Add(s.ShpTradeLicenseValidity.Value);

                foreach (var v in validities)
                {
                    // The comparison uses dates only, so a licence ending today is still counted
                    // as soon, not as expired.
                    if (v.Date < today) expiredSupplier++;
                    else if (v.Date <= deadline) soonSupplier++;
                }
            }

            // Approval numbers are counted in the database with two separate queries, and goods
            // without an expiry date are excluded from both.
            var expiredGoods = (int)Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && g.IsDeleted == false)
                .Where(g => g.AprvnoExpiryDate != null)
                .Where(g => g.AprvnoExpiryDate < today)
                .Count();
            var soonGoods = (int)Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && g.IsDeleted == false)
                .Where(g => g.AprvnoExpiryDate != null)
                .Where(g => g.AprvnoExpiryDate >= today && g.AprvnoExpiryDate <= deadline)
                .Count();

            // Each of the four counts produces its own item. Expired counts are always Critical;
            // supplier licences expiring soon are Warning from 5 upward, and goods expiring soon
            // are always Info.
            if (expiredSupplier > 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "证照",
                    Severity = "Critical",
                    Title = $"供应商证照已过期 {expiredSupplier} 条",
                    Description = "药品经营 / 生产 / GSP / GMP 证已过有效期, 风险极高。",
                    Suggestion = "立即停采, 联系供应商更新证件后再继续业务。",
                    Count = expiredSupplier
                });
            }
            if (soonSupplier > 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "证照",
                    Severity = soonSupplier >= 5 ? "Warning" : "Info",
                    Title = $"供应商证照 30 天内到期 {soonSupplier} 条",
                    Description = "多张供应商证照即将到期, 建议提前准备。",
                    Suggestion = "联系供应商上传新版证件, 到期前更新档案。",
                    Count = soonSupplier
                });
            }
            if (expiredGoods > 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "证照",
                    Severity = "Critical",
                    Title = $"商品批准文号已过期 {expiredGoods} 项",
                    Description = "存在批准文号过期商品, 影响销售合规。",
                    Suggestion = "将过期批文商品下架停售, 等待供应商文号更新。",
                    Count = expiredGoods
                });
            }
            if (soonGoods > 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "证照",
                    Severity = "Info",
                    Title = $"商品批准文号 30 天内到期 {soonGoods} 项",
                    Description = "关注批准文号效期, 到期后暂停采购。",
                    Count = soonGoods
                });
            }
            // Passed is added only when all four counts are zero, so this check adds either one
            // Passed item or one to four issue items.
            if (expiredSupplier == 0 && soonSupplier == 0 && expiredGoods == 0 && soonGoods == 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "证照",
                    Severity = "Passed",
                    Title = "证照有效期正常",
                    Description = "所有供应商 / 商品批文 30 天内无到期风险。"
                });
            }
        }

        /// <summary>③ 设备仪器超期未养护</summary>
        private void CheckMaintenance(List<SelfInspectionItemDto> items, string tenantId, DateTime today)
        {
            // Every non-deleted device of the tenant is loaded, and maintenance history is then
            // fetched for these ids only.
            var devices = Orm.Select<GspDeviceEntity>()
                .Where(d => d.TenantId == tenantId && d.IsDeleted == false)
                .ToList(d => new
                {
                    Id = d.Id,
                    d.DeviceName,
                    d.RegistrationDate,
                    d.CalibrationPeriod
                });

            // With no devices nothing can be overdue, so an Info item asks for registration and
            // the check stops here.
            if (devices.Count == 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "养护",
                    Severity = "Info",
                    Title = "未登记任何仪器设备",
                    Description = "温湿度计 / 冷藏柜 / 阴凉柜 等应登记并定期养护。",
                    Route = "quality/device"
                });
                return;
            }

            // Ids become strings because DeviceId on maintenance rows is a string. The Contains
            // filter limits maintenance rows to these devices.
            var deviceIds = devices.Select(d => d.Id.ToString()).ToList();
            var maints = Orm.Select<GspDeviceMaintenanceEntity>()
                .Where(m => m.TenantId == tenantId && m.IsDeleted == false)
                .Where(m => deviceIds.Contains(m.DeviceId))
                .Where(m => m.MaintenanceDate != null)
                .ToList(m => new { m.DeviceId, m.MaintenanceDate });

            // Reduces the history to the latest maintenance date per device. Rows with an empty
            // device id or no date are skipped.
            var lastMaintByDevice = new Dictionary<string, DateTime>();
            foreach (var m in maints)
            {
                if (string.IsNullOrEmpty(m.DeviceId)) continue;
                if (m.MaintenanceDate == null) continue;
                if (lastMaintByDevice.TryGetValue(m.DeviceId, out var prev))
                {
                    if (m.MaintenanceDate.Value > prev) lastMaintByDevice[m.DeviceId] = m.MaintenanceDate.Value;
                }
                else
                {
                    lastMaintByDevice[m.DeviceId] = m.MaintenanceDate.Value;
                }
            }

            var overdue = 0;
            foreach (var d in devices)
            {
                // Due date rule: the last maintenance date plus the parsed calibration period. A
                // device never maintained is due 30 days after registration, and a device with
                // neither date is never counted. Example: maintained 200 days ago with period 6个月
                // gives 180 days, so the due date fell 20 days ago and the device is overdue.
                DateTime? baseline;
                if (lastMaintByDevice.TryGetValue(d.Id.ToString(), out var last))
                {
                    var days = ParseCalibrationDays(d.CalibrationPeriod);
                    baseline = last.Date.AddDays(days);
                }
                else if (d.RegistrationDate != default)
                {
                    baseline = d.RegistrationDate.Date.AddDays(30);
                }
                else
                {
                    baseline = null;
                }

                // A device due today is not yet overdue; only due dates strictly before today
                // count.
                if (baseline.HasValue && baseline.Value.Date < today) overdue++;
            }

            // 3 or more overdue devices is Critical, and 1 or 2 is Warning.
            if (overdue > 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "养护",
                    Severity = overdue >= 3 ? "Critical" : "Warning",
                    Title = $"设备养护逾期 {overdue} 项",
                    Description = "部分仪器超过校准周期未养护, 飞检要点。",
                    Suggestion = "立即安排养护, 并在养护记录中写明原因。",
                    Route = "quality/device",
                    Count = overdue
                });
            }
            else
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "养护",
                    Severity = "Passed",
                    Title = "设备养护按期进行",
                    Description = $"共 {devices.Count} 台设备, 均在养护周期内。"
                });
            }
        }

        /// <summary>④ 新供应商 / 新商品首营审核未通过</summary>
        private void CheckFirstApv(List<SelfInspectionItemDto> items, string tenantId, DateTime today)
        {
            // A record is pending when its quality audit has not succeeded and its quality opinion
            // does not start with 驳回. Records whose opinion starts with that text are left out,
            // and a null opinion counts as pending.
            var pending = (int)Orm.Select<GoodsFirstApvtableEntity>()
                .Where(r => r.TenantId == tenantId && r.IsDeleted == false)
                .Where(r => r.IsQualityAuditSuccess == false)
                .Where(r => r.QualityView == null || !r.QualityView.StartsWith("驳回"))
                .Count();

            if (pending == 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "首营",
                    Severity = "Passed",
                    Title = "首营资料无待审",
                    Description = "新商品 / 新供应商均已完成首营。"
                });
                return;
            }

            // 10 or more pending records is Critical, 3 to 9 is Warning, and 1 or 2 is Info.
            var sev = pending >= 10 ? "Critical" : pending >= 3 ? "Warning" : "Info";
            items.Add(new SelfInspectionItemDto
            {
                Category = "首营",
                Severity = sev,
                Title = $"待审首营资料 {pending} 条",
                Description = "未完成质量管理岗审批, 飞检重点查验项。",
                Suggestion = "质量负责人尽快审核, 驳回项需补齐附件。",
                Route = "quality/first-apv",
                Count = pending
            });
        }

        /// <summary>⑤ 库房巡查记录缺失</summary>
        private void CheckInspection(List<SelfInspectionItemDto> items, string tenantId, DateTime today)
        {
            // Uses the same inclusive 30-day window as the temperature check.
            var windowStart = today.AddDays(-29);
            var records = Orm.Select<GspCleaningInspectionEntity>()
                .Where(r => r.TenantId == tenantId && r.IsDeleted == false)
                .Where(r => r.InspectionDate >= windowStart && r.InspectionDate < today.AddDays(1))
                .ToList(r => r.InspectionDate.Date);

            // Only whether a day has at least one record matters, so several records on one day
            // count once.
            var hasByDate = new HashSet<DateTime>(records.Distinct());

            var missed = 0;
            for (var d = windowStart; d <= today; d = d.AddDays(1))
            {
                if (!hasByDate.Contains(d.Date)) missed++;
            }

            if (missed > 0)
            {
                // 10 or more missed days is Critical, 3 to 9 is Warning, and 1 or 2 is Info.
                var sev = missed >= 10 ? "Critical" : missed >= 3 ? "Warning" : "Info";
                items.Add(new SelfInspectionItemDto
                {
                    Category = "巡查",
                    Severity = sev,
                    Title = $"巡查记录缺失 {missed} 天",
                    Description = "近 30 天有天数未登记环境 / 门窗 / 设备 / 商品 巡查。",
                    Suggestion = "补登巡查记录, 并在岗位上建立每日巡查习惯。",
                    Route = "quality/inspection-record",
                    Count = missed
                });
            }
            else
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "巡查",
                    Severity = "Passed",
                    Title = "巡查记录每日完整",
                    Description = "近 30 天无缺登记。"
                });
            }
        }

        /// <summary>⑥ 从业人员体检超期</summary>
        private void CheckBodycheck(List<SelfInspectionItemDto> items, string tenantId, DateTime today)
        {
            // Rows without a check date are excluded in the query.
            var list = Orm.Select<GspBodycheckEntity>()
                .Where(r => r.TenantId == tenantId && r.IsDeleted == false)
                .Where(r => r.CheckDate != null)
                .ToList(r => new { r.UserID, r.UserName, r.CheckDate });

            // An empty record set is reported as a Warning rather than as Passed, and the check
            // stops here.
            if (list.Count == 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "体检",
                    Severity = "Warning",
                    Title = "未登记任何员工体检",
                    Description = "从业人员须年度体检, 飞检强制项。",
                    Route = "quality/bodycheck"
                });
                return;
            }

            // 按员工取最近一次
            var latestByUser = list
                .GroupBy(r => string.IsNullOrEmpty(r.UserID) ? (r.UserName ?? string.Empty) : r.UserID)
                .Select(g => g.OrderByDescending(x => x.CheckDate).First())
                .ToList();

            // Each person is judged only by their latest check. Grouping uses UserID, or UserName
            // when UserID is empty, and rows with neither share the empty key and are judged as
            // one person.
            var expired = 0;
            foreach (var u in latestByUser)
            {
                if (u.CheckDate == null) continue;
                var last = u.CheckDate.Value.Date;
                // A check counts as expired only after one full year: a check exactly one year
                // before today gives last.AddYears(1) equal to today, which is not yet expired.
                if (last.AddYears(1) < today) expired++;
            }

            // Any expired person makes the item Critical; this check has no Warning tier.
            if (expired > 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "体检",
                    Severity = "Critical",
                    Title = $"员工体检已过期 {expired} 人",
                    Description = "年度体检已逾期, 飞检要点。",
                    Suggestion = "立即安排补检, 并登记体检报告到系统。",
                    Route = "quality/bodycheck",
                    Count = expired
                });
            }
            else
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "体检",
                    Severity = "Passed",
                    Title = "员工体检均在有效期内",
                    Description = $"已登记 {latestByUser.Count} 人体检, 均未过期。"
                });
            }
        }

        /// <summary>⑦ 已过期 / 近效期库存清单</summary>
        private void CheckExpiring(List<SelfInspectionItemDto> items, string tenantId, DateTime today)
        {
            // Only batches with stock above zero count. A best-before date on or before today is
            // expired, and one after today and up to today plus 30 is near expiry, so the two
            // counts never overlap.
            var in30 = today.AddDays(30);

            var expired = (int)Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId && b.IsDeleted == false)
                .Where(b => b.StockQuantity > 0)
                .Where(b => b.UsefulDate <= today)
                .Count();

            var nearExpiry = (int)Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId && b.IsDeleted == false)
                .Where(b => b.StockQuantity > 0)
                .Where(b => b.UsefulDate > today && b.UsefulDate <= in30)
                .Count();

            if (expired > 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "效期",
                    Severity = "Critical",
                    Title = $"过期库存 {expired} 批",
                    Description = "存在已过期商品库存, 严禁销售。",
                    Suggestion = "立即下架并登记不合格品销毁。",
                    Route = "expiry",
                    Count = expired
                });
            }
            // 20 or more near-expiry batches is Warning, and fewer is Info.
            if (nearExpiry > 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "效期",
                    Severity = nearExpiry >= 20 ? "Warning" : "Info",
                    Title = $"近效期 30 天 {nearExpiry} 批",
                    Description = "多批商品将在 30 天内到期。",
                    Suggestion = "走近效期促销, 或与供应商联系退换。",
                    Route = "expiry",
                    Count = nearExpiry
                });
            }
            // Passed is added only when both counts are zero.
            if (expired == 0 && nearExpiry == 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "效期",
                    Severity = "Passed",
                    Title = "无过期 / 近效期库存",
                    Description = "当前所有批号效期均 >30 天。"
                });
            }
        }

        /// <summary>
        /// ⑧ 不合格品：目前项目尚无独立的不合格品登记表。
        /// 本期用过期且仍有库存的批次作为"疑似不合格品"代理信号, 并在描述中标注"暂用"。
        /// </summary>
        private void CheckUnqualified(List<SelfInspectionItemDto> items, string tenantId)
        {
            // Reads the clock itself instead of using the run's shared today.
            var today = DateTime.Now.Date;

            // Uses the same filter as the expired count in CheckExpiring, so within one run the
            // two counts agree unless the date changes between them. Here the figure is always
            // reported at Info level.
            var expiredWithStock = (int)Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId && b.IsDeleted == false)
                .Where(b => b.StockQuantity > 0)
                .Where(b => b.UsefulDate <= today)
                .Count();

            if (expiredWithStock > 0)
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "不合格品",
                    Severity = "Info",
                    Title = $"[代理] 不合格品（暂用过期库存推断）{expiredWithStock} 批",
                    Description = "项目尚未引入独立的不合格品登记表, 该项以效期管理数据推断。与 [效期] 分类的过期库存计数重复, 仅作 GSP 提醒。",
                    Suggestion = "按 GSP 流程, 将过期商品移入不合格品区, 做销毁登记。后续会引入独立不合格品登记入口。",
                    Count = expiredWithStock
                });
            }
            else
            {
                items.Add(new SelfInspectionItemDto
                {
                    Category = "不合格品",
                    Severity = "Passed",
                    Title = "无疑似不合格品",
                    Description = "未检测到过期仍有库存的批号。"
                });
            }
        }

        /// <summary>从仪器"校准周期"字段中尽量解析周期天数, 默认 30</summary>
        private static int ParseCalibrationDays(string? period)
        {
            // Null or blank text falls back to 30 days.
            if (string.IsNullOrWhiteSpace(period)) return 30;
            var n = 0;
            // Only the first run of digits is collected: digits accumulate until a non-digit
            // follows them, so 每3个月 gives 3 and 1-2年 gives 1. char.IsDigit accepts any Unicode
            // decimal digit, such as full-width digits, and GetNumericValue converts it.
            foreach (var c in period!)
            {
                if (char.IsDigit(c)) n = n * 10 + (int)char.GetNumericValue(c);
                else if (n > 0) break;
            }
            if (n <= 0) n = 1; // "年 / 半年 / 季度" 等无数字时按 1 个单位

            // Units are tested in the order half year, year, quarter, month, week, day. The first match wins,
            // and text with no known unit falls back to months. Examples: "2年" gives 730, "6个月"
            // gives 180, "15天" gives 15, "2" gives 60.
            if (period!.Contains("半年")) return n * 365 / 2;
            // 半年 is tested earlier because it also contains 年 and would otherwise land in this
            // branch. English unit words are matched case-insensitively, so Year also counts.
            if (period!.Contains("年") || period!.ToLowerInvariant().Contains("year")) return n * 365;
            if (period!.Contains("季")) return n * 90;
            if (period!.Contains("月") || period!.ToLowerInvariant().Contains("month")) return n * 30;
            if (period!.Contains("周") || period!.ToLowerInvariant().Contains("week")) return n * 7;
            if (period!.Contains("天") || period!.Contains("日") || period!.ToLowerInvariant().Contains("day")) return n;
            // Text with no recognised unit is treated as months.
            return n * 30;
        }

        #endregion

        #region ② 串码监控 ValidateTraceCode / ReportTraceAlert / GetTraceAlertList / IgnoreTraceAlert

        /// <summary>合规追溯码白名单：14~30 位数字 或 10~50 位数字/字母/短横线/括号</summary>
        private static readonly Regex TraceCodeWhitelist = new Regex(
            @"^(?:[0-9]{14,30}|[0-9A-Za-z\-()]{10,50})$",
            RegexOptions.Compiled);

        /// <summary>
        /// 串码 / 重复扫码校验：
        ///   1. 白名单 → 若不匹配返回 StringCode（疑似串码）
        ///   2. 查 TradeMoncodeEntity 是否已用于单据 → 有则 Duplicate（禁止销售）
        /// </summary>
        public TraceValidateResultDto ValidateTraceCode(string code, string context)
        {
            // A new result is created for each call, and each branch below fills AlertType,
            // Message and Action before returning.
            var result = new TraceValidateResultDto();

            // Null, empty or whitespace-only input is blocked outright without touching the
            // database.
            if (string.IsNullOrWhiteSpace(code))
            {
                result.IsValid = false;
                result.AlertType = "Unknown";
                result.Message = "码值为空";
                result.Action = "block";
                return result;
            }

            // Surrounding whitespace is removed before both the format check and the lookup.
            var trimmed = code.Trim();
            // A format mismatch only warns, so the caller may still proceed. The pattern accepts
            // 14 to 30 digits, or 10 to 50 characters drawn from digits, letters, hyphen and
            // parentheses, so an all-digit code of 10 to 13 characters also passes through the
            // second branch.
            if (!TraceCodeWhitelist.IsMatch(trimmed))
            {
                result.IsValid = false;
                result.IsStringCode = true;
                result.AlertType = "StringCode";
                result.Message = "疑似串码 (码长 / 字符不符合电子监管码规范)";
                result.Action = "warn";
                return result;
            }

            // Only well-formed codes reach this point.
            var tenantId = CurrentUser.TenantId;

            // A code counts as used if it equals either MonCode or Code on any non-deleted trade
            // record of this tenant. When several records match, the newest by OrderTime is taken.
            var monRecord = Orm.Select<TradeMoncodeEntity>()
                .Where(m => m.TenantId == tenantId && m.IsDeleted == false)
                .Where(m => m.MonCode == trimmed || m.Code == trimmed)
                .OrderByDescending(m => m.OrderTime)
                .First();

            // A null result means the code has no prior use. A match blocks the sale and reports
            // the order number and time of the newest use.
            if (monRecord != null)
            {
                result.IsValid = false;
                result.IsDuplicate = true;
                result.AlertType = "Duplicate";
                result.LastOrderNo = monRecord.OrderNo;
                result.LastOrderTime = monRecord.OrderTime;
                result.Message = $"该追溯码已在 {monRecord.OrderTime:MM-dd HH:mm} 用于单据 {monRecord.OrderNo}, 请勿重复使用";
                result.Action = "block";
                return result;
            }

            // The code is well-formed and has no prior use.
            result.IsValid = true;
            result.AlertType = "Ok";
            result.Message = "校验通过";
            result.Action = "allow";
            return result;
        }

        /// <summary>
        /// 上报串码告警，写入 MobileMessageEntity (MessageType=TraceAlert)。
        /// </summary>
        public string ReportTraceAlert(TraceAlertParam input)
        {
            var tenantId = CurrentUser.TenantId;
            var userName = CurrentUser.UserName ?? string.Empty;

            var now = DateTime.Now;
            // Duplicate becomes Danger; every other alert type, including StringCode, Unknown or
            // unrecognised text, becomes Warning.
            var suggestedSeverity = input.AlertType == "Duplicate" ? "Danger" : "Warning";
            // The title is built from this text, and GetTraceAlertList later recovers the alert
            // type by searching the title. The wording here and in the two Infer methods must stay
            // in step.
            var strAlertType = MapAlertTypeText(input.AlertType);

            // TargetUserId is null, so the alert is not addressed to one user. RefId keeps the
            // code exactly as supplied, without trimming.
            var entity = new MobileMessageEntity
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                TargetUserId = null,
                Title = $"追溯码异常: {strAlertType}",
                ContentHtml = BuildAlertContent(input, userName),
                MessageType = "TraceAlert",
                RefId = input.Code,
                Severity = suggestedSeverity, // Danger / Warning
                IsRead = false,
                CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                CreatorName = userName,
                CreationTime = now
            };

            // The row is written immediately. Its new id is returned as a string and is the id
            // IgnoreTraceAlert takes.
            Orm.Insert(entity).ExecuteAffrows();
            return entity.Id.ToString();
        }

        /// <summary>
        /// 从 MobileMessageEntity 中筛选 MessageType=TraceAlert 的行作为告警列表，
        /// 返回 Today / Unhandled 计数（Unhandled = IsRead == false）。
        /// </summary>
        public TraceAlertListDto GetTraceAlertList(int limit = 100)
        {
            // Today is taken from the server's local clock, not from the client.
            var tenantId = CurrentUser.TenantId;

            // 后端计算"今天"
            var todayStart = DateTime.Now.Date;
            var tomorrowStart = todayStart.AddDays(1);

            var baseQueryToday = Orm.Select<MobileMessageEntity>()
                .Where(m => m.TenantId == tenantId && m.IsDeleted == false)
                .Where(m => m.MessageType == "TraceAlert")
                .Where(m => m.CreationTime >= todayStart && m.CreationTime < tomorrowStart);

            // Counts today's alerts whether or not they have been handled.
            var todayCount = (int)baseQueryToday.Count();

            // 未处置（IsRead == false）既包括当日也包括历史
            var unhandledCount = (int)Orm.Select<MobileMessageEntity>()
                .Where(m => m.TenantId == tenantId && m.IsDeleted == false)
                .Where(m => m.MessageType == "TraceAlert")
                .Where(m => m.IsRead == false)
                .Count();

            // Rows come back newest first, capped at limit; a limit of zero or below still returns
            // one row.
            var rows = Orm.Select<MobileMessageEntity>()
                .Where(m => m.TenantId == tenantId && m.IsDeleted == false)
                .Where(m => m.MessageType == "TraceAlert")
                .OrderByDescending(m => m.CreationTime)
                .Take(Math.Max(1, limit))
                .ToList();

            // Rows carry no stored alert type, so it is rebuilt from the title. Context is not
            // stored and comes back empty, and IsHandled mirrors IsRead.
            var items = rows.Select(r => new TraceAlertItemDto
            {
                Id = r.Id.ToString(),
                CreatedAt = r.CreationTime,
                Code = r.RefId ?? string.Empty,
                AlertType = InferAlertTypeFromTitle(r.Title),
                AlertTypeText = InferAlertTypeTextFromTitle(r.Title),
                Context = string.Empty,
                Title = r.Title ?? string.Empty,
                ContentText = StripHtml(r.ContentHtml ?? string.Empty),
                OperatorName = r.CreatorName ?? string.Empty,
                IsHandled = r.IsRead,
                Severity = r.Severity ?? "Warning"
            }).ToList();

            return new TraceAlertListDto
            {
                TodayCount = todayCount,
                UnhandledCount = unhandledCount,
                Items = items
            };
        }

        /// <summary>忽略 / 处置一条串码告警 (标记 IsRead=true)</summary>
        public bool IgnoreTraceAlert(Guid id)
        {
            var tenantId = CurrentUser.TenantId;
            // The update is scoped by tenant and message type, so an id belonging to another
            // tenant, or to a message that is not an alert, updates nothing and the method returns
            // false. Calling it again on an already handled alert still returns true while the row
            // matches.
            var affected = Orm.Update<MobileMessageEntity>()
                .Set(m => m.IsRead, true)
                .Where(m => m.TenantId == tenantId)
                .Where(m => m.Id == id)
                .Where(m => m.MessageType == "TraceAlert")
                .ExecuteAffrows();
            return affected > 0;
        }

        /// <summary>
        /// Known types get display text, any other value passes through unchanged, and null becomes
        /// empty.
        /// </summary>
        private static string MapAlertTypeText(string? type) => type switch
        {
            "Duplicate" => "重复扫码",
            "StringCode" => "疑似串码",
            "Unknown" => "未知异常",
            _ => type ?? string.Empty
        };

        /// <summary>从 Title 模式反推 AlertType</summary>
        private static string InferAlertTypeFromTitle(string? title)
        {
            // Matches the titles built in ReportTraceAlert: 重复扫码 contains 重复, and 疑似串码 contains
            // 串码. Empty titles and 未知异常 give Unknown, as does raw type text unless it happens to
            // contain one of these words.
            if (string.IsNullOrEmpty(title)) return "Unknown";
            if (title!.Contains("重复")) return "Duplicate";
            if (title!.Contains("串码")) return "StringCode";
            return "Unknown";
        }

        /// <summary>从 Title 模式反推 AlertTypeText</summary>
        private static string InferAlertTypeTextFromTitle(string? title)
        {
            // Uses the same matching as InferAlertTypeFromTitle but returns display text, so the
            // two methods must be changed together.
            if (string.IsNullOrEmpty(title)) return "未知";
            if (title!.Contains("重复")) return "重复扫码";
            if (title!.Contains("串码")) return "疑似串码";
            return "未知";
        }

        private static string BuildAlertContent(TraceAlertParam input, string userName)
        {
            // Produces plain-text segments separated by semicolons, such as 码: X; 场景: Y; 扫描人: Z.
            // The goods code and note are added only when present. Code and Context are always
            // written, and a null value leaves its label with nothing after it.
            var sb = new StringBuilder();
            sb.Append("码: ").Append(input.Code).Append("; ");
            sb.Append("场景: ").Append(input.Context).Append("; ");
            if (!string.IsNullOrEmpty(input.GoodCode))
            {
                sb.Append("商品码: ").Append(input.GoodCode).Append("; ");
            }
            sb.Append("扫描人: ").Append(userName);
            if (!string.IsNullOrWhiteSpace(input.Note))
            {
                sb.Append("; 备注: ").Append(input.Note);
            }
            return sb.ToString();
        }

        /// <summary>粗糙去除 HTML 标签, 仅用于手机端列表摘要展示</summary>
        private static string StripHtml(string html)
        {
            // A non-greedy pattern removes each span from < to the next >, and entities are left
            // unchanged. Text built by BuildAlertContent has no tags, so it passes through as it
            // is.
            if (string.IsNullOrEmpty(html)) return string.Empty;
            return Regex.Replace(html, "<.*?>", string.Empty);
        }

        #endregion

        #region ③ LS 采购补货建议 GetReorderSuggestion

        /// <summary>
        /// 采购补货建议：
        ///   1. 拉取所有在用(State=1) + 未删除的商品
        ///   2. 拉取指定窗口内每个 SKU 的销量（通过 TradeSaleMain+TradeSaleList 关联）
        ///   3. 计算 SoldInWindow / DailyAvgSales / CoverDays
        ///   4. 按 Min/Warning 阈值归类 OutOfStock / BelowMin / BelowWarning
        ///   5. 建议补货数量 = max(目标库存 − Stock, 1)，目标库存优先取 Max，否则取 max(Min, 30 天预估销量)；预算金额 = Qty × LastBuyinPrice
        /// </summary>
        public MobileReorderSuggestionDto GetReorderSuggestion(int days)
        {
            // A window under 7 days is replaced by 30, not by 7, and anything over 180 is capped
            // at 180. Example: 5 gives 30, and 200 gives 180.
            if (days < 7) days = 30;
            if (days > 180) days = 180;

            var tenantId = CurrentUser.TenantId;
            var now = DateTime.Now;
            var today = now.Date;
            // Sales count from threshold's midnight onward, so the window spans days plus 1
            // calendar dates including today, while the daily average below divides by days.
            var threshold = today.AddDays(-days);

            // ① 取所有在用+未删除商品（State=1 正常 / 在销）
            var goods = Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId && g.IsDeleted == false)
                .Where(g => (int)g.State == 1) // 1 = 在销
                .ToList(g => new
                {
                    g.GoodCode,
                    g.GoodName,
                    g.Spec,
                    g.Unit,
                    g.GoodType,
                    g.StockQuantity,
                    g.MinStockQuantity,
                    g.MaxStockQuantity,
                    g.WarningStockQuantity,
                    g.LastBuyinPrice
                });

            // TotalSku counts every on-sale item loaded, not only those that need restocking. With
            // no goods, the result returns before any sales are read.
            var totalSku = goods.Count;
            var resultDto = new MobileReorderSuggestionDto
            {
                Days = days,
                StartDate = threshold.ToString("yyyy-MM-dd"),
                EndDate = today.ToString("yyyy-MM-dd"),
                TotalSku = totalSku
            };

            if (totalSku == 0) return resultDto;

            // ② 窗口销量：先取窗口内所有销售单的 OrderNo 列表
            var saleOrders = Orm.Select<TradeSaleMainEntity>()
                .Where(s => s.TenantId == tenantId)
                .Where(s => s.OrderTime >= threshold)
                .ToList(s => new { s.OrderNo, s.OrderTime });

            // Maps each order number to its order time. Orders without a number are skipped, and a
            // repeated number keeps the time of the row read last.
            var orderMap = new Dictionary<string, DateTime>();
            foreach (var o in saleOrders)
            {
                if (string.IsNullOrEmpty(o.OrderNo)) continue;
                orderMap[o.OrderNo] = o.OrderTime;
            }

            // 逐商品累加 (GoodCode → SoldInWindow, LastSaleDate)
            var soldByCode = new Dictionary<string, int>();
            var lastSaleByCode = new Dictionary<string, DateTime>();
            if (orderMap.Count > 0)
            {
                // Detail lines are fetched only for the order numbers found in the window.
                var onoList = orderMap.Keys.ToList();
                var details = Orm.Select<TradeSaleListEntity>()
                    .Where(d => d.TenantId == tenantId)
                    .Where(d => onoList.Contains(d.OrderNo))
                    .ToList(d => new { d.OrderNo, d.GoodCode, d.Quantity });

                // Sums quantity per goods code and keeps the latest order time in which each code
                // sold. Lines with an empty goods code are ignored.
                foreach (var d in details)
                {
                    if (string.IsNullOrEmpty(d.GoodCode)) continue;
                    var qty = d.Quantity;
                    if (soldByCode.TryGetValue(d.GoodCode, out var soldPrev))
                        soldByCode[d.GoodCode] = soldPrev + qty;
                    else
                        soldByCode[d.GoodCode] = qty;

                    if (orderMap.TryGetValue(d.OrderNo ?? string.Empty, out var ot))
                    {
                        if (!lastSaleByCode.TryGetValue(d.GoodCode, out var lastTime) || ot > lastTime)
                            lastSaleByCode[d.GoodCode] = ot;
                    }
                }
            }

            // ③ 计算 & 分类补货项
            var items = new List<MobileReorderItemDto>();
            foreach (var g in goods)
            {
                var stock = g.StockQuantity;
                var minQ = g.MinStockQuantity;
                var maxQ = g.MaxStockQuantity;
                var wnQ = g.WarningStockQuantity;

                // Goods with no sales in the window get sold 0 and a default lastSale. A null
                // GoodCode looks up the empty key, which never holds sales because empty codes
                // were skipped above.
                soldByCode.TryGetValue(g.GoodCode ?? string.Empty, out var sold);
                // days is at least 7 here, so the zero branch is never reached. The average is
                // rounded to 2 places; for example, 90 sold over 30 days gives 3.00.
                var dailyAvg = days > 0 ? Math.Round((decimal)sold / days, 2) : 0m;
                lastSaleByCode.TryGetValue(g.GoodCode ?? string.Empty, out var lastSale);

                string? severity = null;
                // The first match wins. OutOfStock needs sales in the window, so zero stock with
                // no sales is not reported, and the two low-stock tiers need positive stock and a
                // positive threshold. Stock below zero matches none of them and is skipped.
                if (stock == 0 && sold > 0) severity = "OutOfStock";
                else if (stock > 0 && minQ > 0 && stock < minQ) severity = "BelowMin";
                else if (stock > 0 && wnQ > 0 && stock < wnQ) severity = "BelowWarning";

                if (severity == null) continue; // 正常 / 无历史销量 既不报

                int suggested;
                // The target stock is Max when it is set. Otherwise it is the larger of Min and 30
                // days of average sales rounded up, and if that is still 0, the larger of Warning
                // and 1.
                if (maxQ > 0)
                {
                    suggested = maxQ;
                }
                else
                {
                    var estFor30 = (int)Math.Ceiling((double)dailyAvg * 30);
                    suggested = Math.Max(minQ, estFor30);
                    if (suggested <= 0) suggested = Math.Max(wnQ, 1);
                }
                // At least 1 unit is suggested even when stock already reaches the target.
                // Example: stock 3, Max 0, Min 10 and 90 sold in 30 days give a target of max(10,
                // 90) = 90, a quantity of 87, and cover days of floor(3 / 3.00) = 1.
                var suggestedQuantity = Math.Max(1, suggested - stock);
                var suggestedAmount = Math.Round(suggestedQuantity * g.LastBuyinPrice, 2);
                // -1 marks an item with no sales in the window, where cover days cannot be
                // computed.
                var coverDays = dailyAvg > 0
                    ? (int)Math.Floor(stock / (double)dailyAvg)
                    : -1;

                items.Add(new MobileReorderItemDto
                {
                    GoodCode = g.GoodCode ?? string.Empty,
                    GoodName = g.GoodName ?? string.Empty,
                    Spec = g.Spec ?? string.Empty,
                    Unit = g.Unit ?? string.Empty,
                    CategoryName = string.IsNullOrEmpty(g.GoodType.ToChineseName()) ? "其它" : g.GoodType.ToChineseName(),
                    StockQuantity = stock,
                    MinStockQuantity = minQ,
                    MaxStockQuantity = maxQ,
                    WarningStockQuantity = wnQ,
                    SoldInWindow = sold,
                    DailyAvgSales = dailyAvg,
                    CoverDays = coverDays,
                    SuggestedQuantity = suggestedQuantity,
                    LastBuyinPrice = g.LastBuyinPrice,
                    SuggestedAmount = suggestedAmount,
                    LastSaleDate = lastSale == default ? (DateTime?)null : lastSale,
                    Severity = severity
                });
            }

            // ④ 汇总统计
            var outOfStockSku = items.Count(i => i.Severity == "OutOfStock");
            var belowMinSku = items.Count(i => i.Severity == "BelowMin");
            var belowWarningSku = items.Count(i => i.Severity == "BelowWarning");

            // These totals and SuggestedBudget are taken over every flagged item before the
            // Top-100 cut below, so they can exceed what Items shows.
            resultDto.OutOfStockSku = outOfStockSku;
            resultDto.BelowMinSku = belowMinSku;
            resultDto.BelowWarningSku = belowWarningSku;
            resultDto.NeedReorderSku = outOfStockSku + belowMinSku + belowWarningSku;
            resultDto.SuggestedBudget = Math.Round(items.Sum(x => x.SuggestedAmount), 2);

            // ⑤ 排序 + 截断 Top100（避免前端卡顿）：OutOfStock(0)/BelowMin(1)/BelowWarning(2)
            resultDto.Items = items
                .OrderBy(i => SeverityOrderKey(i.Severity))
                .ThenByDescending(i => i.DailyAvgSales)
                .ThenByDescending(i => i.SuggestedAmount)
                .Take(100)
                .ToList();

            return resultDto;
        }

        /// <summary>排序权重：缺货 < 低于最低 < 低于警戒，其它兜底排最后</summary>
        internal static int SeverityOrderKey(string? s) => s switch
        {
            "OutOfStock" => 0,
            "BelowMin" => 1,
            "BelowWarning" => 2,
            _ => 3
        };

        #endregion
    }
}
