/*
 * Builds the quality-compliance to-do items shown on the mobile dashboard for one tenant, with
 * four private methods that each append zero or more entries to a shared list. Each method queries
 * only that tenant's rows that are not soft-deleted and stamps every item with the same `now`.
 * Severity comes either from the hour of `now` or from counts and overdue days. The methods share
 * no state beyond the list they append to, so they need no particular call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Dtos.Mobile;

namespace Jalvanor.Erp.Dals
{
    public partial class MobileDashboardDal : BaseDal
    {
        /// <summary>
        /// 是否未录入温湿度 (上午/下午) → 生成 2 类待办:
        ///  - 温湿度未采集 (Info / Warning / Danger 视时段)
        ///  - 温湿度异常待处理 (Warning, 当日存在已填写处置措施的记录)
        /// GSP 飞检要点: 每日温湿度必须采集, 异常必须留存处置记录
        /// </summary>
        private void AppendTempHumidityTodos(List<MobileTodoItemDto> todos, string tenantId, DateTime now)
        {
            // Today is the half-open window [midnight, next midnight), so a record stamped exactly
            // at the next midnight belongs to tomorrow.
            var todayStart = now.Date;
            var todayEnd = todayStart.AddDays(1);

            var records = Orm.Select<GspTemperatureEntity>()
                .Where(t => t.TenantId == tenantId)
                .Where(t => t.IsDeleted == false)
                .Where(t => t.RecordDate >= todayStart && t.RecordDate < todayEnd)
                .ToList(t => new
                {
                    t.MorningTemperature, t.MorningHumidity,
                    t.AfternoonTemperature, t.AfternoonHumidity,
                    t.MorningDisposalMeasures, t.AfternoonDisposalMeasures
                });

            // One reading is enough to count a period as captured. A temperature without a
            // humidity, or the reverse, still counts, and so does a value on any of today's
            // records.
            var hasMorning = records.Any(r => r.MorningTemperature != null || r.MorningHumidity != null);
            var hasAfternoon = records.Any(r => r.AfternoonTemperature != null || r.AfternoonHumidity != null);

            // 异常记录条数 → 上午或下午填写了处置措施即视为异常
            var abnormalCount = records.Count(r =>
                !string.IsNullOrWhiteSpace(r.MorningDisposalMeasures) ||
                !string.IsNullOrWhiteSpace(r.AfternoonDisposalMeasures));

            // 1) 未采集待办
            var missing = new List<string>();
            if (!hasMorning) missing.Add("上午");
            if (!hasAfternoon) missing.Add("下午");
            // This block runs only while at least one period is missing, so the `hasAfternoon`
            // branch of the severity test never matters here. In effect the result is Info only
            // when the morning is in and it is before 14:00. A missing morning gives Warning
            // before 18:00. After that, any gap gives Danger. For example, at 15:00 with the
            // morning in and the afternoon missing, the severity is Warning.
            if (missing.Count > 0)
            {
                // 已录上午且 (14 点前或下午已录) → 提示; 否则 18 点后告警
                var severity = ((now.Hour < 14 || hasAfternoon) && hasMorning) ? "Info"
                             : now.Hour >= 18 ? "Danger"
                             : "Warning";
                todos.Add(new MobileTodoItemDto
                {
                    TodoType = "TempAlert",
                    Title = "温湿度未采集",
                    Detail = $"今日还需采集: {string.Join(" / ", missing)}",
                    Severity = severity,
                    CreatedAt = now,
                    Route = "quality/temp-humidity"
                });
            }

            // 2) 异常待处理
            if (abnormalCount > 0)
            {
                // The count is per record, not per period: one record with both morning and
                // afternoon measures counts once.
                todos.Add(new MobileTodoItemDto
                {
                    TodoType = "TempAlert",
                    Title = "温湿度异常待处理",
                    Detail = $"今日记录到 {abnormalCount} 次温湿度异常",
                    Severity = "Warning",
                    CreatedAt = now,
                    Route = "quality/temp-humidity"
                });
            }
        }

        /// <summary>
        /// 养护逾期: 设备按最近养护 + 校准周期到期 → 逾期待办
        /// </summary>
        private void AppendDueMaintenanceTodos(List<MobileTodoItemDto> todos, string tenantId, DateTime now)
        {
            var todayStart = now.Date;
            
            var devices = Orm.Select<GspDeviceEntity>()
                .Where(d => d.TenantId == tenantId)
                .Where(d => d.IsDeleted == false)
                .ToList(d => new 
                { 
                    d.Id, 
                    d.DeviceName, 
                    d.DeviceSN, 
                    d.RegistrationDate, 
                    d.CalibrationPeriod 
                });

            // With no devices there is nothing to look up, so the maintenance query is skipped.
            if (devices.Count == 0) return;

            // Device ids are turned into strings because maintenance rows store `DeviceId` as a
            // string, and the lookup below matches on that text.
            var deviceIds = devices.Select(d => d.Id.ToString()).ToList();
            
            // 取每台设备最近一条养护记录日期
            var lastMaintainByDevice = new Dictionary<string, DateTime>();
            var maintenanceRecords = Orm.Select<GspDeviceMaintenanceEntity>()
                .Where(m => m.TenantId == tenantId)
                .Where(m => m.IsDeleted == false)
                .Where(m => deviceIds.Contains(m.DeviceId))
                .Where(m => m.MaintenanceDate != null)
                .ToList(m => new { m.DeviceId, m.MaintenanceDate });

            // Only the latest maintenance date per device is kept, whatever order the rows come
            // back in.
            foreach (var rec in maintenanceRecords)
            {
                if (string.IsNullOrEmpty(rec.DeviceId) || rec.MaintenanceDate == null) continue;
                if (lastMaintainByDevice.TryGetValue(rec.DeviceId, out var prev))
                {
                    if (rec.MaintenanceDate.Value > prev) 
                        lastMaintainByDevice[rec.DeviceId] = rec.MaintenanceDate.Value;
                }
                else
                {
                    lastMaintainByDevice[rec.DeviceId] = rec.MaintenanceDate.Value;
                }
            }

            // 计算下次到期: 最近养护 + 校准周期 (无养护记录=登记日+30 天)
            var dueEntries = new List<(string DeviceId, string DeviceName, string DeviceSN, int Overdue, DateTime DueDate)>();
            
            foreach (var d in devices)
            {
                DateTime? dueDate;
                // The due date is the date part of the latest maintenance plus the day count
                // returned by `ParseCalibrationDays` for that device's period.
                if (lastMaintainByDevice.TryGetValue(d.Id.ToString(), out var lastMaintain))
                {
                    var calDays = ParseCalibrationDays(d.CalibrationPeriod);
                    dueDate = lastMaintain.Date.AddDays(calDays);
                }
                else
                {
                    // 没养护记录 → 登记日 + 30 天
                    dueDate = d.RegistrationDate != default ? d.RegistrationDate.Date.AddDays(30) : (DateTime?)null;
                }

                // Devices due after today are skipped. A device due today stays in with Overdue 0.
                if (dueDate == null || dueDate.Value.Date > todayStart) continue;
                // Example: a due date ten days before today gives Overdue 10.
                var overdue = (int)(todayStart - dueDate.Value.Date).Days;
                dueEntries.Add((d.Id.ToString(), d.DeviceName ?? string.Empty, d.DeviceSN ?? string.Empty, overdue, dueDate.Value));
            }

            // 只返回最紧急 5 条
            var top = dueEntries.OrderByDescending(x => x.Overdue).Take(5);
            foreach (var e in top)
            {
                // Overdue 0 uses the "due today" wording with the planned date. Overdue 10 uses
                // the "overdue N days" wording. Only more than 7 days overdue gives Danger;
                // anything less gives Warning.
                todos.Add(new MobileTodoItemDto
                {
                    TodoType = "MaintenanceDue",
                    Title = e.Overdue > 0 ? $"设备养护逾期: {e.DeviceName}" : $"今日待养护: {e.DeviceName}",
                    Detail = e.Overdue > 0 
                        ? $"{e.DeviceSN}, 已逾期 {e.Overdue} 天"
                        : $"{e.DeviceSN}, 计划日期 {e.DueDate:MM-dd}",
                    Severity = e.Overdue > 7 ? "Danger" : "Warning",
                    RefId = e.DeviceId,
                    RefNo = e.DeviceSN,
                    CreatedAt = now,
                    Route = "quality/device"
                });
            }
        }

        /// <summary>
        /// 养护/巡查日常项: GSP 飞检 — 每个工作日需登记 巡查养护项目记录
        /// 今日尚无任意记录 → 待办 (Info / Warning / Danger 视时段)
        /// </summary>
        private void AppendInspectionTodos(List<MobileTodoItemDto> todos, string tenantId, DateTime now)
        {
            var todayStart = now.Date;
            var todayEnd = todayStart.AddDays(1);

            var countToday = Orm.Select<GspCleaningInspectionEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false)
                .Where(r => r.InspectionDate >= todayStart && r.InspectionDate < todayEnd)
                .Count();

            // Any single inspection record today, of any kind, clears the item.
            if (countToday > 0) return;

            // Before noon gives Info, noon to 17:59 gives Warning, and from 18:00 gives Danger.
            var severity = now.Hour >= 18 ? "Danger" : now.Hour >= 12 ? "Warning" : "Info";
            todos.Add(new MobileTodoItemDto
            {
                TodoType = "InspectionPending",
                Title = "今日巡查养护未登记",
                Detail = "环境 / 门窗 / 设备 / 货柜 / 商品 / 冷藏柜 日常巡查",
                Severity = severity,
                CreatedAt = now,
                Route = "quality/inspection-record"
            });
        }

        /// <summary>
        /// 待审首营申请(必审项): 首营申请未审核 → 待办 (最近 20 条内计数)
        /// GSP 飞检要点: 首营资料审核记录 — 新商品/新供应商必须先完成 首营申请 → 审核 → 留存
        /// </summary>
        private void AppendFirstApvTodos(List<MobileTodoItemDto> todos, string tenantId, DateTime now)
        {
            // Only the 20 newest unapproved applications by `OrderTime` are read, so older pending
            // ones never affect the count.
            var pending = Orm.Select<GoodsFirstApvtableEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false)
                .Where(r => r.IsQualityAuditSuccess == false)
                .OrderByDescending(r => r.OrderTime)
                .Take(20)
                .ToList(r => new { r.Id, r.OrderNo, r.OrderTime, r.GoodCode, r.SupplierId, r.QualityView });

            // Rejected rows are dropped after the limit of 20, so the reported count is at most
            // 20. For example, 20 fetched with 3 marked as rejected gives 17, even when more
            // unapproved rows exist.
            var count = 0;
            foreach (var p in pending)
            {
                // A null or blank `QualityView` is still counted. Only text that starts with the
                // rejection marker is skipped.
                if (!string.IsNullOrWhiteSpace(p.QualityView) && p.QualityView.StartsWith("驳回")) continue; // 上一批已驳回, 待补录不重复告警
                count++;
            }

            if (count == 0) return;

            // A single summary item is added instead of one per application. It is a Warning from
            // 5 pending upward and Info below that.
            todos.Add(new MobileTodoItemDto
            {
                TodoType = "FirstApvPending",
                Title = $"待审首营资料 {count} 条",
                Detail = "GSP 飞检要点: 新商品 / 新供应商须先完成首营资质审核",
                Severity = count >= 5 ? "Warning" : "Info",
                CreatedAt = now,
                Route = "quality/first-apv"
            });
        }
    }
}
