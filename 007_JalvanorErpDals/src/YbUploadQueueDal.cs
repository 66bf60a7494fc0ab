/*
 * Keeps a per-store queue of rows waiting to be reported, keyed by area code, and reads and
 * updates it through the shared ORM. A worker reads pending rows oldest first, and can re-read a
 * single row by id. It then writes the outcome back through UpdateStatusAsync. Rows move between
 * the status strings "pending", "processing", "success" and "failed". ResetAllFailedToPendingAsync
 * puts failed rows back into the worker's pending read. The admin page lists rows by page with
 * optional filters and counts rows per status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals;

public class YbUploadQueueDal : BaseDal<YbUploadQueueEntity>
{
    public YbUploadQueueDal(IRepositoryBase<YbUploadQueueEntity> repo)
        : base(repo) { }

    /// <summary>
    /// 库存初始化：固定 BillCode = INIT-INVENTORY-{areaCode}，每门店唯一一行。
    /// 首次调用时插入该行；后续调用返回既有行。
    /// </summary>
    public static string InventoryInitBillCode(string areaCode) =>
        "INIT-INVENTORY-" + areaCode;

    /// <summary>
    /// Worker 拉取待处理的上传队列项。
    /// 只拉取 enabledTypes 中启用的报表类型；
    /// 当 enabledTypes 为空时返回空列表。
    /// startTime 非空时，按业务时间（BillTime ?? CreationTime）过滤，
    /// 只拉取该时间点之后的单据。
    /// </summary>
    public async Task<List<YbUploadQueueEntity>> GetPendingAsync(
        string areaCode,
        IReadOnlyCollection<YbReportType> enabledTypes,
        DateTime? startTime = null,
        int limit = 1000
    )
    {
        if (enabledTypes == null || enabledTypes.Count == 0)
        {
            // 没有任何启用的报表类型 → 不拉取任何队列。
            return new List<YbUploadQueueEntity>();
        }
        // The enabled types are copied into a list that the query's Contains filter matches
        // ReportType against.
        var types = enabledTypes.ToList();
        try
        {
            return await Orm.Select<YbUploadQueueEntity>()
                .Where(x =>
                    x.AreaCode == areaCode
                    && x.UploadStatus == "pending"
                    && types.Contains(x.ReportType)
                )
                .WhereIf(startTime.HasValue, x => (x.BillTime ?? x.CreationTime) >= startTime!.Value)
                .OrderBy(x => x.CreationTime)
                .Limit(limit)
                .ToListAsync();
        }
        catch
        {
            // 查询失败时返回空列表，让 Worker 安静跳过。
            return new List<YbUploadQueueEntity>();
        }
    }

    /// <summary>
    /// 库存初始化入队：门店级只插入一次，返回既有或新插入的行。
    /// 这里只确保行存在；是否真的上报由调用方/Worker 决定。
    /// </summary>
    public async Task<YbUploadQueueEntity?> EnsureInventoryInitRowAsync(string areaCode)
    {
        var billCode = InventoryInitBillCode(areaCode);
        // The lookup matches on area, report type and the fixed bill code. Repeated calls
        // therefore find the first inserted row instead of adding another.
        var exist = await Orm.Select<YbUploadQueueEntity>()
            .Where(x =>
                x.AreaCode == areaCode && x.ReportType == YbReportType.Inventory && x.BillCode == billCode
            ).FirstAsync();
        if (exist != null) return exist;

        var row = new YbUploadQueueEntity
        {
            AreaCode = areaCode,
            OrderType = (OrderType)(-1),
            ReportType = YbReportType.Inventory,
            BillCode = billCode,
            BillTime = null,
            UploadStatus = "pending",
            RetryCount = 0,
        };
        await Repo.InsertAsync(row);
        return row;
    }

    /// <summary>
    /// Worker 用：按主键刷新一行。
    /// </summary>
    public Task<YbUploadQueueEntity?> GetByIdAsync(Guid id)
    {
        return Orm.Select<YbUploadQueueEntity>()
            .Where(x => x.Id == id)
            .FirstAsync();
    }

    public async Task UpdateStatusAsync(
        Guid id,
        string status,
        string? errorMsg = null,
        string? platformBillId = null,
        DateTime? reportTime = null,
        bool incrementRetry = false
    )
    {
        // The status is always written. Each optional field below is written only when supplied,
        // and otherwise keeps its stored value.
        var update = Orm.Update<YbUploadQueueEntity>()
            .Set(x => x.UploadStatus, status)
            .Where(x => x.Id == id);
        // Null leaves the stored message unchanged, but an empty string overwrites it. Callers can
        // therefore clear an old error by passing "".
        if (errorMsg != null)
        {
            update = update.Set(x => x.ErrorMsg, errorMsg);
        }
        // An empty or null platform bill id is skipped, so an earlier id is never blanked here.
        if (!string.IsNullOrEmpty(platformBillId))
        {
            update = update.Set(x => x.PlatformBillId, platformBillId);
        }
        if (reportTime.HasValue)
        {
            update = update.Set(x => x.ReportTime, reportTime.Value);
        }
        if (incrementRetry)
        {
            // The increment is expressed against the column, so it adds one to the stored count
            // instead of to a value read earlier.
            update = update.Set(x => x.RetryCount + 1);
        }
        await update.ExecuteAffrowsAsync();
    }

    /// <summary>
    /// 把当前门店所有失败的队列行重置为 pending，让 Worker 下一轮重新上传。
    /// 适用场景：全局关闭上传一段时间，这期间所有上传都失败了，
    ///          重新打开时通过此方法把失败的都拉回重试；或运维临时换端点后想全量重发。
    /// 返回被改为 pending 的行数。
    /// </summary>
    public async Task<int> ResetAllFailedToPendingAsync(string areaCode)
    {
        // The error text is cleared, but RetryCount is left as it was, so retries counted before
        // the reset still count.
        return await Orm.Update<YbUploadQueueEntity>()
            .Set(x => x.UploadStatus, "pending")
            .Set(x => x.ErrorMsg, string.Empty)
            .Where(x => x.AreaCode == areaCode && x.UploadStatus == "failed")
            .ExecuteAffrowsAsync();
    }

    /// <summary>
    /// 分页查询上传队列（管理后台「上传队列」页专用）。<br />
    /// 所有条件均为可选：空值、单据类型为 <c>-1</c> 或报表类型为 <c>None</c> 时跳过。
    /// <para><paramref name="pageIndex"/> 从 <c>1</c> 开始；<para><paramref name="pageSize"/> 非法时按 20 处理。</para></para>
    /// </summary>
    public async Task<(List<YbUploadQueueEntity> Items, long Total)> GetPagedAsync(
        string? status,
        OrderType orderType,
        YbReportType reportType,
        string? billCode,
        DateTime? start,
        DateTime? end,
        int pageIndex,
        int pageSize
    )
    {
        // 查询条件：状态 / 单据类型 / 报表类型枚举 + 按 BillCode 模糊匹配 + 创建时间范围。
        var query = Orm.Select<YbUploadQueueEntity>()
            .WhereIf(!string.IsNullOrWhiteSpace(status), x => x.UploadStatus == status)
            .WhereIf(orderType != (OrderType)(-1), x => x.OrderType == orderType)
            .WhereIf(reportType != YbReportType.None, x => x.ReportType == reportType)
            .WhereIf(
                !string.IsNullOrWhiteSpace(billCode),
                x => x.BillCode.Contains(billCode!)
            )
            .WhereIf(start.HasValue, x => x.CreationTime >= start!.Value)
            .WhereIf(end.HasValue, x => x.CreationTime <= end!.Value);

        // 总行数与当前页数据分别执行。
        var total = await query.CountAsync();
        var items = await query
            .OrderByDescending(x => x.CreationTime)
            .Page(pageIndex < 1 ? 1 : pageIndex, pageSize < 1 ? 20 : pageSize)
            .ToListAsync();
        return (items, total);
    }

    /// <summary>
    /// 按状态聚合队列行数，用于管理后台四张统计卡（待上传 / 上传中 / 已成功 / 失败）。<br />
    /// <c>areaCode</c> 可选：空表示跨门店合计。
    /// </summary>
    public async Task<(int Pending, int Processing, int Success, int Failed)> GetStatusCountsAsync(string? areaCode = null)
    {
        try
        {
            var grouped = await Orm.Select<YbUploadQueueEntity>()
                .WhereIf(!string.IsNullOrWhiteSpace(areaCode), x => x.AreaCode == areaCode!)
                .GroupBy(x => x.UploadStatus)
                .ToListAsync(g => new
                {
                    Status = g.Key,
                    Cnt = g.Count()
                });
            var pending = 0;
            var processing = 0;
            var success = 0;
            var failed = 0;
            // Statuses other than the four named ones are ignored, and a status with no rows stays
            // 0.
            foreach (var row in grouped)
            {
                switch (row.Status)
                {
                    case "pending": pending = row.Cnt; break;
                    case "processing": processing = row.Cnt; break;
                    case "success": success = row.Cnt; break;
                    case "failed": failed = row.Cnt; break;
                }
            }
            return (pending, processing, success, failed);
        }
        catch
        {
            // Any query failure yields all-zero counts, so the cards show zeros instead of an
            // error.
            return (0, 0, 0, 0);
        }
    }
}
