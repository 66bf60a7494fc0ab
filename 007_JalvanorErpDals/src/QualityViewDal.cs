/*
 * Serves tenant-scoped reads and writes for quality-management records: paged searches,
 * single-record lookups, temperature-log helpers, a generic save, a string-keyed soft delete and a
 * user dropdown. Most list methods build one FreeSql select with the same steps: tenant and
 * not-deleted filter, optional keyword match across a few text columns, an optional date window on
 * one date column, then newest-created-first ordering, a total count and one page. The total comes
 * back beside the page so a caller can show a pager without a second query. The tenant id is read
 * from the injected current user each time a query is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 综合质量管理数据访问层
    /// </summary>
    public class QualityViewDal : BaseDal
    {
        /// <summary>
        /// Each tenant filter and tenant-matched update in this class reads TenantId from this
        /// object when the query is built, not once at construction.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public QualityViewDal(ICurrentUser currentUser)
        {
            // A null user fails here, at construction, rather than later inside the first query.
            this.CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        #region 药品召回

        /// <summary>
        /// Pages drug recall rows of the current tenant; the keyword is matched as a substring of
        /// drug name, batch number, manufacturer or the DRNo column, and the date window applies to
        /// RecallDate.
        /// </summary>
        public (List<GspDrugRecallEntity> Items, long Total) GetDrugRecallList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<GspDrugRecallEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false);

            // Whitespace-only or null keywords add no condition, so an empty search box returns
            // every row in the window.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // Contains becomes a SQL LIKE with the keyword wrapped in wildcards, and the OR
                // makes a row match when any one of the four columns holds it.
                query = query.Where(x => x.DrugName.Contains(keyword) || x.BatchNo.Contains(keyword) || x.Manufacturer.Contains(keyword) || x.DRNo.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                // The start bound keeps its time of day, so a start at 08:00 leaves out earlier
                // rows of that same day.
                query = query.Where(x => x.RecallDate >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                // The end bound is cut to midnight and moved one day on, then used exclusively: an
                // end of day D at 14:30 becomes "before day D+1 at 00:00", which keeps every row
                // of day D whatever its time.
                query = query.Where(x => x.RecallDate < endDate.Value.Date.AddDays(1));
            }

            // Count(out total) runs before Page, so total is the number of all filtered rows, not
            // just this page; with page 3 and pageSize 20, FreeSql's 1-based Page skips 40 rows
            // and returns at most 20.
            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList();
            return (items, total);
        }

        /// <summary>
        /// Same pattern as the recall list, with keyword matched on goods code or batch number and
        /// the window on OrderTime.
        /// </summary>
        public (List<GspClearupbucketEntity> Items, long Total) GetClearupbucketList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<GspClearupbucketEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.GoodCode.Contains(keyword) || x.BatchNo.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.OrderTime >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.OrderTime < endDate.Value.Date.AddDays(1));
            }

            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList();
            return (items, total);
        }

        #endregion

        #region 综合质量管理-配货

        /// <summary>
        /// Filters this entity with the same columns and steps as the clear-up list above, so both
        /// searches behave alike for a given keyword and window.
        /// </summary>
        public (List<GspDressupbucketEntity> Items, long Total) GetDressupbucketList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<GspDressupbucketEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.GoodCode.Contains(keyword) || x.BatchNo.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.OrderTime >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.OrderTime < endDate.Value.Date.AddDays(1));
            }

            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList();
            return (items, total);
        }

        #endregion

        #region 继续教育培训

        /// <summary>
        /// Training plans are matched by plan name, instructor or content text, with the window on
        /// PlanTime.
        /// </summary>
        public (List<GspTrainingPlanEntity> Items, long Total) GetTrainingPlanList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<GspTrainingPlanEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.PlanName.Contains(keyword) || x.InstructorName.Contains(keyword) || x.TrainingContent.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.PlanTime >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.PlanTime < endDate.Value.Date.AddDays(1));
            }

            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList();
            return (items, total);
        }

        /// <summary>
        /// Training records search trainee name, instructor and content; the window applies to
        /// TrainingDate.
        /// </summary>
        public (List<GspTrainingRecordEntity> Items, long Total) GetTrainingRecordList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<GspTrainingRecordEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.TrainingTraineesName.Contains(keyword)
                    || x.InstructorName.Contains(keyword)
                    || x.TrainingContent.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.TrainingDate >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.TrainingDate < endDate.Value.Date.AddDays(1));
            }

            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList();
            return (items, total);
        }

        #endregion

        #region 仓间检查/温湿度/设备维护

        /// <summary>
        /// Only ProblemsFound is searched, so a keyword matches nothing on inspections with that
        /// column empty.
        /// </summary>
        public (List<GspCleaningInspectionEntity> Items, long Total) GetCleaningInspectionList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<GspCleaningInspectionEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.ProblemsFound.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.InspectionDate >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.InspectionDate < endDate.Value.Date.AddDays(1));
            }

            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList();
            return (items, total);
        }

        /// <summary>
        /// The keyword here is a substring of StorageArea, and the window applies to RecordDate.
        /// </summary>
        public (List<GspTemperatureEntity> Items, long Total) GetTemperatureList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<GspTemperatureEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.StorageArea.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.RecordDate >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.RecordDate < endDate.Value.Date.AddDays(1));
            }

            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList();
            return (items, total);
        }

        /// <summary>
        /// Device maintenance is searched by content, found problems, maintenance person and
        /// DeviceNameSnapshot, so a device name matches through the name stored on the row rather
        /// than through any device table.
        /// </summary>
        public (List<GspDeviceMaintenanceDto> Items, long Total) GetDeviceMaintenanceList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<GspDeviceMaintenanceEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.MaintenanceContent.Contains(keyword)
                    || x.FoundProblems.Contains(keyword)
                    || x.MaintenancePersonName.Contains(keyword)
                    || x.DeviceNameSnapshot.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.MaintenanceDate >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.MaintenanceDate < endDate.Value.Date.AddDays(1));
            }

            // ToList<GspDeviceMaintenanceDto> maps each row into the DTO by matching member names
            // while still paging and counting on the entity query.
            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList<GspDeviceMaintenanceDto>();
            return (items, total);
        }

        #endregion

        #region 进货检查/不合格药品

        /// <summary>
        /// Receiving inspections are searched by goods name, batch number or supplier name, with
        /// the window on InspectionDate.
        /// </summary>
        public (List<GspReceivingInspectionEntity> Items, long Total) GetReceivingInspectionList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<GspReceivingInspectionEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.GoodName.Contains(keyword) || x.BatchNo.Contains(keyword) || x.SupplierName.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.InspectionDate >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.InspectionDate < endDate.Value.Date.AddDays(1));
            }

            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList();
            return (items, total);
        }

        public (List<GspReceivingInspectionEntity> Items, long Total) GetDefectiveDrugList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            // Only rows whose InspectionResult equals this literal exactly are kept, so any other
            // text in that column, including extra spaces, leaves the row out of the list and the
            // total.
            var query = Orm.Select<GspReceivingInspectionEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false && x.InspectionResult == "不合格");

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.GoodName.Contains(keyword) || x.BatchNo.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.InspectionDate >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.InspectionDate < endDate.Value.Date.AddDays(1));
            }

            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList();
            return (items, total);
        }

        #endregion

        #region GSP指标统计

        /// <summary>
        /// 获取质量档案列表（含品种名称）
        /// </summary>
        public (List<GspQualityfilesDto> Items, long Total) GetQualityFilesList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            // The goods table is left-joined only to supply the goods name; a quality file with no
            // goods row of the same code and tenant still appears, with nulls on the goods side.
            var query = Orm.Select<GspQualityfilesEntity>()
                .From<GoodsBaseinfoEntity>()
                .LeftJoin((q, g) => q.GoodCode == g.GoodCode && g.TenantId == q.TenantId)
                .Where((q, g) => q.TenantId == this.CurrentUser.TenantId && q.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                // The keyword can hit the joined goods name, so searching a name finds files whose
                // own columns only hold the code.
                query = query.Where((q, g) => q.GoodCode.Contains(keyword)
                    || g.GoodName.Contains(keyword)
                    || q.Characters.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where((q, g) => q.RegisterDate >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where((q, g) => q.RegisterDate < endDate.Value.Date.AddDays(1));
            }

            // The projection runs on the joined query, so paging and counting happen on file rows
            // while GoodName falls back to an empty string when no goods row joined or its name is
            // null.
            var items = query.OrderByDescending((q, g) => q.CreationTime).Count(out total)
                .Page(page, pageSize)
                .ToList((q, g) => new GspQualityfilesDto
                {
                    Id = q.Id,
                    GoodCode = q.GoodCode,
                    GoodName = g == null ? string.Empty : (g.GoodName ?? string.Empty),
                    Characters = q.Characters,
                    Volume = q.Volume,
                    RegisterDate = q.RegisterDate,
                    InQltyChkCase = q.InQltyChkCase,
                    OutQltyChkCase = q.OutQltyChkCase,
                    QltyQueryCase = q.QltyQueryCase,
                    QltyStdChangeCase = q.QltyStdChangeCase,
                    LabelReadmeCase = q.LabelReadmeCase,
                    Remark = q.Remark,
                });

            return (items, total);
        }

        /// <summary>
        /// After-service rows are searched by purchaser name, sale number or goods code, with the
        /// window on EnterTime.
        /// </summary>
        public (List<GspAfterserviceEntity> Items, long Total) GetAfterServiceList(
            string keyword, DateTime? startDate, DateTime? endDate, int page, int pageSize)
        {
            long total = 0;
            var query = Orm.Select<GspAfterserviceEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false);

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                query = query.Where(x => x.PurchaserName.Contains(keyword) || x.SaleNo.Contains(keyword) || x.GoodCode.Contains(keyword));
            }
            if (startDate.HasValue)
            {
                query = query.Where(x => x.EnterTime >= startDate.Value);
            }
            if (endDate.HasValue)
            {
                query = query.Where(x => x.EnterTime < endDate.Value.Date.AddDays(1));
            }

            var items = query.OrderByDescending(x => x.CreationTime).Count(out total)
                .Page(page, pageSize).ToList();
            return (items, total);
        }

        #endregion

        #region 单据详情

        /// <summary>
        /// ToOne yields null when no row has this id for the current tenant; this lookup does not
        /// check IsDeleted, so soft-deleted rows are still returned here.
        /// </summary>
        public GspDrugRecallEntity GetDrugRecallById(Guid id)
        {
            return Orm.Select<GspDrugRecallEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        public GspClearupbucketEntity GetClearupbucketById(Guid id)
        {
            return Orm.Select<GspClearupbucketEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        public GspDressupbucketEntity GetDressupbucketById(Guid id)
        {
            return Orm.Select<GspDressupbucketEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        public GspDeviceEntity GetDeviceById(Guid id)
        {
            return Orm.Select<GspDeviceEntity>()
                .Where(x => x.Id == id).ToOne();
        }

        public GspTrainingPlanEntity GetTrainingPlanById(Guid id)
        {
            return Orm.Select<GspTrainingPlanEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        public GspMtmainEntity GetMtmainById(Guid id)
        {
            return Orm.Select<GspMtmainEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        public GspDeviceMaintenanceEntity GetDeviceMaintenanceById(Guid id)
        {
            return Orm.Select<GspDeviceMaintenanceEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        public GspClearingReviewEntity GetClearingReviewById(Guid id)
        {
            return Orm.Select<GspClearingReviewEntity>()
                .Where(x => x.Id == id).ToOne();
        }

        public GspLoadingReviewEntity GetLoadingReviewById(Guid id)
        {
            return Orm.Select<GspLoadingReviewEntity>()
                .Where(x => x.Id == id).ToOne();
        }

        public GspCleaningInspectionEntity GetCleaningInspectionById(Guid id)
        {
            return Orm.Select<GspCleaningInspectionEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        public GspTemperatureEntity GetTemperatureById(Guid id)
        {
            return Orm.Select<GspTemperatureEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        public GspTrainingRecordEntity GetTrainingRecordById(Guid id)
        {
            return Orm.Select<GspTrainingRecordEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        public GspReceivingInspectionEntity GetReceivingInspectionById(Guid id)
        {
            return Orm.Select<GspReceivingInspectionEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        public GspAfterserviceEntity GetAfterserviceById(Guid id)
        {
            return Orm.Select<GspAfterserviceEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        #endregion

        #region 质量档案

        /// <summary>
        /// Like the other lookups above, this returns null on no match and ignores the IsDeleted
        /// flag.
        /// </summary>
        public GspQualityfilesEntity GetQualityfilesById(Guid id)
        {
            return Orm.Select<GspQualityfilesEntity>()
                .Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ToOne();
        }

        #endregion

        #region 通用辅助

        /// <summary>
        /// 根据商品编码获取商品名称
        /// </summary>
        public string GetGoodsNameByCode(string goodCode)
        {
            // A blank code short-circuits to an empty string without querying.
            if (string.IsNullOrWhiteSpace(goodCode)) return string.Empty;
            // First with a selector reads only GoodName of the first matching row; when none
            // matches or the name is null, the caller still gets an empty string, never null.
            return Orm.Select<GoodsBaseinfoEntity>()
                .Where(g => g.TenantId == this.CurrentUser.TenantId && g.GoodCode == goodCode)
                .First(g => g.GoodName) ?? string.Empty;
        }

        /// <summary>
        /// 获取存储区域最新一条温湿度记录的记录日期
        /// </summary>
        public DateTime? GetTemperatureLastRecordDate(string storageArea)
        {
            // Ordering by RecordDate descending and taking the first value gives the latest record
            // date of the area among the current tenant's rows that are not deleted.
            var lastRecord = Orm.Select<GspTemperatureEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false)
                .Where(x => x.StorageArea == storageArea)
                .OrderByDescending(x => x.RecordDate)
                .First(x => x.RecordDate);
            // With no matching row First returns the default DateTime, which is turned into null
            // here; a row stored with that same minimum value would also read as null.
            return lastRecord == default ? (DateTime?)null : lastRecord;
        }

        /// <summary>
        /// 获取存储区域在日期范围内已有的记录日期集合（用于过滤已存在的记录）
        /// </summary>
        public List<DateTime> GetTemperatureRecordedDates(string storageArea, DateTime startDate, DateTime endDate)
        {
            // Both bounds are cut to whole days and the end is exclusive after adding one day, so
            // a range from day A to day B covers every time on A through B.
            return Orm.Select<GspTemperatureEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false)
                .Where(x => x.StorageArea == storageArea)
                .Where(x => x.RecordDate >= startDate.Date && x.RecordDate < endDate.Date.AddDays(1))
                .ToList(x => x.RecordDate)
                .Select(d => d.Date)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// 批量插入温湿度记录（FreeSql 原生批量插入）
        /// </summary>
        public int BatchInsertTemperature(List<GspTemperatureEntity> entities)
        {
            // Null or empty input returns 0 without touching the database.
            if (entities == null || entities.Count == 0) return 0;
            // All given rows go in one insert command, and the return is the affected row count
            // reported by the database.
            return Orm.Insert<GspTemperatureEntity>(entities)
                .ExecuteAffrows();
        }

        /// <summary>
        /// Writes the entity exactly as given, without setting tenant, deleted flag or timestamps;
        /// the caller chooses update or insert through isEdit.
        /// </summary>
        public void SaveEntity<T>(T entity, bool isEdit) where T : class
        {
            if (isEdit)
            {
                // SetSource updates the row that has the entity's primary key with the entity's
                // values, and the affected count is discarded, so an edit that matches no row
                // passes silently.
                Orm.Update<T>().SetSource(entity).ExecuteAffrows();
            }
            else
            {
                Orm.Insert(entity).ExecuteAffrows();
            }
        }

        /// <summary>
        /// Marks one row deleted by setting IsDeleted to true, leaving the row in place; the string
        /// picks the table, and the result is the affected row count.
        /// </summary>
        public int SoftDelete(string entityType, Guid id)
        {
            // The keys are exact, case-sensitive entity names without the Entity suffix; no check
            // of IsDeleted is made, so deleting an already deleted row still reports 1.
            switch (entityType)
            {
                case "GspDrugRecall": return Orm.Update<GspDrugRecallEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspClearupbucket": return Orm.Update<GspClearupbucketEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspDressupbucket": return Orm.Update<GspDressupbucketEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspDevice": return Orm.Update<GspDeviceEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id).ExecuteAffrows();
                case "GspTrainingPlan": return Orm.Update<GspTrainingPlanEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspMtmain": return Orm.Update<GspMtmainEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspDeviceMaintenance": return Orm.Update<GspDeviceMaintenanceEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspClearingReview": return Orm.Update<GspClearingReviewEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id).ExecuteAffrows();
                case "GspLoadingReview": return Orm.Update<GspLoadingReviewEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id).ExecuteAffrows();
                case "GspCleaningInspection": return Orm.Update<GspCleaningInspectionEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspTemperature": return Orm.Update<GspTemperatureEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspTrainingRecord": return Orm.Update<GspTrainingRecordEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspStaffMedical": return Orm.Update<GspStaffMedicalEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id).ExecuteAffrows();
                case "GspReceivingInspection": return Orm.Update<GspReceivingInspectionEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspQualityfiles": return Orm.Update<GspQualityfilesEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                case "GspAfterservice": return Orm.Update<GspAfterserviceEntity>().Set(x => x.IsDeleted, true).Where(x => x.Id == id && x.TenantId == this.CurrentUser.TenantId).ExecuteAffrows();
                // An unknown key changes nothing and returns 0, which the caller cannot tell apart
                // from an id that matched no row.
                default: return 0;
            }
        }

        /// <summary>
        /// 获取用户下拉列表
        /// </summary>
        public List<UserAccountDropdownDto> GetUsersDropdown()
        {
            // Lists the current tenant's users that are not deleted, sorted by UserCode, reading
            // only the id, code and name columns into the dropdown DTO.
            return Orm.Select<UserAccountEntity>()
                .Where(x => x.TenantId == this.CurrentUser.TenantId && x.IsDeleted == false)
                .OrderBy(x => x.UserCode)
                .ToList(x => new UserAccountDropdownDto
                {
                    Id = x.Id,
                    UserCode = x.UserCode,
                    UserName = x.UserName
                });
        }

        public GspMtmainDto GetMtmainDtoById(Guid id)
        {
            // ToOne<GspMtmainDto> maps the single match into the DTO by member name and returns
            // null when the id is not found for this tenant.
            return Orm.Select<GspMtmainEntity>()
                .Where(it => it.Id == id && it.TenantId == CurrentUser.TenantId)
                .ToOne<GspMtmainDto>();
        }
        #endregion
    }
}
