/*
 * Keeps a per-tenant queue of trace-code upload rows in table qwx_trace_upload_queue, using
 * FreeSql through the inherited Orm member. Rows enter with a status (pending by default) through
 * InsertQueueItem. GetPendingEntities, GetBillEntities and GetProcessingItems read them back, and
 * the update methods move them to new statuses by Id, by bill code, or by a subset of trace codes
 * within a bill. ResetFailedToPending returns failed rows to pending. Statuses are plain strings:
 * "pending", "processing" and "failed" are matched literally, and the statistics methods count any
 * other value as done or success. Every method except GetPagedAsync catches exceptions and returns
 * false, 0, an empty list or zero counts, so a failure looks the same as finding nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using FreeSql;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// Raw SQL methods name the table directly, while the entity-based methods rely on the mapping
    /// of TraceUploadQueueEntity.
    /// </summary>
    public class TraceUploadQueueDal : BaseDal
    {
        /// <summary>
        /// 插入上传队列（默认 status=pending）
        /// </summary>
        public bool InsertQueueItem(TraceUploadQueueItem item)
        {
            // A null error message is stored as database NULL in UploadResult rather than as empty
            // text.
            return InsertQueueItem(item, "pending", null);
        }

        /// <summary>
        /// 插入上传队列（指定状态和错误信息，使用 FreeSql 拼装 SQL）
        /// </summary>
        public bool InsertQueueItem(TraceUploadQueueItem item, string status, string errorMsg)
        {
            try
            {
                // Nullable strings become "" so those columns get empty text, while a null error,
                // BillTime or ProcessTime becomes DBNull. CreationTime comes from the local clock
                // at insert time, not from the item. IsReturn is stored as 1 or 0.
                var cols = new Dictionary<string, object>
                {
                    ["Id"] = item.Id,
                    ["TenantId"] = item.TenantId,
                    ["OrderNo"] = item.OrderNo,
                    ["OriginalOrderNo"] = item.OriginalOrderNo ?? "",
                    ["GoodCode"] = item.GoodCode,
                    ["GoodName"] = item.GoodName,
                    ["TraceCode"] = item.TraceCode,
                    ["Quantity"] = item.Quantity,
                    ["SaleTime"] = item.SaleTime,
                    ["IsReturn"] = item.IsReturn ? 1 : 0,
                    ["UploadStatus"] = status,
                    ["UploadResult"] = (object)errorMsg ?? DBNull.Value,
                    ["CreationTime"] = DateTime.Now,
                    ["UploadType"] = item.UploadType ?? "Retail",
                    ["BillType"] = item.BillType,
                    ["BillCode"] = item.BillCode ?? "",
                    ["BillTime"] = item.BillTime.HasValue ? (object)item.BillTime.Value : DBNull.Value,
                    ["FromUserId"] = item.FromUserId ?? "",
                    ["ToUserId"] = item.ToUserId ?? "",
                    ["PhysicType"] = item.PhysicType,
                    ["TraceCodes"] = item.TraceCodes ?? "",
                    ["PlatformBillId"] = item.PlatformBillId ?? "",
                    ["ProcessTime"] = item.ProcessTime.HasValue ? (object)item.ProcessTime.Value : DBNull.Value,
                };

                // The affected-row count is discarded, so true only means that no exception was
                // thrown.
                Orm.InsertDict(cols)
                   .AsTable("qwx_trace_upload_queue")
                   .ExecuteAffrows();
                return true;
            }
            catch
            {
                // Any exception, such as a duplicate Id or a lost connection, ends here as false.
                return false;
            }
        }

        /// <summary>
        /// 获取最近上传记录
        /// </summary>
        public List<TraceUploadRecord> GetRecentUploads(string tenantId, int limit = 20)
        {
            try
            {
                // Rows come newest first, at most limit of them. Only the selected columns are
                // filled, so BillTime stays null on these records.
                return Orm.Ado.Query<TraceUploadRecord>(
                    "SELECT Id, OrderNo, BillCode, GoodName, TraceCode, Quantity, UploadStatus, CreationTime, IsReturn FROM qwx_trace_upload_queue WHERE TenantId = ?tid ORDER BY CreationTime DESC LIMIT ?limit",
                    new { tid = tenantId, limit = limit }
                );
            }
            catch
            {
                return new List<TraceUploadRecord>();
            }
        }

        /// <summary>
        /// 重置失败任务为待处理
        /// </summary>
        public int ResetFailedToPending(string tenantId)
        {
            try
            {
                // Only this tenant's rows with status 'failed' change, and their UploadResult text
                // is left in place. The return value is the number of rows changed.
                return Orm.Ado.ExecuteNonQuery(
                    "UPDATE qwx_trace_upload_queue SET UploadStatus = 'pending' WHERE TenantId = ?tid AND UploadStatus = 'failed'",
                    new { tid = tenantId }
                );
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 分页查询上传队列
        /// </summary>
        public async Task<(List<TraceUploadQueueEntity> Items, long Total)> GetPagedAsync(
            string tenantId, string status, OrderType orderType, string billCode, string traceCode,
            DateTime? start, DateTime? end, int pageIndex, int pageSize)
        {
            // Each WhereIf filter is added only when its argument is set. A blank status or
            // OrderType.NULL applies no filter. billCode and traceCode match as substrings. start
            // and end are both inclusive bounds on CreationTime.
            var q = Orm.Select<TraceUploadQueueEntity>()
                .Where(x => x.TenantId == tenantId)
                .WhereIf(!string.IsNullOrWhiteSpace(status), x => x.UploadStatus == status)
                .WhereIf(orderType != OrderType.NULL, x => (int)x.OrderType == (int)orderType)
                .WhereIf(!string.IsNullOrWhiteSpace(billCode), x => x.BillCode.Contains(billCode))
                .WhereIf(!string.IsNullOrWhiteSpace(traceCode), x => x.TraceCode.Contains(traceCode))
                .WhereIf(start.HasValue, x => x.CreationTime >= start.Value)
                .WhereIf(end.HasValue, x => x.CreationTime <= end.Value);

            // The count runs on the filtered query before paging, so Total covers every matching
            // row, not just this page.
            var total = await q.CountAsync();
            // Paging values are corrected only after counting. For example, pageIndex 0 with
            // pageSize 0 returns page 1 with 20 rows.
            if (pageIndex < 1) pageIndex = 1;
            if (pageSize < 1) pageSize = 20;

            var rows = await q.OrderByDescending(x => x.CreationTime)
                .Page(pageIndex, pageSize)
                .ToListAsync();

            return (rows, total);
        }

        /// <summary>
        /// 获取上传统计（指定时间范围，按状态和退货聚合）
        /// </summary>
        public TraceUploadStats GetUploadStats(string tenantId, DateTime dayStart, DateTime dayEnd)
        {
            var stats = new TraceUploadStats();
            try
            {
                // The time range is half-open: dayStart is included and dayEnd is excluded.
                // Grouping by status and IsReturn means one status can produce two rows.
                var rows = Orm.Select<TraceUploadQueueEntity>()
                    .Where(x => x.TenantId == tenantId && x.CreationTime >= dayStart && x.CreationTime < dayEnd)
                    .GroupBy(x => new { x.UploadStatus, x.IsReturn })
                    .ToList(g => new { g.Key.UploadStatus, g.Key.IsReturn, Cnt = g.Count() });

                foreach (var row in rows)
                {
                    var status = row.UploadStatus ?? "";
                    var cnt = row.Cnt;
                    stats.Total += cnt;
                    // ReturnCount overlaps the status counts and is not added to Total a second
                    // time.
                    if (row.IsReturn) stats.ReturnCount += cnt;

                    // Any status other than pending or failed, including processing, counts as
                    // Success. Example: (pending,false,3), (pending,true,1), (processing,false,2)
                    // gives Total 6, Pending 4, ReturnCount 1, Success 2.
                    if (status == "pending") stats.Pending += cnt;
                    else if (status == "failed") stats.Failed += cnt;
                    else stats.Success += cnt;
                }
            }
            catch { }
            return stats;
        }

        /// <summary>
        /// 按状态统计数量
        /// </summary>
        public (int Pending, int Processing, int Done, int Failed) GetStatusCounts(string tenantId)
        {
            try
            {
                // Grouping is by status alone across the tenant's whole history, with no time
                // range.
                var rows = Orm.Select<TraceUploadQueueEntity>()
                    .Where(x => x.TenantId == tenantId)
                    .GroupBy(x => x.UploadStatus)
                    .ToList(g => new { Status = g.Key, Cnt = g.Count() });

                int pending = 0, processing = 0, done = 0, failed = 0;
                foreach (var row in rows)
                {
                    // A null status is treated as "" and therefore falls into the default branch.
                    switch (row.Status ?? "")
                    {
                        case "pending": pending = row.Cnt; break;
                        case "processing": processing = row.Cnt; break;
                        case "failed": failed = row.Cnt; break;
                        // The named cases can assign directly because each status forms one group.
                        // Every other status adds to done, so groups "success" 5, "done" 2 and
                        // null 1 give done 8.
                        default: done += row.Cnt; break;
                    }
                }
                return (pending, processing, done, failed);
            }
            catch { return (0, 0, 0, 0); }
        }

        /// <summary>
        /// 按单号更新状态
        /// </summary>
        public int UpdateUploadStatusByBillCode(string billCode, string tenantId, string status,
            string platformBillId = null, string errorMsg = null)
        {
            try
            {
                // UploadStatus is always written. PlatformBillId and UploadResult are added only
                // when their arguments are non-empty, so passing null or "" leaves the stored
                // values unchanged rather than clearing them.
                var sets = new List<string> { "UploadStatus = ?status" };
                var parms = new Dictionary<string, object>
                {
                    ["status"] = status,
                    ["billCode"] = billCode,
                    ["tid"] = tenantId
                };
                if (!string.IsNullOrEmpty(platformBillId))
                {
                    sets.Add("PlatformBillId = ?pbid");
                    parms["pbid"] = platformBillId;
                }
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    sets.Add("UploadResult = ?err");
                    parms["err"] = errorMsg;
                }
                // Only fixed column names are joined into the SQL, and every value travels as a
                // named parameter. Every row of the bill in this tenant is updated, whatever its
                // trace code.
                var sql = $"UPDATE qwx_trace_upload_queue SET {string.Join(", ", sets)} WHERE BillCode = ?billCode AND TenantId = ?tid";
                return Orm.Ado.ExecuteNonQuery(sql, (object)parms);
            }
            catch { return 0; }
        }

        /// <summary>
        /// 按ID更新上传状态
        /// </summary>
        public int UpdateUploadStatusById(string id, string status, string errorMsg = null, DateTime? processTime = null)
        {
            try
            {
                // Matching is by Id alone, with no tenant condition. ProcessTime and UploadResult
                // are written only when supplied.
                var sets = new List<string> { "UploadStatus = ?status" };
                var parms = new Dictionary<string, object>
                {
                    ["status"] = status,
                    ["id"] = id
                };
                if (processTime.HasValue)
                {
                    sets.Add("ProcessTime = ?pt");
                    parms["pt"] = processTime.Value;
                }
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    sets.Add("UploadResult = ?err");
                    parms["err"] = errorMsg;
                }
                var sql = $"UPDATE qwx_trace_upload_queue SET {string.Join(", ", sets)} WHERE Id = ?id";
                return Orm.Ado.ExecuteNonQuery(sql, (object)parms);
            }
            catch { return 0; }
        }

        /// <summary>
        /// 获取处理中的记录
        /// </summary>
        public List<TraceUploadRecord> GetProcessingItems(string tenantId, int limit = 50)
        {
            try
            {
                // Oldest rows come first, so the longest-waiting rows are handled first. Only Id,
                // BillCode, BillTime and UploadStatus are filled on each record.
                return Orm.Ado.Query<TraceUploadRecord>(
                    "SELECT Id, BillCode, BillTime, UploadStatus FROM qwx_trace_upload_queue WHERE TenantId = ?tid AND UploadStatus = 'processing' ORDER BY CreationTime ASC LIMIT ?limit",
                    new { tid = tenantId, limit = limit }
                );
            }
            catch
            {
                return new List<TraceUploadRecord>();
            }
        }

        /// <summary>
        /// 按溯源码子集更新该单上传状态（不影响其他码的状态）
        /// </summary>
        public int UpdateCodeStatusByCodes(string billCode, string tenantId,
            List<string> codes, string status, string errorMsg = null)
        {
            // A null or empty code list returns 0 without touching the database.
            if (codes == null || codes.Count == 0) return 0;
            try
            {
                // codes.Contains becomes a set-membership test on TraceCode, so other rows of the
                // same bill keep their status.
                var rows = Orm.Update<TraceUploadQueueEntity>()
                    .Set(x => x.UploadStatus, status)
                    .Where(x => x.BillCode == billCode && x.TenantId == tenantId && codes.Contains(x.TraceCode));
                // The error text is set only when it is non-empty. Otherwise the existing
                // UploadResult stays.
                if (!string.IsNullOrEmpty(errorMsg))
                    rows.Set(x => x.UploadResult, errorMsg);
                return rows.ExecuteAffrows();
            }
            catch { return 0; }
        }

        /// <summary>
        /// 查询租户下所有 pending 状态的队列记录
        /// </summary>
        public List<TraceUploadQueueEntity> GetPendingEntities(string tenantId, DateTime? startTime = null, int limit = 2000)
        {
            try
            {
                // The startTime filter compares BillTime, or CreationTime when BillTime is null.
                // Results are ordered oldest first and capped at limit, which defaults to 2000.
                return Orm.Select<TraceUploadQueueEntity>()
                    .Where(x => x.TenantId == tenantId && x.UploadStatus == "pending")
                    .WhereIf(startTime.HasValue, x => (x.BillTime ?? x.CreationTime) >= startTime.Value)
                    .OrderBy(x => x.CreationTime)
                    .Limit(limit)
                    .ToList();
            }
            catch { return new List<TraceUploadQueueEntity>(); }
        }

        /// <summary>
        /// 按单号查询该租户下所有队列记录
        /// </summary>
        public List<TraceUploadQueueEntity> GetBillEntities(string billCode, string tenantId)
        {
            try
            {
                // Returns every row of the bill in creation order, with no row limit.
                return Orm.Select<TraceUploadQueueEntity>()
                    .Where(x => x.TenantId == tenantId && x.BillCode == billCode)
                    .OrderBy(x => x.CreationTime)
                    .ToList();
            }
            catch { return new List<TraceUploadQueueEntity>(); }
        }
    }

    /// <summary>
    /// 上传队列插入参数
    /// </summary>
    public class TraceUploadQueueItem
    {
        /// <summary>
        /// The insert writes this Id unchanged, so the caller must supply a distinct value.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public string TenantId { get; set; } = string.Empty;
        public string OrderNo { get; set; } = string.Empty;
        public string OriginalOrderNo { get; set; } = string.Empty;
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string TraceCode { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public DateTime SaleTime { get; set; }
        public bool IsReturn { get; set; }
        /// <summary>
        /// The insert also substitutes "Retail" when this is set to null.
        /// </summary>
        public string UploadType { get; set; } = "Retail";
        /// <summary>1=零售单 2=入库单 3=出库单 4=调拨单 5=盘点单 6=退货单</summary>
        public int BillType { get; set; }
        /// <summary>单据编号（清单号，必填）</summary>
        public string BillCode { get; set; } = string.Empty;
        /// <summary>单据时间（可选）</summary>
        public DateTime? BillTime { get; set; }
        /// <summary>发货人 UserId（调拨单必填）</summary>
        public string FromUserId { get; set; } = string.Empty;
        /// <summary>收货人 UserId（调拨单必填）</summary>
        public string ToUserId { get; set; } = string.Empty;
        /// <summary>出入库类型：1=初始化 2=采购入库 3=销售出库 4=退货入库 9=损坏报损 11=盘点入库 12=盘点出库 99=其他</summary>
        public int PhysicType { get; set; } = 3;
        /// <summary>一单内多码逗号分隔（Qty>1 合并时填充）</summary>
        public string TraceCodes { get; set; } = string.Empty;
        /// <summary>平台返回的 BillID（上传成功后写回）</summary>
        public string PlatformBillId { get; set; } = string.Empty;
        /// <summary>溯源平台处理时间</summary>
        public DateTime? ProcessTime { get; set; }
    }

    /// <summary>
    /// 上传记录（查询结果）
    /// </summary>
    public class TraceUploadRecord
    {
        public string Id { get; set; } = string.Empty;
        public string OrderNo { get; set; } = string.Empty;
        public string BillCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string TraceCode { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string UploadStatus { get; set; } = string.Empty;
        public DateTime CreationTime { get; set; }
        /// <summary>
        /// An int rather than a bool, matching the 1 or 0 the insert stores and the raw queries
        /// read back.
        /// </summary>
        public int IsReturn { get; set; }
        /// <summary>
        /// Only GetProcessingItems selects this column, so other queries leave it null.
        /// </summary>
        public DateTime? BillTime { get; set; }
    }

    /// <summary>
    /// 上传统计
    /// </summary>
    public class TraceUploadStats
    {
        /// <summary>
        /// GetUploadStats keeps Total equal to Pending plus Success plus Failed. ReturnCount is a
        /// separate subset of Total.
        /// </summary>
        public int Total { get; set; }
        public int Pending { get; set; }
        public int Success { get; set; }
        public int Failed { get; set; }
        public int ReturnCount { get; set; }
    }
}
