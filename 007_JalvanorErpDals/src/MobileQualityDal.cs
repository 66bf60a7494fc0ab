/*
 * Provides the mobile client's quality-record features for the current tenant: temperature and
 * humidity checks, devices and their maintenance, cleaning inspections, bucket clearing and
 * filling, first-approval audits, body checks, training, and unqualified receiving inspections.
 * Each public method reads CurrentUser.TenantId and adds it to its queries and updates. Most reads
 * also skip soft-deleted rows. List readers fetch one page with the ORM, collect the distinct ids
 * on that page, and resolve them to names through batched lookup helpers, so there is one query
 * per kind of name rather than one per row. Save methods load and update a row when param.Id
 * parses as a Guid, and insert a new one otherwise. Delete methods only flag the row as deleted.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Mobile;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// Gets database access through the static BaseDal.Orm. The only instance state is the injected
    /// current user, which every method reads to scope its work.
    /// </summary>
    public class MobileQualityDal : BaseDal
    {
        /// <summary>
        /// Supplies TenantId, which scopes queries and updates. It also supplies Id and UserName,
        /// which saves stamp onto records as recorder, operator, inspector, maintenance person or
        /// auditor.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public MobileQualityDal(ICurrentUser currentUser)
        {
            // Failing here on a null user lets every later CurrentUser.TenantId read go without
            // its own null check.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        public List<MobileTempHumidityListItemDto> GetTempHumidityList(DateTime? date, int limit = 50)
        {
            // The tenant id is copied into a local before the query lambdas use it, so the ORM
            // sees a plain captured value rather than a property chain on CurrentUser.
            string tenantId = CurrentUser.TenantId;

            // Both branches build a half-open one-day window [midnight, next midnight). Only the
            // source day differs: the given date's day, or today on the local clock. For example,
            // a date of 15:30 on some day becomes a window from 00:00 of that day to 00:00 of the
            // next.
            DateTime start, end;
            if (date.HasValue)
            {
                start = date.Value.Date;
                end = start.AddDays(1);
            }
            else
            {
                start = DateTime.Now.Date;
                end = start.AddDays(1);
            }

            // Sorting by RecordDate, newest first, comes before Take, so the page holds the latest
            // readings of the day. A limit of zero or below is raised to 1 by Math.Max, so the
            // list never asks for an empty page.
            var rows = BaseDal.Orm.Select<GspTemperatureEntity>()
                .Where(t => t.TenantId == tenantId)
                .Where(t => t.IsDeleted == false)
                .Where(t => t.RecordDate >= start && t.RecordDate < end)
                .OrderByDescending(t => t.RecordDate)
                .Take(Math.Max(1, limit))
                .ToList();

            // 解析记录人姓名
            var recorderIds = rows
                .Select(r => r.RecorderId)
                .Where(id => !string.IsNullOrEmpty(id))
                .Distinct()
                .ToList();
            // Resolves recorder ids in one batch. Guid strings that match a user map to that
            // user's name, any other non-empty string maps to itself, and Guid strings with no
            // matching user get no entry.
            var recorderMap = LoadUserNameMap(recorderIds);

            // Each row becomes one list item that shows a single time slot. FillListItem decides
            // which slot, and the afternoon slot wins when a row holds both.
            return rows.Select(r => ToListItem(r, recorderMap)).ToList();
        }

        public MobileTempHumidityDetailDto GetTempHumidityById(Guid id)
        {
            // Returns null when the id is unknown, belongs to another tenant, or is soft-deleted.
            // All three cases look the same to the caller.
            string tenantId = CurrentUser.TenantId;

            var entity = BaseDal.Orm.Select<GspTemperatureEntity>()
                .Where(t => t.TenantId == tenantId)
                .Where(t => t.IsDeleted == false)
                .Where(t => t.Id == id)
                .ToOne();
            if (entity == null)
            {
                return null;
            }

            // RecorderId may be null or empty here. LoadUserNameMap drops such entries and returns
            // an empty map, and the recorder name then stays at the DTO default.
            var recorderMap = LoadUserNameMap(new List<string> { entity.RecorderId });

            var dto = new MobileTempHumidityDetailDto();
            // The detail DTO is passed where a list-item DTO is expected, so the slot selection
            // and value mapping are shared with the list. Only the detail-only fields are added
            // below.
            FillListItem(dto, entity, recorderMap);
            dto.EnvironmentCondition = entity.EnvironmentCondition ?? string.Empty;
            dto.CreationTime = entity.CreationTime;
            dto.CreatorName = entity.CreatorName ?? string.Empty;
            // The raw RecorderId is exposed next to the resolved name, so a client can see which
            // stored id the name came from.
            dto.RecorderId = entity.RecorderId ?? string.Empty;
            return dto;
        }

        /// <summary>
        /// 新增 / 编辑单次记录。
        /// TimeSlot：未传时，编辑时按已有上午/下午温度推断，否则按 RecordedAt 的小时数自动推断 (&lt;13 -> Morning, &gt;=13 -> Afternoon)。
        /// </summary>
        public Guid SaveTempHumidity(MobileTempHumiditySaveParam param)
        {
            // A null param fails before any tenant or database access.
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }
            string tenantId = CurrentUser.TenantId;

            GspTemperatureEntity entity;
            string slot;

            // Takes the edit path only when Id is non-empty and parses as a Guid. An unparsable Id
            // such as "abc" is treated as new, and the record is inserted under a freshly
            // generated Guid rather than the given text.
            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out var existingId))
            {
                entity = BaseDal.Orm.Select<GspTemperatureEntity>()
                    .Where(t => t.TenantId == tenantId)
                    .Where(t => t.IsDeleted == false)
                    .Where(t => t.Id == existingId)
                    .ToOne();
                if (entity == null)
                {
                    // An edit whose id is missing, soft-deleted or in another tenant fails here,
                    // before any field is changed.
                    throw new Exception("待修改的温湿度记录不存在");
                }
                // On edit, slot selection runs in this order: an explicit TimeSlot; then Morning
                // if the stored row already has a morning temperature; then Afternoon if it has an
                // afternoon temperature; then the hour rule. For example, editing a row that holds
                // morning data without a TimeSlot stays Morning even if RecordedAt is 15:00.
                slot = !string.IsNullOrWhiteSpace(param.TimeSlot)
                    ? param.TimeSlot
                    : (entity.MorningTemperature.HasValue ? "Morning"
                        : (entity.AfternoonTemperature.HasValue ? "Afternoon"
                            : (param.RecordedAt.Hour < 13 ? "Morning" : "Afternoon")));
            }
            else
            {
                // A new row gets its Guid and tenant here. Every other column is filled from param
                // below, or left at its default.
                entity = new GspTemperatureEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId
                };
                // New records with no TimeSlot use the hour of RecordedAt: 12:59 gives Morning and
                // 13:00 gives Afternoon.
                slot = !string.IsNullOrWhiteSpace(param.TimeSlot)
                    ? param.TimeSlot
                    : (param.RecordedAt.Hour < 13 ? "Morning" : "Afternoon");
            }

            // Only a case-insensitive "Morning" selects the morning columns. Any other TimeSlot
            // text, including "Afternoon" or an unexpected value, writes the afternoon columns.
            bool isMorning = slot.Equals("Morning", StringComparison.OrdinalIgnoreCase);

            // RecordDate is overwritten with RecordedAt on every save. The list and today summary
            // both filter on RecordDate, so editing the time can move a record into a different
            // day's window.
            entity.RecordDate = param.RecordedAt;
            entity.StorageArea = param.StorageArea ?? string.Empty;
            entity.EnvironmentCondition = param.EnvironmentCondition ?? string.Empty;
            entity.Remark = param.Remark ?? string.Empty;
            // The recorder becomes the user making this save, not the original author. It is
            // stored as an id string, or empty when CurrentUser.Id is null, beside the user's name.
            entity.RecorderId = CurrentUser.Id?.ToString() ?? string.Empty;
            entity.RecorderName = CurrentUser.UserName;

            // 按时段填充对应字段：上午 或 下午 温湿度
            if (isMorning)
            {
                // Only the chosen slot's columns are written. On an existing row, the other slot's
                // values stay as they were, so a single row can carry both a morning and an
                // afternoon reading.
                entity.MorningCheckTime = param.RecordedAt;
                entity.MorningTemperature = param.Temperature;
                entity.MorningHumidity = param.Humidity;
                entity.MorningAfterTemperature = param.AfterTemperature;
                entity.MorningAfterHumidity = param.AfterHumidity;
                // When IsAbnormal is false, any disposal text is cleared. The summary and list
                // derive "abnormal" solely from non-blank disposal text, so this flag is what
                // those counts follow.
                entity.MorningDisposalMeasures = param.IsAbnormal
                    ? (param.DisposalMeasures ?? string.Empty)
                    : string.Empty;
            }
            else
            {
                entity.AfternoonCheckTime = param.RecordedAt;
                entity.AfternoonTemperature = param.Temperature;
                entity.AfternoonHumidity = param.Humidity;
                entity.AfternoonAfterTemperature = param.AfterTemperature;
                entity.AfternoonAfterHumidity = param.AfterHumidity;
                entity.AfternoonDisposalMeasures = param.IsAbnormal
                    ? (param.DisposalMeasures ?? string.Empty)
                    : string.Empty;
            }

            // The update-or-insert choice depends on whether param.Id is a non-empty Guid.
            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out _))
            {
                // Writes the entity loaded earlier with this save's changes applied, so columns
                // this method did not touch keep their loaded values.
                BaseDal.Orm.Update<GspTemperatureEntity>().SetSource(entity).ExecuteAffrows();
            }
            else
            {
                BaseDal.Orm.Insert(entity).ExecuteAffrows();
            }

            // Both paths return the row's Guid: the existing one on edit, the generated one on
            // insert.
            return entity.Id;
        }

        public bool DeleteTempHumidity(Guid id)
        {
            string tenantId = CurrentUser.TenantId;
            // Soft delete: the row stays in the table with IsDeleted set and a fresh
            // LastModificationTime, and every reader here hides it through its IsDeleted filter.
            // Returns false when no row with this id exists in the tenant.
            int n = BaseDal.Orm.Update<GspTemperatureEntity>()
                .Set(t => t.IsDeleted, true)
                .Set(t => t.LastModificationTime, DateTime.Now)
                .Where(t => t.TenantId == tenantId)
                .Where(t => t.Id == id)
                .ExecuteAffrows();
            return n > 0;
        }

        public MobileTempHumidityTodaySummaryDto GetTempHumidityTodaySummary()
        {
            string tenantId = CurrentUser.TenantId;
            // "Today" is the local-clock day, the same window that GetTempHumidityList uses when
            // given no date.
            var todayStart = DateTime.Now.Date;
            var tomorrowStart = todayStart.AddDays(1);

            var todayRecords = BaseDal.Orm.Select<GspTemperatureEntity>()
                .Where(t => t.TenantId == tenantId)
                .Where(t => t.IsDeleted == false)
                .Where(t => t.RecordDate >= todayStart && t.RecordDate < tomorrowStart)
                .ToList();

            // A slot counts as done if any of today's rows has either a temperature or a humidity
            // value for it.
            bool hasMorning = todayRecords.Any(r => r.MorningTemperature.HasValue || r.MorningHumidity.HasValue);
            bool hasAfternoon = todayRecords.Any(r => r.AfternoonTemperature.HasValue || r.AfternoonHumidity.HasValue);

            // Counts slots, not rows. Three rows that all hold only morning data give
            // RecordedCount 1 against the fixed PlannedCount of 2.
            int done = (hasMorning ? 1 : 0) + (hasAfternoon ? 1 : 0);

            // Counts rows with disposal text in either slot. A row with disposal text in both
            // slots still counts once.
            int abnormal = todayRecords.Count(r =>
                !string.IsNullOrWhiteSpace(r.MorningDisposalMeasures) ||
                !string.IsNullOrWhiteSpace(r.AfternoonDisposalMeasures));

            // Lists the missing slots joined by " / ". When both slots are done the result is an
            // empty string, and when neither is done it is "上午 / 下午".
            var pending = new List<string>();
            if (!hasMorning) pending.Add("上午");
            if (!hasAfternoon) pending.Add("下午");

            return new MobileTempHumidityTodaySummaryDto
            {
                PlannedCount = 2,
                RecordedCount = done,
                MorningDone = hasMorning,
                AfternoonDone = hasAfternoon,
                AbnormalCount = abnormal,
                PendingSlots = string.Join(" / ", pending),
            };
        }

        /// <summary>
        /// Allocates a plain list-item DTO and fills it through the same routine the detail view
        /// uses.
        /// </summary>
        private static MobileTempHumidityListItemDto ToListItem(GspTemperatureEntity r, Dictionary<string, string> recorderMap)
        {
            var dto = new MobileTempHumidityListItemDto();
            FillListItem(dto, r, recorderMap);
            return dto;
        }

        /// <summary>
        /// Writes a single slot's values into the DTO, because the mobile list shows one reading
        /// per row even though a row may hold two.
        /// </summary>
        private static void FillListItem(MobileTempHumidityListItemDto dto, GspTemperatureEntity r, Dictionary<string, string> recorderMap)
        {
            // 根据哪个时段有值推断本条记录对应时段
            bool hasAfternoon = r.AfternoonTemperature.HasValue || r.AfternoonHumidity.HasValue;
            bool hasMorning = r.MorningTemperature.HasValue || r.MorningHumidity.HasValue;
            // The afternoon slot is chosen whenever it has temperature or humidity. Otherwise
            // Morning is used, including for rows that hold no readings at all. A row holding both
            // readings therefore shows only its afternoon values.
            string slot = hasAfternoon ? "Afternoon" : (hasMorning ? "Morning" : "Morning");

            dto.Id = r.Id.ToString();
            dto.StorageArea = r.StorageArea ?? string.Empty;
            dto.TimeSlot = slot;
            if (slot == "Afternoon")
            {
                // A check time left at default(DateTime) falls back to RecordDate, so the item
                // always carries a meaningful timestamp.
                dto.RecordedAt = r.AfternoonCheckTime == default(DateTime) ? r.RecordDate : r.AfternoonCheckTime;
                dto.Temperature = r.AfternoonTemperature;
                dto.Humidity = r.AfternoonHumidity;
                dto.AfterTemperature = r.AfternoonAfterTemperature;
                dto.AfterHumidity = r.AfternoonAfterHumidity;
                dto.DisposalMeasures = r.AfternoonDisposalMeasures ?? string.Empty;
                // IsAbnormal is rebuilt from the stored disposal text, which matches
                // SaveTempHumidity's rule of keeping disposal text only for abnormal readings.
                dto.IsAbnormal = !string.IsNullOrWhiteSpace(r.AfternoonDisposalMeasures);
            }
            else
            {
                dto.RecordedAt = r.MorningCheckTime == default(DateTime) ? r.RecordDate : r.MorningCheckTime;
                dto.Temperature = r.MorningTemperature;
                dto.Humidity = r.MorningHumidity;
                dto.AfterTemperature = r.MorningAfterTemperature;
                dto.AfterHumidity = r.MorningAfterHumidity;
                dto.DisposalMeasures = r.MorningDisposalMeasures ?? string.Empty;
                dto.IsAbnormal = !string.IsNullOrWhiteSpace(r.MorningDisposalMeasures);
            }
            dto.Remark = r.Remark ?? string.Empty;
            // Takes the name from the batch map keyed by RecorderId. The RecorderName column
            // stored at save time is not read, so an unresolved id leaves the DTO's default name.
            if (!string.IsNullOrEmpty(r.RecorderId) && recorderMap.TryGetValue(r.RecorderId, out var nm))
            {
                dto.RecorderName = nm;
            }
        }

        /// <summary>
        /// 通过 RecorderId (Guid 字符串) 反查真实姓名。
        /// 如果有些记录的 RecorderId 已直接保存为姓名，
        /// 未匹配到用户主表时直接回退为自身字符串，确保详情页/列表能显示真实姓名。
        /// </summary>
        private Dictionary<string, string> LoadUserNameMap(List<string> userIds)
        {
            // Result keys are the caller's id strings, and values are display names. Empty or null
            // input returns an empty map without querying.
            var map = new Dictionary<string, string>();
            if (userIds == null || userIds.Count == 0)
            {
                return map;
            }
            // Duplicates and empty entries are removed first, so callers may pass raw lists that
            // contain nulls.
            var filtered = userIds.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            if (filtered.Count == 0)
            {
                return map;
            }

            // 只对真正能转 Guid 的做数据库查询，其余直接保留原字符串
            var guids = new List<string>();
            // Splits the ids. Guid-shaped strings are looked up in the user table, and every other
            // string maps to itself without a query.
            foreach (var id in filtered)
            {
                if (Guid.TryParse(id, out _))
                {
                    guids.Add(id);
                }
                else
                {
                    // 已经是姓名，直接放入 map
                    if (!map.ContainsKey(id))
                    {
                        map[id] = id;
                    }
                }
            }

            if (guids.Count > 0)
            {
                // One query fetches the id and user name for all Guid strings at once. The lookup
                // compares the stored id's string form with the input strings and has no tenant
                // condition.
                var list = BaseDal.Orm.Select<UserAccountEntity>()
                    .Where(u => guids.Contains(u.Id.ToString()))
                    .ToList(u => new { u.Id, u.UserName });
                foreach (var u in list)
                {
                    var key = u.Id.ToString();
                    // Existing entries are never overwritten, and a null user name becomes an
                    // empty string.
                    if (!map.ContainsKey(key))
                    {
                        map[key] = u.UserName ?? string.Empty;
                    }
                }
            }

            return map;
        }

        // ==================== 设备管理 ====================

        public List<MobileDeviceListItemDto> GetDeviceList(string keyword = null, int limit = 100)
        {
            // Pages the tenant's non-deleted devices newest-first by CreationTime, then adds last
            // and next maintenance dates and the responsible person's name. The added fields come
            // from batched lookups over the page.
            string tenantId = CurrentUser.TenantId;
            var query = BaseDal.Orm.Select<GspDeviceEntity>()
                .Where(d => d.TenantId == tenantId)
                .Where(d => d.IsDeleted == false);
            // A non-blank keyword matches as a substring of DeviceName, DeviceSN or DeviceModel. A
            // blank keyword leaves the list unfiltered.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(d => d.DeviceName.Contains(keyword)
                                      || d.DeviceSN.Contains(keyword)
                                      || d.DeviceModel.Contains(keyword));
            }
            var rows = query.OrderByDescending(d => d.CreationTime)
                .Take(Math.Max(1, limit))
                .ToList();

            // 取本次列表涉及设备的最近一次维护，用于计算下次维护日期
            var deviceIds = rows.Select(d => d.Id.ToString()).ToList();
            // The last-maintenance map is keyed by the device Guid's string form, the same form
            // FillDeviceListItem and ComputeNextMaintenanceDate use to look it up.
            var lastMap = LoadLastMaintenanceMap(deviceIds);

            // 取本次列表涉及设备负责人的真实姓名
            var personIds = rows.Select(d => d.ResponsiblePersonId)
                .Where(id => !string.IsNullOrEmpty(id))
                .Distinct()
                .ToList();
            // Responsible-person ids that are not Guids show as themselves, following
            // LoadUserNameMap's rules.
            var responsibleMap = LoadUserNameMap(personIds);

            return rows.Select(d => BuildDeviceListItem(d, lastMap, responsibleMap)).ToList();
        }

        public MobileDeviceDetailDto GetDeviceDetail(Guid id)
        {
            string tenantId = CurrentUser.TenantId;
            // ToOne returns a single entity or null, despite the local's name.
            var rows = BaseDal.Orm.Select<GspDeviceEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.Id == id)
                .ToOne();

            var entity = rows;
            if (entity == null)
            {
                return null;
            }

            var deviceIds = new List<string> { id.ToString() };
            // Reuses the list helpers with one-element inputs, so the detail's status and next
            // date are computed exactly as in the list.
            var lastMap = LoadLastMaintenanceMap(deviceIds);
            // A null ResponsiblePersonId is filtered out inside LoadUserNameMap, which then
            // returns an empty map.
            var personMap = LoadUserNameMap(new List<string> { entity.ResponsiblePersonId });
            var dto = new MobileDeviceDetailDto();
            FillDeviceListItem(dto, entity, lastMap, personMap);
            dto.RegistrationDate = entity.RegistrationDate;
            dto.FactoryDate = entity.FactoryDate;
            dto.PurchaseDate = entity.PurchaseDate;
            dto.Remark = entity.Remark ?? string.Empty;
            // Embeds at most the 20 newest maintenance records of this device, across all months.
            dto.MaintenanceHistory = GetMaintenanceListInternal(id.ToString(), null, 20);
            return dto;
        }

        // ==================== 维护记录 ====================

        public List<MobileDeviceMaintenanceItemDto> GetMaintenanceList(string deviceId, string month, int limit = 50)
        {
            // Public entry point. The shared implementation also serves GetDeviceDetail.
            return GetMaintenanceListInternal(deviceId, month, limit);
        }

        private List<MobileDeviceMaintenanceItemDto> GetMaintenanceListInternal(string deviceId, string month, int limit)
        {
            // A blank deviceId lists maintenance for all devices of the tenant. Otherwise it must
            // equal the stored DeviceId string exactly.
            string tenantId = CurrentUser.TenantId;
            var query = BaseDal.Orm.Select<GspDeviceMaintenanceEntity>()
                .Where(m => m.TenantId == tenantId)
                .Where(m => m.IsDeleted == false);
            if (!string.IsNullOrWhiteSpace(deviceId))
            {
                query = query.Where(m => m.DeviceId == deviceId);
            }
            // month is expected as a year-month string; "-01" is appended and parsed with
            // DateTime.TryParse under the current culture. Text that does not parse adds no month
            // filter, and the query is not rejected.
            if (!string.IsNullOrWhiteSpace(month)
                && DateTime.TryParse(month + "-01", out var monthStart))
            {
                // The window is half-open, from the first of the month to the first of the next
                // month, so the last day of the month is included whole.
                var monthEnd = monthStart.AddMonths(1);
                query = query.Where(m => m.MaintenanceDate >= monthStart && m.MaintenanceDate < monthEnd);
            }
            // Newest maintenance first. The limit is raised to at least 1, as in the other lists.
            var rows = query.OrderByDescending(m => m.MaintenanceDate)
                .Take(Math.Max(1, limit))
                .ToList();

            // 设备名称 / 维护人姓名 一次性回查，避免 N+1
            var deviceIds = rows.Select(r => r.DeviceId).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            // Maps each device Guid string to its name and serial number, so the client can show
            // names for the maintenance rows.
            var deviceMap = LoadDeviceInfoMap(deviceIds); // Id -> (Name, SN)

            var personIds = rows.Select(r => r.MaintenancePersonId).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            var personMap = LoadUserNameMap(personIds);   // Id -> Name

            return rows.Select(r =>
            {
                // A missing device leaves di as the default tuple with null Name and SN, which the
                // initializer below turns into empty strings.
                deviceMap.TryGetValue(r.DeviceId ?? string.Empty, out var di);
                return new MobileDeviceMaintenanceItemDto
                {
                    Id = r.Id.ToString(),
                    DeviceId = r.DeviceId ?? string.Empty,
                    DeviceName = di.Name ?? string.Empty,
                    DeviceSN = di.SN ?? string.Empty,
                    MaintenanceDate = r.MaintenanceDate,
                    MaintenancePersonName = personMap.TryGetValue(r.MaintenancePersonId ?? string.Empty, out var pn) ? pn : string.Empty,
                    MaintenanceContent = r.MaintenanceContent ?? string.Empty,
                    FoundProblems = r.FoundProblems ?? string.Empty,
                    DisposalMeasures = r.DisposalMeasures ?? string.Empty,
                    Remark = r.Remark ?? string.Empty
                };
            }).ToList();
        }

        public Guid SaveMaintenance(MobileDeviceMaintenanceSaveParam param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }
            // DeviceId only has to be non-blank. Nothing here checks that it names an existing
            // device.
            if (string.IsNullOrWhiteSpace(param.DeviceId))
            {
                throw new ArgumentException("设备 Id 不能为空");
            }
            string tenantId = CurrentUser.TenantId;

            // Always inserts a new record; there is no edit path. A default MaintenanceDate
            // becomes the current time, and the maintenance person is always the current user.
            var entity = new GspDeviceMaintenanceEntity
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                DeviceId = param.DeviceId,
                MaintenanceDate = param.MaintenanceDate == default(DateTime) ? DateTime.Now : param.MaintenanceDate,
                MaintenancePersonId = CurrentUser.Id?.ToString() ?? string.Empty,
                MaintenanceContent = param.MaintenanceContent ?? string.Empty,
                FoundProblems = param.FoundProblems ?? string.Empty,
                DisposalMeasures = param.DisposalMeasures ?? string.Empty,
                Remark = param.Remark ?? string.Empty,
            };

            // After this insert, LoadLastMaintenanceMap sees the new date, which moves the
            // device's next due date on the next read.
            BaseDal.Orm.Insert(entity).ExecuteAffrows();
            return entity.Id;
        }

        /// <summary>
        /// 列出所有"到期"设备：逐设备计算下次维护日期，
        /// 若下次维护日期不晚于今天则纳入返回。
        /// 按逾期天数降序排序。
        /// </summary>
        public List<MobileDeviceDueMaintenanceItemDto> GetDueMaintenance()
        {
            string tenantId = CurrentUser.TenantId;
            // Compares whole days on the local clock. Times of day are dropped from both sides
            // below.
            var today = DateTime.Now.Date;

            // Loads every non-deleted device of the tenant with no page limit, because due status
            // can only be known after computing each device's next date.
            var devices = BaseDal.Orm.Select<GspDeviceEntity>()
                .Where(d => d.TenantId == tenantId)
                .Where(d => d.IsDeleted == false)
                .ToList();

            var ids = devices.Select(d => d.Id.ToString()).ToList();
            var lastMap = LoadLastMaintenanceMap(ids);

            var result = new List<MobileDeviceDueMaintenanceItemDto>();
            foreach (var d in devices)
            {
                // A null date means the device has no maintenance and no registration date. Such a
                // device cannot be scheduled and is left out.
                var nextDate = ComputeNextMaintenanceDate(d, lastMap);
                if (!nextDate.HasValue)
                {
                    continue;
                }
                // 已到期 / 已逾期 设备这里全部列出，让小程序端自行决定 tab 显示
                if (nextDate.Value.Date > today)
                {
                    continue;
                }
                // Whole days past the due date. A next date three days ago gives 3 and "Overdue",
                // and a next date of today gives 0 and "DueToday".
                int overdueDays = (today - nextDate.Value.Date).Days;
                result.Add(new MobileDeviceDueMaintenanceItemDto
                {
                    DeviceId = d.Id.ToString(),
                    DeviceName = d.DeviceName ?? string.Empty,
                    DeviceSN = d.DeviceSN ?? string.Empty,
                    OverdueDays = overdueDays,
                    NextMaintenanceDate = nextDate,
                    MaintenanceStatus = overdueDays > 0 ? "Overdue" : "DueToday"
                });
            }

            // Most overdue first. LINQ's OrderByDescending is stable, so ties keep the order in
            // which the devices were loaded.
            return result.OrderByDescending(x => x.OverdueDays).ToList();
        }

        /// <summary>
        /// 把数据库实体转成前端需要的列表 DTO，附加实时计算出来的维护字段
        /// </summary>
        private static MobileDeviceListItemDto BuildDeviceListItem(
            GspDeviceEntity d,
            Dictionary<string, DateTime> lastMap,
            Dictionary<string, string> responsibleMap)
        {
            // Shares FillDeviceListItem with the detail view so both compute identical maintenance
            // fields.
            var dto = new MobileDeviceListItemDto();
            FillDeviceListItem(dto, d, lastMap, responsibleMap);
            return dto;
        }

        private static void FillDeviceListItem(
            MobileDeviceListItemDto dto,
            GspDeviceEntity d,
            Dictionary<string, DateTime> lastMap,
            Dictionary<string, string> responsibleMap)
        {
            // Text columns are coalesced to empty strings so the client never receives nulls for
            // them.
            dto.Id = d.Id.ToString();
            dto.DeviceName = d.DeviceName ?? string.Empty;
            dto.DeviceSN = d.DeviceSN ?? string.Empty;
            dto.DeviceModel = d.DeviceModel ?? string.Empty;
            dto.Factory = d.Factory ?? string.Empty;
            dto.UsageDepartment = d.UsageDepartment ?? string.Empty;
            dto.DeviceStatus = d.DeviceStatus ?? string.Empty;
            dto.CalibrationPeriod = d.CalibrationPeriod ?? string.Empty;
            dto.StoragePlace = d.StoragePlace ?? string.Empty;
            // 负责人姓名解析
            if (!string.IsNullOrEmpty(d.ResponsiblePersonId)
                && responsibleMap.TryGetValue(d.ResponsiblePersonId, out var personName))
            {
                dto.ResponsiblePersonName = personName;
            }
            // LastMaintenanceDate is set only when a maintenance record exists. Otherwise it keeps
            // the DTO default.
            if (lastMap.TryGetValue(d.Id.ToString(), out var last))
            {
                dto.LastMaintenanceDate = last;
            }
            // Computed with the same map and the same rules that GetDueMaintenance uses, so the
            // list and the due list agree.
            var nextDate = ComputeNextMaintenanceDate(d, lastMap);
            dto.NextMaintenanceDate = nextDate;
            if (nextDate.HasValue)
            {
                // Days from today to the next date on the local clock. For example, 7 days ahead
                // gives "DueSoon", 8 gives "Normal", and -1 gives "Overdue".
                int days = (nextDate.Value.Date - DateTime.Now.Date).Days;
                dto.DaysToNextMaintenance = days;
                // 状态：<0 已逾期 / 0~7 即将到期 / 其他 正常
                dto.MaintenanceStatus = days < 0 ? "Overdue"
                    : (days <= 7 ? "DueSoon" : "Normal");
            }
            else
            {
                // Reached only when no next date could be computed, meaning no maintenance and no
                // registration date. A never-maintained device that has a registration date gets a
                // date-based status instead.
                dto.MaintenanceStatus = "NeverMaintained";
            }
        }

        /// <summary>
        /// 计算下次维护日期：
        ///   1) 如果从未有过维护记录 → 设备登记日期 + 30 天
        ///   2) 存在最近一次维护 → 最近维护日期 + CalibrationPeriod 字符串解析出的周期天数
        /// </summary>
        private static DateTime? ComputeNextMaintenanceDate(
            GspDeviceEntity d,
            Dictionary<string, DateTime> lastMap)
        {
            // With no maintenance recorded, the next date is based on the registration date. With
            // maintenance recorded, it is based on the latest maintenance date plus the parsed
            // period.
            if (!lastMap.TryGetValue(d.Id.ToString(), out var lastDate))
            {
                // 从未维护过：以设备登记日期作为基准 + 1 个月作为首次维护窗口
                if (d.RegistrationDate == default(DateTime))
                {
                    return null;
                }
                // Adds a fixed 30 days rather than a calendar month, on the date part of
                // RegistrationDate.
                return d.RegistrationDate.Date.AddDays(30);
            }

            // CalibrationPeriod 解析：取首段数字（无数字按 1），按 年 / 季 / 月 / 周 / 天 换算天数，其余按月
            var s = (d.CalibrationPeriod ?? string.Empty).Trim();
            // An empty or whitespace CalibrationPeriod keeps this 30-day default.
            int addDays = 30;
            if (!string.IsNullOrEmpty(s))
            {
                // Reads the first run of digits and stops at the first non-digit after it. Leading
                // non-digits are skipped. For example, "每3个月" gives n = 3, and the month rule then
                // yields 90 days.
                int n = 0;
                foreach (char ch in s)
                {
                    if (char.IsDigit(ch))
                    {
                        // char.IsDigit accepts any Unicode decimal digit, and GetNumericValue
                        // returns its value, so full-width digits parse the same as ASCII ones.
                        n = n * 10 + (int)char.GetNumericValue(ch);
                    }
                    else if (n > 0)
                    {
                        break;
                    }
                }
                // Text with no digits counts as one unit. "半年" alone gives 1 * 365 / 2 = 182 by
                // integer division.
                if (n <= 0) n = 1;
                // Units are checked in this order: half year, year, quarter, month, week, day. A
                // string with several unit words uses the first match. Examples: "2年" gives 730
                // days, "半年" gives 182, "1季" gives 90, "3周" gives 21, "15天" gives 15, and "6"
                // with no unit gives 180.
                if (s.Contains("半年"))
                {
                    addDays = n * 365 / 2;
                }
                else if (s.Contains("年") || s.ToLowerInvariant().Contains("year"))
                {
                    addDays = n * 365;
                }
                else if (s.Contains("季"))
                {
                    addDays = n * 90;
                }
                else if (s.Contains("月") || s.ToLowerInvariant().Contains("month"))
                {
                    addDays = n * 30;
                }
                else if (s.Contains("周") || s.ToLowerInvariant().Contains("week"))
                {
                    addDays = n * 7;
                }
                else if (s.Contains("天") || s.Contains("日") || s.ToLowerInvariant().Contains("day"))
                {
                    addDays = n;
                }
                else
                {
                    // 纯数字默认理解为月
                    addDays = n * 30;
                }
            }
            // Added to the date part of the latest maintenance, so the time of day of that
            // maintenance does not shift the result.
            return lastDate.Date.AddDays(addDays);
        }

        /// <summary>
        /// 从 GoodsBaseinfoEntity 里把药材名称查出来
        /// </summary>
        private Dictionary<string, string> LoadGoodsNameMap(List<string> goodCodes)
        {
            // Maps goods code to goods name within the tenant. Empty input or input with only
            // empty codes returns an empty map without querying.
            var map = new Dictionary<string, string>();
            if (goodCodes == null || goodCodes.Count == 0)
            {
                return map;
            }
            var filtered = goodCodes.Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            if (filtered.Count == 0) return map;
            string tenantId = CurrentUser.TenantId;
            // One query for all codes on the page. Codes with no goods row get no entry, and
            // callers then show an empty name.
            var list = BaseDal.Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == tenantId)
                .Where(g => filtered.Contains(g.GoodCode))
                .ToList(g => new { g.GoodCode, g.GoodName });
            foreach (var g in list)
            {
                // When several goods rows share a code, the first one returned wins.
                if (!string.IsNullOrEmpty(g.GoodCode) && !map.ContainsKey(g.GoodCode))
                {
                    map[g.GoodCode] = g.GoodName ?? string.Empty;
                }
            }
            return map;
        }

        /// <summary>
        /// 加载设备最近一次维护日（取最大维护日期）
        /// </summary>
        private Dictionary<string, DateTime> LoadLastMaintenanceMap(List<string> deviceIds)
        {
            // Maps device Guid string to that device's latest maintenance date. Devices with no
            // maintenance are absent, and ComputeNextMaintenanceDate treats absence as "never
            // maintained".
            var map = new Dictionary<string, DateTime>();
            if (deviceIds == null || deviceIds.Count == 0)
            {
                return map;
            }
            string tenantId = CurrentUser.TenantId;
            // Fetches every non-deleted maintenance date for the listed devices and reduces them
            // in memory, rather than grouping in the query.
            var rows = BaseDal.Orm.Select<GspDeviceMaintenanceEntity>()
                .Where(m => m.TenantId == tenantId)
                .Where(m => m.IsDeleted == false)
                .Where(m => deviceIds.Contains(m.DeviceId))
                .Where(m => m.MaintenanceDate != null)
                .ToList(m => new { m.DeviceId, m.MaintenanceDate });
            foreach (var r in rows)
            {
                if (string.IsNullOrEmpty(r.DeviceId) || r.MaintenanceDate == null)
                {
                    continue;
                }
                // Keeps the later date. An equal or earlier date for a device already in the map
                // is skipped.
                if (map.TryGetValue(r.DeviceId, out var existing) && r.MaintenanceDate <= existing)
                {
                    continue;
                }
                map[r.DeviceId] = r.MaintenanceDate.Value;
            }
            return map;
        }

        /// <summary>
        /// 批量回填维护单归属的设备名称 / 设备 SN，避免前端只显示 Guid
        /// </summary>
        private Dictionary<string, (string Name, string SN)> LoadDeviceInfoMap(List<string> deviceIds)
        {
            // Maps device Guid string to a (name, serial) pair for display beside maintenance
            // rows.
            var map = new Dictionary<string, (string, string)>();
            if (deviceIds == null || deviceIds.Count == 0)
            {
                return map;
            }
            string tenantId = CurrentUser.TenantId;
            // There is no IsDeleted condition, so a soft-deleted device still supplies its name
            // and serial to older maintenance records.
            var rows = BaseDal.Orm.Select<GspDeviceEntity>()
                .Where(d => d.TenantId == tenantId)
                .Where(d => deviceIds.Contains(d.Id.ToString()))
                .ToList(d => new { d.Id, d.DeviceName, d.DeviceSN });
            foreach (var r in rows)
            {
                map[r.Id.ToString()] = (r.DeviceName ?? string.Empty, r.DeviceSN ?? string.Empty);
            }
            return map;
        }

        // ==================== 巡查记录 ====================

        public List<MobileInspectionRecordListItemDto> GetInspectionRecordList(
            DateTime? date, string type, int limit = 50)
        {
            // Unlike the temperature list, a null date means no date filter at all, not today.
            string tenantId = CurrentUser.TenantId;
            var query = BaseDal.Orm.Select<GspCleaningInspectionEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false);
            if (date.HasValue)
            {
                // A given date becomes the half-open window from its midnight to the next
                // midnight.
                var start = date.Value.Date;
                var end = start.AddDays(1);
                query = query.Where(r => r.InspectionDate >= start && r.InspectionDate < end);
            }
            var rows = query.OrderByDescending(r => r.InspectionDate)
                .Take(Math.Max(1, limit))
                .ToList();

            // The type filter runs in memory on the page already cut to limit, so the result can
            // hold fewer than limit items even when more matching records exist. type must equal
            // one of the labels from GetInspectionTypeKeys exactly.
            if (!string.IsNullOrWhiteSpace(type))
            {
                rows = rows.Where(r => GetInspectionTypeKeys(r).Contains(type)).ToList();
            }

            var inspectorIds = rows.Select(r => r.InspectorId)
                .Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            // Inspector ids are resolved in one batch, and unresolved ids fall back to the stored
            // InspectorName below.
            var userMap = LoadUserNameMap(inspectorIds);

            // HasProblem is true when ProblemsFound has any non-blank text.
            return rows.Select(r => new MobileInspectionRecordListItemDto
            {
                Id = r.Id.ToString(),
                InspectionDate = r.InspectionDate,
                InspectorName = userMap.TryGetValue(r.InspectorId ?? string.Empty, out var nm) ? nm
                              : (r.InspectorName ?? string.Empty),
                InspectionTypeText = BuildInspectionTypeText(r),
                HasProblem = !string.IsNullOrWhiteSpace(r.ProblemsFound),
                ProblemsFound = r.ProblemsFound ?? string.Empty,
                ProcessingMeasures = r.ProcessingMeasures ?? string.Empty,
                Remark = r.Remark ?? string.Empty
            }).ToList();
        }

        public MobileInspectionRecordDetailDto GetInspectionRecordById(Guid id)
        {
            // Returns null when the record is missing, soft-deleted or in another tenant.
            string tenantId = CurrentUser.TenantId;
            var entity = BaseDal.Orm.Select<GspCleaningInspectionEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.Id == id)
                .ToOne();
            if (entity == null)
            {
                return null;
            }

            // The inspector, processor and quality manager are resolved in one lookup. Each name
            // falls back to its stored name column when its id does not resolve.
            var userIds = new List<string>
            {
                entity.InspectorId ?? string.Empty,
                entity.ProcessorId ?? string.Empty,
                entity.QualityManagerId ?? string.Empty
            };
            var userMap = LoadUserNameMap(userIds.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList());

            return new MobileInspectionRecordDetailDto
            {
                Id = entity.Id.ToString(),
                InspectionDate = entity.InspectionDate,
                InspectorId = entity.InspectorId ?? string.Empty,
                InspectorName = userMap.TryGetValue(entity.InspectorId ?? string.Empty, out var nm) ? nm
                              : (entity.InspectorName ?? string.Empty),
                ProcessorId = entity.ProcessorId ?? string.Empty,
                ProcessorName = userMap.TryGetValue(entity.ProcessorId ?? string.Empty, out var pn) ? pn
                              : (entity.ProcessorName ?? string.Empty),
                QualityManagerId = entity.QualityManagerId ?? string.Empty,
                QualityManagerName = userMap.TryGetValue(entity.QualityManagerId ?? string.Empty, out var qn) ? qn
                                   : (entity.QualityManagerName ?? string.Empty),
                IsHuanJingCleaning = entity.IsHuanJingCleaning,
                IsMenChuangCleaning = entity.IsMenChuangCleaning,
                IsSheBeiCleaning = entity.IsSheBeiCleaning,
                IsHuoGuiCleaning = entity.IsHuoGuiCleaning,
                IsGoodsCleaning = entity.IsGoodsCleaning,
                IsLengCangGuiCleaning = entity.IsLengCangGuiCleaning,
                InspectionTypeText = BuildInspectionTypeText(entity),
                ProblemsFound = entity.ProblemsFound ?? string.Empty,
                ProcessingMeasures = entity.ProcessingMeasures ?? string.Empty,
                ProcessingTime = entity.ProcessingTime,
                HasProblem = !string.IsNullOrWhiteSpace(entity.ProblemsFound),
                Remark = entity.Remark ?? string.Empty,
                CreationTime = entity.CreationTime,
                CreatorName = entity.CreatorName ?? string.Empty
            };
        }

        public Guid SaveInspectionRecord(MobileInspectionRecordSaveParam param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }
            // The same Guid test on param.Id as in the other saves chooses between editing and
            // inserting.
            string tenantId = CurrentUser.TenantId;

            GspCleaningInspectionEntity entity;
            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out var existingId))
            {
                entity = BaseDal.Orm.Select<GspCleaningInspectionEntity>()
                    .Where(x => x.TenantId == tenantId)
                    .Where(x => x.IsDeleted == false)
                    .Where(x => x.Id == existingId)
                    .ToOne();
                if (entity == null)
                {
                    // Editing a missing, deleted or foreign record throws instead of silently
                    // inserting.
                    throw new Exception("待修改的巡查记录不存在");
                }
            }
            else
            {
                // InspectorId is set only when inserting, to the current user. Edits keep the
                // original inspector.
                entity = new GspCleaningInspectionEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    InspectorId = CurrentUser.Id?.ToString() ?? string.Empty
                };
            }

            // A default InspectionDate is replaced with the current time.
            entity.InspectionDate = param.InspectionDate == default(DateTime) ? DateTime.Now : param.InspectionDate;
            entity.IsHuanJingCleaning = param.IsHuanJingCleaning;
            entity.IsMenChuangCleaning = param.IsMenChuangCleaning;
            entity.IsSheBeiCleaning = param.IsSheBeiCleaning;
            entity.IsHuoGuiCleaning = param.IsHuoGuiCleaning;
            entity.IsGoodsCleaning = param.IsGoodsCleaning;
            entity.IsLengCangGuiCleaning = param.IsLengCangGuiCleaning;
            entity.ProblemsFound = param.ProblemsFound ?? string.Empty;
            entity.ProcessingMeasures = param.ProcessingMeasures ?? string.Empty;
            entity.Remark = param.Remark ?? string.Empty;
            // ProcessingTime is stamped the first time non-blank measures are saved. Later edits
            // do not move it, and clearing the measures does not reset it.
            if (!string.IsNullOrWhiteSpace(param.ProcessingMeasures))
            {
                if (entity.ProcessingTime == null)
                {
                    entity.ProcessingTime = DateTime.Now;
                }
            }

            // The update-or-insert choice depends on whether param.Id is a non-empty Guid.
            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out _))
            {
                // The loaded entity is written back with all fields set above.
                BaseDal.Orm.Update<GspCleaningInspectionEntity>().SetSource(entity).ExecuteAffrows();
            }
            else
            {
                BaseDal.Orm.Insert(entity).ExecuteAffrows();
            }

            return entity.Id;
        }

        public bool DeleteInspectionRecord(Guid id)
        {
            string tenantId = CurrentUser.TenantId;
            // Soft delete, scoped to the tenant. Returns false when no row with this id exists
            // there.
            int n = BaseDal.Orm.Update<GspCleaningInspectionEntity>()
                .Set(x => x.IsDeleted, true)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.Id == id)
                .ExecuteAffrows();
            return n > 0;
        }

        public MobileInspectionTodaySummaryDto GetInspectionTodaySummary()
        {
            string tenantId = CurrentUser.TenantId;
            var start = DateTime.Now.Date;
            var end = start.AddDays(1);

            // Only ProblemsFound is projected, because the summary needs nothing else.
            var rows = BaseDal.Orm.Select<GspCleaningInspectionEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false)
                .Where(r => r.InspectionDate >= start && r.InspectionDate < end)
                .ToList(r => new { r.ProblemsFound });

            // PlannedCount is fixed at one inspection per day. RecordedCount counts every record
            // today, so two inspections give 2 against a plan of 1.
            return new MobileInspectionTodaySummaryDto
            {
                PlannedCount = 1,
                RecordedCount = rows.Count,
                ProblemCount = rows.Count(r => !string.IsNullOrWhiteSpace(r.ProblemsFound))
            };
        }

        /// <summary>
        /// Joins the labels of the enabled cleaning flags in a fixed order with " / ", or returns
        /// "—" when no flag is set. For example, environment plus equipment gives "环境 / 设备".
        /// </summary>
        private static string BuildInspectionTypeText(GspCleaningInspectionEntity r)
        {
            var parts = new List<string>();
            if (r.IsHuanJingCleaning) parts.Add("环境");
            if (r.IsMenChuangCleaning) parts.Add("门窗");
            if (r.IsSheBeiCleaning) parts.Add("设备");
            if (r.IsHuoGuiCleaning) parts.Add("货柜");
            if (r.IsGoodsCleaning) parts.Add("商品");
            if (r.IsLengCangGuiCleaning) parts.Add("冷藏柜");
            return parts.Count == 0 ? "—" : string.Join(" / ", parts);
        }

        /// <summary>
        /// Uses the same six labels as BuildInspectionTypeText, as a set for the list's type
        /// filter. A label changed in one method must change in the other, or filtering and display
        /// will disagree.
        /// </summary>
        private static HashSet<string> GetInspectionTypeKeys(GspCleaningInspectionEntity r)
        {
            var set = new HashSet<string>();
            if (r.IsHuanJingCleaning) set.Add("环境");
            if (r.IsMenChuangCleaning) set.Add("门窗");
            if (r.IsSheBeiCleaning) set.Add("设备");
            if (r.IsHuoGuiCleaning) set.Add("货柜");
            if (r.IsGoodsCleaning) set.Add("商品");
            if (r.IsLengCangGuiCleaning) set.Add("冷藏柜");
            return set;
        }

        // ==================== 清斗记录 ====================

        public List<MobileClearupListItemDto> GetClearupList(string month, int limit = 100)
        {
            // Filters by an optional year-month, using the same parse rules as the maintenance
            // list, then pages newest-first by OrderTime.
            string tenantId = CurrentUser.TenantId;
            var query = BaseDal.Orm.Select<GspClearupbucketEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false);
            if (!string.IsNullOrWhiteSpace(month)
                && DateTime.TryParse(month + "-01", out var monthStart))
            {
                var monthEnd = monthStart.AddMonths(1);
                query = query.Where(r => r.OrderTime >= monthStart && r.OrderTime < monthEnd);
            }
            var rows = query.OrderByDescending(r => r.OrderTime)
                .Take(Math.Max(1, limit))
                .ToList();

            // Goods names are loaded once for all codes on the page.
            var goodCodes = rows.Select(r => r.GoodCode).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            var goodsMap = LoadGoodsNameMap(goodCodes);

            // Operator and re-operator ids go into one lookup list, so one user query covers both
            // columns.
            var userIds = rows.SelectMany(r => new[] { r.OperatorId, r.ReOperatorId })
                .Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            var userMap = LoadUserNameMap(userIds);

            return rows.Select(r =>
            {
                // A missing key leaves the out value null. The initializer turns null into an
                // empty string.
                goodsMap.TryGetValue(r.GoodCode ?? string.Empty, out var gn);
                userMap.TryGetValue(r.OperatorId ?? string.Empty, out var opName);
                userMap.TryGetValue(r.ReOperatorId ?? string.Empty, out var reopName);
                return new MobileClearupListItemDto
                {
                    Id = r.Id.ToString(),
                    OrderTime = r.OrderTime,
                    GoodCode = r.GoodCode ?? string.Empty,
                    GoodName = gn ?? string.Empty,
                    BatchNo = r.BatchNo ?? string.Empty,
                    Quantity = r.Quantity,
                    QualityStatus = r.QualityStatus ?? string.Empty,
                    OperatorName = opName ?? string.Empty,
                    ReOperatorName = reopName ?? string.Empty
                };
            }).ToList();
        }

        public MobileClearupDetailDto GetClearupById(Guid id)
        {
            string tenantId = CurrentUser.TenantId;
            var entity = BaseDal.Orm.Select<GspClearupbucketEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.Id == id)
                .ToOne();
            if (entity == null)
            {
                return null;
            }

            var goodsMap = LoadGoodsNameMap(new List<string> { entity.GoodCode });
            // The list may contain nulls or empty ids; LoadUserNameMap drops them.
            var userMap = LoadUserNameMap(new List<string> { entity.OperatorId, entity.ReOperatorId });

            return new MobileClearupDetailDto
            {
                Id = entity.Id.ToString(),
                OrderTime = entity.OrderTime,
                GoodCode = entity.GoodCode ?? string.Empty,
                GoodName = goodsMap.TryGetValue(entity.GoodCode ?? string.Empty, out var gn) ? gn ?? string.Empty : string.Empty,
                BatchNo = entity.BatchNo ?? string.Empty,
                Quantity = entity.Quantity,
                QualityStatus = entity.QualityStatus ?? string.Empty,
                OperatorId = entity.OperatorId ?? string.Empty,
                OperatorName = userMap.TryGetValue(entity.OperatorId ?? string.Empty, out var opName) ? opName ?? string.Empty : string.Empty,
                ReOperatorId = entity.ReOperatorId ?? string.Empty,
                ReOperatorName = userMap.TryGetValue(entity.ReOperatorId ?? string.Empty, out var reopName) ? reopName ?? string.Empty : string.Empty,
                CreationTime = entity.CreationTime,
                CreatorName = entity.CreatorName ?? string.Empty
            };
        }

        public Guid SaveClearup(MobileClearupSaveParam param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }
            // GoodCode is required because it is the key used to show the goods name.
            if (string.IsNullOrWhiteSpace(param.GoodCode))
            {
                throw new ArgumentException("请选择药材");
            }
            string tenantId = CurrentUser.TenantId;

            GspClearupbucketEntity entity;
            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out var existingId))
            {
                entity = BaseDal.Orm.Select<GspClearupbucketEntity>()
                    .Where(x => x.TenantId == tenantId)
                    .Where(x => x.IsDeleted == false)
                    .Where(x => x.Id == existingId)
                    .ToOne();
                if (entity == null)
                {
                    throw new Exception("待修改的清斗记录不存在");
                }
            }
            else
            {
                // OperatorId is set only when inserting, to the current user, and is never changed
                // by edits.
                entity = new GspClearupbucketEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    OperatorId = CurrentUser.Id?.ToString() ?? string.Empty
                };
            }

            // A default OrderTime becomes the current time, on inserts and on edits alike.
            entity.OrderTime = param.OrderTime == default(DateTime) ? DateTime.Now : param.OrderTime;
            entity.GoodCode = param.GoodCode;
            entity.BatchNo = param.BatchNo ?? string.Empty;
            entity.Quantity = param.Quantity;
            entity.QualityStatus = param.QualityStatus ?? string.Empty;
            // ReOperatorId is stored as given. Because display goes through LoadUserNameMap, a
            // non-Guid value such as a typed name is shown as itself.
            entity.ReOperatorId = param.ReOperatorId ?? string.Empty;

            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out _))
            {
                BaseDal.Orm.Update<GspClearupbucketEntity>().SetSource(entity).ExecuteAffrows();
            }
            else
            {
                BaseDal.Orm.Insert(entity).ExecuteAffrows();
            }

            return entity.Id;
        }

        public bool DeleteClearup(Guid id)
        {
            string tenantId = CurrentUser.TenantId;
            // Soft delete, scoped to the tenant. Returns false when no row with this id exists
            // there.
            int n = BaseDal.Orm.Update<GspClearupbucketEntity>()
                .Set(x => x.IsDeleted, true)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.Id == id)
                .ExecuteAffrows();
            return n > 0;
        }

        // ==================== 装斗记录 ====================

        public List<MobileDressupListItemDto> GetDressupList(string month, int limit = 100)
        {
            // Runs like the clearing list, plus manufacture and expiry dates from the goods batch
            // with the same code and batch number.
            string tenantId = CurrentUser.TenantId;
            var query = BaseDal.Orm.Select<GspDressupbucketEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false);
            if (!string.IsNullOrWhiteSpace(month)
                && DateTime.TryParse(month + "-01", out var monthStart))
            {
                var monthEnd = monthStart.AddMonths(1);
                query = query.Where(r => r.OrderTime >= monthStart && r.OrderTime < monthEnd);
            }
            var rows = query.OrderByDescending(r => r.OrderTime)
                .Take(Math.Max(1, limit))
                .ToList();

            var goodCodes = rows.Select(r => r.GoodCode).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            var goodsMap = LoadGoodsNameMap(goodCodes);

            var userIds = rows.SelectMany(r => new[] { r.OperatorId, r.ReOperatorId })
                .Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
            var userMap = LoadUserNameMap(userIds);

            // 为每条装斗记录回填关联的 GoodsBatch（同药材+批号）生产日期 / 有效期
            var batchMap = LoadBatchDateMap(rows
                .Select(r => (r.GoodCode ?? string.Empty, r.BatchNo ?? string.Empty)).ToList());

            return rows.Select(r =>
            {
                // Builds the key the same way as LoadBatchDateMap, code and batch joined by "|".
                // Code "A1" with batch "B7" gives "A1|B7".
                var bkey = r.GoodCode + "|" + r.BatchNo;
                // Rows with no matching batch leave bd as (null, null), so both dates go out as
                // null.
                batchMap.TryGetValue(bkey, out var bd);
                goodsMap.TryGetValue(r.GoodCode ?? string.Empty, out var gn);
                userMap.TryGetValue(r.OperatorId ?? string.Empty, out var opName);
                userMap.TryGetValue(r.ReOperatorId ?? string.Empty, out var reopName);
                return new MobileDressupListItemDto
                {
                    Id = r.Id.ToString(),
                    OrderTime = r.OrderTime,
                    GoodCode = r.GoodCode ?? string.Empty,
                    GoodName = gn ?? string.Empty,
                    BatchNo = r.BatchNo ?? string.Empty,
                    Quantity = r.Quantity,
                    QualityStatus = r.QualityStatus ?? string.Empty,
                    OperatorName = opName ?? string.Empty,
                    ReOperatorName = reopName ?? string.Empty,
                    MftDate = bd.Item1,
                    UsefulDate = bd.Item2
                };
            }).ToList();
        }

        public MobileDressupDetailDto GetDressupById(Guid id)
        {
            string tenantId = CurrentUser.TenantId;
            var entity = BaseDal.Orm.Select<GspDressupbucketEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.Id == id)
                .ToOne();
            if (entity == null)
            {
                return null;
            }

            var goodsMap = LoadGoodsNameMap(new List<string> { entity.GoodCode });
            var userMap = LoadUserNameMap(new List<string> { entity.OperatorId, entity.ReOperatorId });
            // Runs the batch lookup for a single pair. The key lookup on the next line must use
            // the same "code|batch" form.
            var bd = LoadBatchDateMap(new List<(string, string)> { (entity.GoodCode ?? string.Empty, entity.BatchNo ?? string.Empty) });
            bd.TryGetValue(entity.GoodCode + "|" + entity.BatchNo, out var dateInfo);

            return new MobileDressupDetailDto
            {
                Id = entity.Id.ToString(),
                OrderTime = entity.OrderTime,
                GoodCode = entity.GoodCode ?? string.Empty,
                GoodName = goodsMap.TryGetValue(entity.GoodCode ?? string.Empty, out var gn) ? gn ?? string.Empty : string.Empty,
                BatchNo = entity.BatchNo ?? string.Empty,
                Quantity = entity.Quantity,
                QualityStatus = entity.QualityStatus ?? string.Empty,
                OperatorId = entity.OperatorId ?? string.Empty,
                OperatorName = userMap.TryGetValue(entity.OperatorId ?? string.Empty, out var opName) ? opName ?? string.Empty : string.Empty,
                ReOperatorId = entity.ReOperatorId ?? string.Empty,
                ReOperatorName = userMap.TryGetValue(entity.ReOperatorId ?? string.Empty, out var reopName) ? reopName ?? string.Empty : string.Empty,
                MftDate = dateInfo.Item1,
                UsefulDate = dateInfo.Item2,
                CreationTime = entity.CreationTime,
                CreatorName = entity.CreatorName ?? string.Empty
            };
        }

        public Guid SaveDressup(MobileDressupSaveParam param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }
            if (string.IsNullOrWhiteSpace(param.GoodCode))
            {
                throw new ArgumentException("请选择药材");
            }
            // BatchNo is required here, unlike clearing records, because the manufacture and
            // expiry dates are joined on it.
            if (string.IsNullOrWhiteSpace(param.BatchNo))
            {
                throw new ArgumentException("装斗必须填写批号");
            }
            string tenantId = CurrentUser.TenantId;

            GspDressupbucketEntity entity;
            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out var existingId))
            {
                entity = BaseDal.Orm.Select<GspDressupbucketEntity>()
                    .Where(x => x.TenantId == tenantId)
                    .Where(x => x.IsDeleted == false)
                    .Where(x => x.Id == existingId)
                    .ToOne();
                if (entity == null)
                {
                    throw new Exception("待修改的装斗记录不存在");
                }
            }
            else
            {
                // As with clearing, the operator is stamped only when inserting.
                entity = new GspDressupbucketEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId,
                    OperatorId = CurrentUser.Id?.ToString() ?? string.Empty
                };
            }

            entity.OrderTime = param.OrderTime == default(DateTime) ? DateTime.Now : param.OrderTime;
            entity.GoodCode = param.GoodCode;
            entity.BatchNo = param.BatchNo;
            entity.Quantity = param.Quantity;
            entity.QualityStatus = param.QualityStatus ?? string.Empty;
            entity.ReOperatorId = param.ReOperatorId ?? string.Empty;

            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out _))
            {
                BaseDal.Orm.Update<GspDressupbucketEntity>().SetSource(entity).ExecuteAffrows();
            }
            else
            {
                BaseDal.Orm.Insert(entity).ExecuteAffrows();
            }

            return entity.Id;
        }

        public bool DeleteDressup(Guid id)
        {
            string tenantId = CurrentUser.TenantId;
            // Soft delete, scoped to the tenant. Returns false when no row with this id exists
            // there.
            int n = BaseDal.Orm.Update<GspDressupbucketEntity>()
                .Set(x => x.IsDeleted, true)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.Id == id)
                .ExecuteAffrows();
            return n > 0;
        }

        /// <summary>
        /// 用 (药材code, 批号) 批量查 GoodsBatch 的药材生产/有效期。
        /// 查不到返回 Null 即可，前端区分显示。
        /// </summary>
        private Dictionary<string, (DateTime? Mft, DateTime? Usefuld)> LoadBatchDateMap(
            List<(string Code, string Batch)> keys)
        {
            // Maps "code|batch" to the batch's manufacture and expiry dates. Pairs with an empty
            // code or batch are dropped, and all-empty input returns an empty map without
            // querying.
            var map = new Dictionary<string, (DateTime? Mft, DateTime? Usefuld)>();
            if (keys == null || keys.Count == 0)
            {
                return map;
            }
            var filtered = keys.Where(k => !string.IsNullOrEmpty(k.Code) && !string.IsNullOrEmpty(k.Batch))
                .Distinct()
                .ToList();
            if (filtered.Count == 0)
            {
                return map;
            }
            string tenantId = CurrentUser.TenantId;
            // Codes and batch numbers are filtered as two separate IN lists, so the query can also
            // return rows for code-batch combinations nobody asked for. Those go into the map, but
            // callers look up only their own keys.
            var goodCodes = filtered.Select(f => f.Code).Distinct().ToList();
            var batchNos = filtered.Select(f => f.Batch).Distinct().ToList();
            var rows = BaseDal.Orm.Select<GoodsBatchEntity>()
                .Where(b => b.TenantId == tenantId)
                .Where(b => goodCodes.Contains(b.GoodCode))
                .Where(b => batchNos.Contains(b.BatchNo))
                .ToList(b => new { b.GoodCode, b.BatchNo, b.MftDate, b.UsefulDate });
            foreach (var r in rows)
            {
                var key = r.GoodCode + "|" + r.BatchNo;
                // When several batch rows share a code and batch, the first one returned supplies
                // the dates.
                if (!map.ContainsKey(key))
                {
                    map[key] = (r.MftDate, r.UsefulDate);
                }
            }
            return map;
        }
        // ==================== 首营质量审核 ====================
        /// <summary>
        /// 列出首营质量审批。
        /// type:     'goods' 只要药品审批(主表 GoodCode 非空) / 'supplier' 只要供应商审批(主表 SupplierId 非空) / null 不过滤
        /// status:   'Pending' 待审 / 'Approved' 已通过 / 'Rejected' 已驳回 / null 全部
        /// </summary>
        public List<MobileFirstApvListItemDto> GetFirstApvList(string status, string type, int limit = 100)
        {
            // Reads the tenant's non-deleted first-approval rows, optionally filtered by type and
            // status, newest-first by OrderTime.
            string tenantId = CurrentUser.TenantId;
            var query = BaseDal.Orm.Select<GoodsFirstApvtableEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(type))
            {
                // Only "goods" and "supplier" (case-insensitive) filter. Any other type text
                // leaves the query unfiltered. "goods" also keeps rows that have both a code and a
                // supplier.
                if (type.Equals("goods", StringComparison.OrdinalIgnoreCase))
                {
                    query = query.Where(r => !string.IsNullOrEmpty(r.GoodCode));
                }
                else if (type.Equals("supplier", StringComparison.OrdinalIgnoreCase))
                {
                    query = query.Where(r => !string.IsNullOrEmpty(r.SupplierId));
                }
            }

            // The status is also applied in the query, before Take, using the same rules as
            // ComputeFirstApvStatus.
            if (!string.IsNullOrWhiteSpace(status))
            {
                // A row is Rejected when QualityView starts with the prefix that RejectFirstApv
                // writes, whatever the success flag says.
                if (status.Equals("Rejected", StringComparison.OrdinalIgnoreCase))
                {
                    query = query.Where(r => r.QualityView != null && r.QualityView.StartsWith("驳回"));
                }
                else if (status.Equals("Approved", StringComparison.OrdinalIgnoreCase))
                {
                    query = query.Where(r => !(r.QualityView != null && r.QualityView.StartsWith("驳回")) && r.IsQualityAuditSuccess);
                }
                else if (status.Equals("Pending", StringComparison.OrdinalIgnoreCase))
                {
                    query = query.Where(r => !(r.QualityView != null && r.QualityView.StartsWith("驳回")) && !r.IsQualityAuditSuccess);
                }
            }

            // Status filtering happens in the query, before Take, so the page holds up to limit
            // rows of the requested status.
            var rows = query.OrderByDescending(r => r.OrderTime)
                .Take(Math.Max(1, limit))
                .ToList();

            // 药材名称回填
            var goodCodes = rows.Select(r => r.GoodCode)
                .Where(c => !string.IsNullOrEmpty(c))
                .Distinct()
                .ToList();
            // Goods, supplier and applicant names are each resolved in one batch over the page.
            var goodsMap = LoadGoodsNameMap(goodCodes);

            // 供应商名称回填
            var supplierIds = rows.Select(r => r.SupplierId)
                .Where(s => !string.IsNullOrEmpty(s))
                .Distinct()
                .ToList();
            var supplierMap = LoadSupplierNameMap(supplierIds);

            // 申请人用户名回填
            var rptIds = rows.Select(r => r.RptPersonId)
                .Where(s => !string.IsNullOrEmpty(s))
                .Distinct()
                .ToList();
            var rptMap = LoadUserNameMap(rptIds);

            var list = rows.Select(r => new MobileFirstApvListItemDto
            {
                Id = r.Id.ToString(),
                OrderNo = r.OrderNo ?? string.Empty,
                OrderTime = r.OrderTime,
                GoodCode = r.GoodCode ?? string.Empty,
                GoodName = (!string.IsNullOrEmpty(r.GoodCode) && goodsMap.TryGetValue(r.GoodCode, out var gn)) ? gn : string.Empty,
                SupplierId = r.SupplierId ?? string.Empty,
                SupplierName = (!string.IsNullOrEmpty(r.SupplierId) && supplierMap.TryGetValue(r.SupplierId, out var sn)) ? sn : string.Empty,
                ApvType = (!string.IsNullOrEmpty(r.SupplierId) && string.IsNullOrEmpty(r.GoodCode)) ? "Supplier" : "Goods",
                RptPersonName = (!string.IsNullOrEmpty(r.RptPersonId) && rptMap.TryGetValue(r.RptPersonId, out var rn)) ? rn : string.Empty,
                RptDate = r.RptDate,
                FirstApvStatus = ComputeFirstApvStatus(r),
            }).ToList();

            // 按状态客户端过滤
            if (!string.IsNullOrWhiteSpace(status))
            {
                // Compares the computed status with the requested text. A status the query did not
                // recognise, such as "Done", reaches this step unfiltered and then matches
                // nothing, so the result is an empty list.
                list = list.Where(i => string.Equals(i.FirstApvStatus, status, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            return list;
        }

        /// <summary>
        /// 查看单条首营质量审批详情。
        /// </summary>
        public MobileFirstApvDetailDto GetFirstApvById(Guid id)
        {
            // Returns null when the row is missing, soft-deleted or in another tenant.
            string tenantId = CurrentUser.TenantId;
            var entity = BaseDal.Orm.Select<GoodsFirstApvtableEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.Id == id)
                .ToOne();
            if (entity == null)
            {
                return null;
            }

            // Lookups are skipped when the row has no goods code or supplier, and an empty map
            // stands in.
            var goodsMap = string.IsNullOrEmpty(entity.GoodCode)
                ? new Dictionary<string, string>()
                : LoadGoodsNameMap(new List<string> { entity.GoodCode });
            var supplierMap = string.IsNullOrEmpty(entity.SupplierId)
                ? new Dictionary<string, string>()
                : LoadSupplierNameMap(new List<string> { entity.SupplierId });
            // Applicant, business manager, quality auditor, manager and quality-credit person are
            // resolved in one user query. Empty ids are removed before the call.
            var userIds = new List<string>
            {
                entity.RptPersonId ?? string.Empty,
                entity.BusinessManagerId ?? string.Empty,
                entity.QualityAuditPersonId ?? string.Empty,
                entity.ManagerPersonId ?? string.Empty,
                entity.QualityCreditPersonId ?? string.Empty
            };
            var userMap = LoadUserNameMap(
                userIds.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList());

            return new MobileFirstApvDetailDto
            {
                Id = entity.Id.ToString(),
                OrderNo = entity.OrderNo ?? string.Empty,
                OrderTime = entity.OrderTime,
                GoodCode = entity.GoodCode ?? string.Empty,
                GoodName = (!string.IsNullOrEmpty(entity.GoodCode) && goodsMap.TryGetValue(entity.GoodCode, out var gn)) ? gn : string.Empty,
                ApvType = (!string.IsNullOrEmpty(entity.SupplierId) && string.IsNullOrEmpty(entity.GoodCode)) ? "Supplier" : "Goods",
                SupplierId = entity.SupplierId ?? string.Empty,
                SupplierName = (!string.IsNullOrEmpty(entity.SupplierId) && supplierMap.TryGetValue(entity.SupplierId, out var sn)) ? sn : string.Empty,
                RptPersonName = (!string.IsNullOrEmpty(entity.RptPersonId) && userMap.TryGetValue(entity.RptPersonId, out var rn)) ? rn : string.Empty,
                RptDate = entity.RptDate,
                FirstApvStatus = ComputeFirstApvStatus(entity),
                // 业务审核
                BusinessManagerName = (!string.IsNullOrEmpty(entity.BusinessManagerId) && userMap.TryGetValue(entity.BusinessManagerId, out var bm)) ? bm : string.Empty,
                BusinessView = entity.BusinessView ?? string.Empty,
                BusinessReportDate = entity.BusinessReportDate,
                IsBusinessAuditSuccess = entity.IsBusinessAuditSuccess,
                // 质量初审
                QualityAuditPersonName = (!string.IsNullOrEmpty(entity.QualityAuditPersonId) && userMap.TryGetValue(entity.QualityAuditPersonId, out var qa)) ? qa : string.Empty,
                QualityView = entity.QualityView ?? string.Empty,
                QualityAuditDate = entity.QualityAuditDate,
                IsQualityAuditSuccess = entity.IsQualityAuditSuccess,
                // 质量负责人
                ManagerPersonName = (!string.IsNullOrEmpty(entity.ManagerPersonId) && userMap.TryGetValue(entity.ManagerPersonId, out var mp)) ? mp : string.Empty,
                ManagerView = entity.ManagerView ?? string.Empty,
                ManagerDate = entity.ManagerDate,
                IsManagerAuditSuccess = entity.IsManagerAuditSuccess,
                IsYaopinShengChanPiJian = entity.IsYaopinShengChanPiJian,
                IsYaopinZhuCeBiaoZhun = entity.IsYaopinZhuCeBiaoZhun,
                IsYaopinZhiLiangBiaoZhun = entity.IsYaopinZhiLiangBiaoZhun,
                IsYaopinJianCeBaoGao = entity.IsYaopinJianCeBaoGao,
                IsYaopinHeGeZheng = entity.IsYaopinHeGeZheng,
                IsYaopinBaoZhuangShuoMing = entity.IsYaopinBaoZhuangShuoMing,
                IsYaopinWuJiaPiWen = entity.IsYaopinWuJiaPiWen,
                CreationTime = entity.CreationTime,
                CreatorName = entity.CreatorName ?? string.Empty,
            };
        }

        /// <summary>
        /// 质量初审 / 复审：通过。
        /// 直接更新质检初审相关字段。
        /// </summary>
        public bool ApproveFirstApv(Guid id, string view)
        {
            // Sets only the quality-audit columns: flag, date, auditor and view. The business and
            // manager audit columns are not changed.
            string tenantId = CurrentUser.TenantId;
            var now = DateTime.Now;
            var personId = CurrentUser.Id?.ToString() ?? string.Empty;

            // An empty view is stored as "同意". Overwriting QualityView also removes any earlier
            // rejection prefix, so a previously rejected row reads as Approved afterwards.
            int n = BaseDal.Orm.Update<GoodsFirstApvtableEntity>()
                .Set(x => x.IsQualityAuditSuccess, true)
                .Set(x => x.QualityAuditDate, now)
                .Set(x => x.QualityAuditPersonId, personId)
                .Set(x => x.QualityView, string.IsNullOrEmpty(view) ? "同意" : view)
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.Id == id)
                .ExecuteAffrows();
            // False means no non-deleted row with this id exists in the tenant, so nothing was
            // updated.
            return n > 0;
        }

        /// <summary>
        /// 质量初审 / 复审：驳回。
        /// </summary>
        public bool RejectFirstApv(Guid id, string view)
        {
            // A reason is required because it becomes the text of QualityView.
            if (string.IsNullOrWhiteSpace(view))
            {
                throw new ArgumentException("驳回原因不能为空");
            }
            string tenantId = CurrentUser.TenantId;
            var now = DateTime.Now;
            var personId = CurrentUser.Id?.ToString() ?? string.Empty;

            int n = BaseDal.Orm.Update<GoodsFirstApvtableEntity>()
                .Set(x => x.IsQualityAuditSuccess, false)
                .Set(x => x.QualityAuditDate, now)
                .Set(x => x.QualityAuditPersonId, personId)
                .Set(x => x.QualityView, "驳回: " + view)
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.Id == id)
                .ExecuteAffrows();
            return n > 0;
        }

        /// <summary>
        /// 待审核汇总 —— 药材 / 供应商 / 总数，用于小程序首页角标
        /// </summary>
        public MobileFirstApvPendingSummaryDto GetFirstApvPendingSummary()
        {
            string tenantId = CurrentUser.TenantId;
            // Loads a projection of every non-deleted row in the tenant and counts in memory, with
            // no page limit.
            var pending = BaseDal.Orm.Select<GoodsFirstApvtableEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false)
                .ToList(r => new
                {
                    r.GoodCode,
                    r.SupplierId,
                    r.IsBusinessAuditSuccess,
                    r.IsQualityAuditSuccess,
                    r.IsManagerAuditSuccess,
                    r.QualityView,
                    r.QualityAuditDate,
                });

            var goodsPending = 0;
            var supplierPending = 0;
            var allPending = 0;
            foreach (var r in pending)
            {
                // 已驳回或已通过的不计为待审
                var rejected = !string.IsNullOrWhiteSpace(r.QualityView)
                    && r.QualityView.StartsWith("驳回");
                // The same rules as ComputeFirstApvStatus: a rejection prefix or a set quality
                // flag means the row is not pending.
                bool hasAudited = r.IsQualityAuditSuccess;

                if (rejected || hasAudited)
                {
                    continue;
                }

                allPending++;
                // Splits the rows the same way as ApvType. Supplier-only rows count as supplier,
                // and every other row, including one with both fields set, counts as goods.
                if (!string.IsNullOrEmpty(r.SupplierId) && string.IsNullOrEmpty(r.GoodCode))
                {
                    supplierPending++;
                }
                else
                {
                    goodsPending++;
                }
            }

            return new MobileFirstApvPendingSummaryDto
            {
                PendingCount = allPending,
                GoodsPendingCount = goodsPending,
                SupplierPendingCount = supplierPending
            };
        }

        /// <summary>
        /// 根据记录字段推断首营审批状态
        /// </summary>
        private static string ComputeFirstApvStatus(GoodsFirstApvtableEntity r)
        {
            // The rejection prefix is checked first, so it wins over the success flag. With
            // neither, the row is Pending.
            if (!string.IsNullOrWhiteSpace(r.QualityView)
                && r.QualityView.StartsWith("驳回"))
            {
                return "Rejected";
            }
            if (r.IsQualityAuditSuccess)
            {
                return "Approved";
            }
            return "Pending";
        }

        private Dictionary<string, string> LoadSupplierNameMap(List<string> supplierIds)
        {
            // Maps supplier Guid string to supplier name within the tenant. Empty input returns an
            // empty map without querying, and unknown ids get no entry.
            var map = new Dictionary<string, string>();
            if (supplierIds == null || supplierIds.Count == 0)
            {
                return map;
            }
            var filtered = supplierIds.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            if (filtered.Count == 0)
            {
                return map;
            }
            string tenantId = CurrentUser.TenantId;
            var list = BaseDal.Orm.Select<SupplierEntity>()
                .Where(s => s.TenantId == tenantId)
                .Where(s => filtered.Contains(s.Id.ToString()))
                .ToList(s => new { s.Id, s.SupplierName });
            foreach (var s in list)
            {
                var key = s.Id.ToString();
                if (!map.ContainsKey(key))
                {
                    map[key] = s.SupplierName ?? string.Empty;
                }
            }
            return map;
        }

        // ==================== 体检记录 ====================

        /// <summary>
        /// 体检记录列表。
        /// year: 年份筛选，null 不过滤
        /// </summary>
        public List<MobileBodycheckListItemDto> GetBodycheckList(int? year, int limit = 100)
        {
            // Year filtering is skipped for a null year or a year of 1900 or below. With a filter,
            // rows without a CheckDate are excluded.
            string tenantId = CurrentUser.TenantId;
            var query = BaseDal.Orm.Select<GspBodycheckEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false);

            if (year.HasValue && year.Value > 1900)
            {
                var start = new DateTime(year.Value, 1, 1);
                var end = start.AddYears(1);
                query = query.Where(r => r.CheckDate != null && r.CheckDate >= start && r.CheckDate < end);
            }

            // Newest check first. The limit is raised to at least 1.
            var rows = query.OrderByDescending(r => r.CheckDate)
                .Take(Math.Max(1, limit))
                .ToList();

            // today is captured once, so every item's days-to-next is measured from the same date.
            var today = DateTime.Now.Date;
            return rows.Select(r => BuildBodycheckListItem(r, today)).ToList();
        }

        public MobileBodycheckDetailDto GetBodycheckById(Guid id)
        {
            string tenantId = CurrentUser.TenantId;
            var entity = BaseDal.Orm.Select<GspBodycheckEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.Id == id)
                .ToOne();
            if (entity == null)
            {
                return null;
            }

            // The detail fills the shared list fields first, then adds identity, employer, file
            // and body measurements.
            var today = DateTime.Now.Date;
            var dto = new MobileBodycheckDetailDto();
            FillBodycheckListItem(dto, entity, today);
            dto.IdentityCard = entity.IdentityCard ?? string.Empty;
            dto.Employer = entity.Employer ?? string.Empty;
            dto.FileName = entity.FileName ?? string.Empty;
            dto.Height = entity.Height ?? string.Empty;
            dto.Weight = entity.Weight ?? string.Empty;
            dto.Kpa = entity.Kpa ?? string.Empty;
            dto.Other = entity.Other ?? string.Empty;
            dto.CreationTime = entity.CreationTime;
            dto.CreatorName = entity.CreatorName ?? string.Empty;
            return dto;
        }

        public Guid SaveBodycheck(MobileBodycheckSaveParam param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }
            // UserName is required, but UserID is optional. The expiring summary falls back to
            // grouping by name when UserID is empty.
            if (string.IsNullOrWhiteSpace(param.UserName))
            {
                throw new ArgumentException("员工姓名不能为空");
            }
            string tenantId = CurrentUser.TenantId;

            GspBodycheckEntity entity;
            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out var existingId))
            {
                entity = BaseDal.Orm.Select<GspBodycheckEntity>()
                    .Where(x => x.TenantId == tenantId)
                    .Where(x => x.IsDeleted == false)
                    .Where(x => x.Id == existingId)
                    .ToOne();
                if (entity == null)
                {
                    throw new Exception("待修改的体检记录不存在");
                }
            }
            else
            {
                entity = new GspBodycheckEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId
                };
            }

            entity.UserID = param.UserID ?? string.Empty;
            entity.UserName = param.UserName ?? string.Empty;
            entity.Code = param.Code ?? string.Empty;
            entity.Sex = param.Sex ?? string.Empty;
            entity.Age = param.Age;
            entity.IdentityCard = param.IdentityCard ?? string.Empty;
            entity.WorkStyle = param.WorkStyle ?? string.Empty;
            entity.Employer = param.Employer ?? string.Empty;
            // CheckDate may be null. Such a record shows status "Normal" with no next date and is
            // ignored by the expiring summary.
            entity.CheckDate = param.CheckDate;
            entity.CheckStyle = param.CheckStyle ?? string.Empty;
            entity.Hospital = param.Hospital ?? string.Empty;
            entity.Height = param.Height ?? string.Empty;
            entity.Weight = param.Weight ?? string.Empty;
            entity.Kpa = param.Kpa ?? string.Empty;
            entity.Result = param.Result ?? string.Empty;
            entity.Other = param.Other ?? string.Empty;

            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out _))
            {
                BaseDal.Orm.Update<GspBodycheckEntity>().SetSource(entity).ExecuteAffrows();
            }
            else
            {
                BaseDal.Orm.Insert(entity).ExecuteAffrows();
            }

            return entity.Id;
        }

        public bool DeleteBodycheck(Guid id)
        {
            string tenantId = CurrentUser.TenantId;
            // Soft delete, scoped to the tenant. Returns false when no row with this id exists
            // there.
            int n = BaseDal.Orm.Update<GspBodycheckEntity>()
                .Set(x => x.IsDeleted, true)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.Id == id)
                .ExecuteAffrows();
            return n > 0;
        }

        /// <summary>
        /// 即将 / 已超期体检统计：每个员工取最新一次体检记录，
        /// CheckDate + 1 年 &lt; 今天 → 已超期；CheckDate + 1 年 在 30 天内 → 即将超期。
        /// 未体检人数 = 租户在册用户数 - 有体检记录的用户数。
        /// </summary>
        public MobileBodycheckExpiringSummaryDto GetBodycheckExpiringSummary()
        {
            string tenantId = CurrentUser.TenantId;
            var today = DateTime.Now.Date;
            // due marks the end of the 30-day "due soon" window, counted from today.
            var due = today.AddDays(30);

            // 1) 每个 UserID 各自的最新一条体检记录
            var rows = BaseDal.Orm.Select<GspBodycheckEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false)
                .Where(r => r.CheckDate != null)
                .ToList(r => new { r.UserID, r.UserName, r.CheckDate });

            // 按 (UserID 优先，否则 UserName) 分组，取每组最新
            var grouped = rows.GroupBy(r => !string.IsNullOrEmpty(r.UserID) ? r.UserID : (r.UserName ?? string.Empty))
                .Select(g => g.OrderByDescending(x => x.CheckDate).First())
                .ToList();

            int overdue = 0;
            int dueSoon = 0;
            foreach (var r in grouped)
            {
                if (r.CheckDate == null) continue;
                // The next check falls one calendar year after the latest check. A check exactly
                // one year before today gives nextCheck equal to today, which counts as due soon.
                // A check one year and one day ago counts as overdue.
                var nextCheck = r.CheckDate.Value.Date.AddYears(1);
                if (nextCheck < today)
                {
                    overdue++;
                }
                else if (nextCheck <= due)
                {
                    dueSoon++;
                }
            }

            // 2) 未体检人数
            int userCount = (int)BaseDal.Orm.Select<UserAccountEntity>()
                .Where(u => u.TenantId == tenantId)
                .Where(u => u.IsDeleted == false)
                .Count();
            // Only groups keyed by a non-empty UserID count as checked, so name-only records do
            // not lower the never-checked count.
            int checkedCount = grouped.Select(r => r.UserID)
                .Where(s => !string.IsNullOrEmpty(s))
                .Distinct()
                .Count();
            // Clamped at zero for the case where body-check UserIDs outnumber the current
            // accounts.
            int neverChecked = Math.Max(0, userCount - checkedCount);

            return new MobileBodycheckExpiringSummaryDto
            {
                OverdueCount = overdue,
                DueSoonCount = dueSoon,
                NeverCheckedCount = neverChecked
            };
        }

        private static MobileBodycheckListItemDto BuildBodycheckListItem(GspBodycheckEntity r, DateTime today)
        {
            var dto = new MobileBodycheckListItemDto();
            FillBodycheckListItem(dto, r, today);
            return dto;
        }

        private static void FillBodycheckListItem(
            MobileBodycheckListItemDto dto,
            GspBodycheckEntity r,
            DateTime today)
        {
            dto.Id = r.Id.ToString();
            dto.UserID = r.UserID ?? string.Empty;
            dto.UserName = r.UserName ?? string.Empty;
            dto.Code = r.Code ?? string.Empty;
            dto.Sex = r.Sex ?? string.Empty;
            dto.Age = r.Age;
            dto.WorkStyle = r.WorkStyle ?? string.Empty;
            dto.CheckDate = r.CheckDate;
            dto.CheckStyle = r.CheckStyle ?? string.Empty;
            dto.Hospital = r.Hospital ?? string.Empty;
            dto.Result = r.Result ?? string.Empty;

            // Counts as a pass when the trimmed result contains any of four pass keywords. A blank
            // result is never a pass.
            var result = (r.Result ?? string.Empty).Trim();
            dto.IsPass = !string.IsNullOrWhiteSpace(result) &&
                (result.Contains("合格") || result.Contains("正常") || result.Contains("健康") || result.Contains("通过"));

            if (r.CheckDate is DateTime cd)
            {
                var next = cd.Date.AddYears(1);
                dto.NextCheckDate = next;
                var days = (next - today).Days;
                dto.DaysToNext = days;
                // Negative days give "Overdue" and 0 to 30 give "DueSoon". These are the same
                // bounds the expiring summary uses.
                dto.CheckStatus = days < 0 ? "Overdue" : (days <= 30 ? "DueSoon" : "Normal");
            }
            else
            {
                dto.NextCheckDate = null;
                dto.DaysToNext = null;
                // With no check date there is nothing to measure, so the status defaults to
                // "Normal" and the date fields to null.
                dto.CheckStatus = "Normal";
            }
        }

        // ==================== 培训记录 ====================

        public List<MobileTrainingListItemDto> GetTrainingList(int? year, int limit = 100)
        {
            // Year filtering follows the same rule as the body-check list. Results are
            // newest-first by TrainingDate.
            string tenantId = CurrentUser.TenantId;
            var query = BaseDal.Orm.Select<GspTrainingRecordEntity>()
                .Where(r => r.TenantId == tenantId)
                .Where(r => r.IsDeleted == false);

            if (year.HasValue && year.Value > 1900)
            {
                var start = new DateTime(year.Value, 1, 1);
                var end = start.AddYears(1);
                query = query.Where(r => r.TrainingDate >= start && r.TrainingDate < end);
            }

            var rows = query.OrderByDescending(r => r.TrainingDate)
                .Take(Math.Max(1, limit))
                .ToList();

            // Instructor and trainee names come straight from their stored columns; no user lookup
            // is made.
            return rows.Select(r => new MobileTrainingListItemDto
            {
                Id = r.Id.ToString(),
                TrainingDate = r.TrainingDate,
                PlanName = r.PlanName ?? string.Empty,
                InstructorName = r.InstructorName ?? string.Empty,
                TrainingTraineesName = r.TrainingTraineesName ?? string.Empty,
                TrainingTraineesDept = r.TrainingTraineesDept ?? string.Empty,
                TeachingMethod = r.TeachingMethod ?? string.Empty,
                TrainingHours = r.TrainingHours,
                TrainingResult = r.TrainingResult ?? string.Empty,
                TrainingLocation = r.TrainingLocation ?? string.Empty,
            }).ToList();
        }

        public MobileTrainingDetailDto GetTrainingById(Guid id)
        {
            // Returns null when the record is missing, soft-deleted or in another tenant.
            string tenantId = CurrentUser.TenantId;
            var entity = BaseDal.Orm.Select<GspTrainingRecordEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.Id == id)
                .ToOne();
            if (entity == null)
            {
                return null;
            }
            return new MobileTrainingDetailDto
            {
                Id = entity.Id.ToString(),
                TrainingDate = entity.TrainingDate,
                PlanId = entity.PlanId ?? string.Empty,
                PlanName = entity.PlanName ?? string.Empty,
                InstructorId = entity.InstructorId ?? string.Empty,
                InstructorName = entity.InstructorName ?? string.Empty,
                TrainingTraineesId = entity.TrainingTraineesId ?? string.Empty,
                TrainingTraineesName = entity.TrainingTraineesName ?? string.Empty,
                TrainingTraineesDept = entity.TrainingTraineesDept ?? string.Empty,
                TeachingMethod = entity.TeachingMethod ?? string.Empty,
                TrainingHours = entity.TrainingHours,
                TrainingResult = entity.TrainingResult ?? string.Empty,
                TrainingLocation = entity.TrainingLocation ?? string.Empty,
                TrainingContent = entity.TrainingContent ?? string.Empty,
                Remark = entity.Remark ?? string.Empty,
                CreationTime = entity.CreationTime,
                CreatorName = entity.CreatorName ?? string.Empty,
            };
        }

        public Guid SaveTraining(MobileTrainingSaveParam param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }
            // PlanName is required. Every other text field is coalesced to an empty string.
            if (string.IsNullOrWhiteSpace(param.PlanName))
            {
                throw new ArgumentException("培训主题不能为空");
            }
            string tenantId = CurrentUser.TenantId;

            GspTrainingRecordEntity entity;
            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out var existingId))
            {
                entity = BaseDal.Orm.Select<GspTrainingRecordEntity>()
                    .Where(x => x.TenantId == tenantId)
                    .Where(x => x.IsDeleted == false)
                    .Where(x => x.Id == existingId)
                    .ToOne();
                if (entity == null)
                {
                    throw new Exception("待修改的培训记录不存在");
                }
            }
            else
            {
                entity = new GspTrainingRecordEntity
                {
                    Id = Guid.NewGuid(),
                    TenantId = tenantId
                };
            }

            // A default TrainingDate becomes the current time.
            entity.TrainingDate = param.TrainingDate == default(DateTime) ? DateTime.Now : param.TrainingDate;
            entity.PlanId = param.PlanId ?? string.Empty;
            entity.PlanName = param.PlanName ?? string.Empty;
            entity.InstructorId = param.InstructorId ?? string.Empty;
            entity.InstructorName = param.InstructorName ?? string.Empty;
            entity.TrainingTraineesId = param.TrainingTraineesId ?? string.Empty;
            entity.TrainingTraineesName = param.TrainingTraineesName ?? string.Empty;
            entity.TrainingTraineesDept = param.TrainingTraineesDept ?? string.Empty;
            entity.TeachingMethod = param.TeachingMethod ?? string.Empty;
            entity.TrainingHours = param.TrainingHours;
            entity.TrainingResult = param.TrainingResult ?? string.Empty;
            entity.TrainingLocation = param.TrainingLocation ?? string.Empty;
            entity.TrainingContent = param.TrainingContent ?? string.Empty;
            entity.Remark = param.Remark ?? string.Empty;

            if (!string.IsNullOrEmpty(param.Id) && Guid.TryParse(param.Id, out _))
            {
                BaseDal.Orm.Update<GspTrainingRecordEntity>().SetSource(entity).ExecuteAffrows();
            }
            else
            {
                BaseDal.Orm.Insert(entity).ExecuteAffrows();
            }

            return entity.Id;
        }

        public bool DeleteTraining(Guid id)
        {
            string tenantId = CurrentUser.TenantId;
            // Soft delete, scoped to the tenant. Returns false when no row with this id exists
            // there.
            int n = BaseDal.Orm.Update<GspTrainingRecordEntity>()
                .Set(x => x.IsDeleted, true)
                .Set(x => x.LastModificationTime, DateTime.Now)
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.Id == id)
                .ExecuteAffrows();
            return n > 0;
        }

        // ================================================================
        // 不合格药品记录
        // ================================================================

        public MobileDefectiveDrugListResultDto GetDefectiveDrugList(
            string keyword,
            System.DateTime? startDate,
            System.DateTime? endDate,
            int limit)
        {
            var tenantId = CurrentUser.TenantId;
            // Clamps limit to the range 1 to 500, so 0 becomes 1 and 1000 becomes 500.
            int safeLimit = System.Math.Max(1, System.Math.Min(limit, 500));

            // 基础条件：不合格记录
            var query = BaseDal.Orm.Select<GspReceivingInspectionEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.InspectionResult == "不合格");

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // The trimmed keyword matches as a substring of goods name, batch number or goods
                // code.
                var kw = keyword.Trim();
                query = query.Where(x =>
                    x.GoodName.Contains(kw) ||
                    x.BatchNo.Contains(kw) ||
                    x.GoodCode.Contains(kw));
            }

            // 按时间范围过滤
            if (startDate.HasValue)
            {
                var start = startDate.Value.Date;
                query = query.Where(x => x.InspectionDate >= start);
            }
            if (endDate.HasValue)
            {
                // endDate is inclusive: the bound is the next day's midnight, so checks at any
                // time on the end date are kept.
                var end = endDate.Value.Date.AddDays(1); // 包含当天
                query = query.Where(x => x.InspectionDate < end);
            }

            // 查询列表
            var rows = query
                .OrderByDescending(x => x.InspectionDate)
                .Take(safeLimit)
                .ToList();

            // 统计
            long totalCount = BaseDal.Orm.Select<GspReceivingInspectionEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.InspectionResult == "不合格")
                .Count();

            // Like the total, this count is tenant-wide and ignores the keyword and date filters,
            // so the counters describe all unqualified records, not just the current page.
            long processedCount = BaseDal.Orm.Select<GspReceivingInspectionEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.InspectionResult == "不合格")
                .Where(x => x.ProcessingMeasures != null && x.ProcessingMeasures != "")
                .Count();

            // 近 30 日不合格数量（基于当前日期动态计算）
            var thirtyDaysAgo = System.DateTime.Now.Date.AddDays(-30);
            // Counts from midnight 30 days ago, with no upper bound, so a future-dated record also
            // counts.
            long thirtyDaysCount = BaseDal.Orm.Select<GspReceivingInspectionEntity>()
                .Where(x => x.TenantId == tenantId)
                .Where(x => x.IsDeleted == false)
                .Where(x => x.InspectionResult == "不合格")
                .Where(x => x.InspectionDate >= thirtyDaysAgo)
                .Count();

            // A default ExpiryDate goes out as null. HandleStatus is "Processed" once the measures
            // have any non-blank text.
            var items = rows.Select(r => new MobileDefectiveDrugListItemDto
            {
                Id = r.Id.ToString(),
                GoodCode = r.GoodCode ?? string.Empty,
                GoodName = r.GoodName ?? string.Empty,
                Specification = r.Specification ?? string.Empty,
                Manufacturer = r.Manufacturer ?? string.Empty,
                SupplierName = r.SupplierName ?? string.Empty,
                BatchNo = r.BatchNo ?? string.Empty,
                Quantity = r.Quantity,
                Unit = r.Unit ?? string.Empty,
                ExpiryDate = r.ExpiryDate == default(System.DateTime) ? (System.DateTime?)null : r.ExpiryDate,
                InspectionDate = r.InspectionDate,
                UnqualifiedSituation = r.UnqualifiedSituation ?? string.Empty,
                ProcessingMeasures = r.ProcessingMeasures ?? string.Empty,
                InspectorName = r.InspectorName ?? string.Empty,
                Remark = r.Remark ?? string.Empty,
                HandleStatus = string.IsNullOrWhiteSpace(r.ProcessingMeasures)
                    ? "Pending"
                    : "Processed",
            }).ToList();

            // PendingCount is derived as total minus processed, and the long counts are cast to
            // int for the DTO.
            return new MobileDefectiveDrugListResultDto
            {
                TotalCount = (int)totalCount,
                ProcessedCount = (int)processedCount,
                PendingCount = (int)(totalCount - processedCount),
                ThirtyDaysCount = (int)thirtyDaysCount,
                Items = items,
            };
        }
    }
}
