/*
 * Stores and queries database backup records. Each record carries a tenant, a backup time and
 * type, a local file path in BackupFilePatch, a soft-delete flag and cloud upload fields. Records
 * are inserted with InsertRecord, then given a file path and a cloud status by the two update
 * methods. Every query except the re-read in InsertRecord skips soft-deleted rows, and
 * GetPendingCloudUpload lists live records with a file whose cloud status is not Success.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Dals;

public class DbBackupDal : BaseCommonDal<DbBackupRecordEntity, DbBackupRecordDto> {
    /// <summary>
    /// Adds nothing to the base Create; it only forwards the call.
    /// </summary>
    public override DbBackupRecordDto Create(BaseParam<DbBackupRecordDto> input) {
        return base.Create(input);
    }

    /// <summary>
    /// 插入备份记录，返回插入后的完整实体（含 BackupFilePatch 等字段）
    /// </summary>
    public DbBackupRecordEntity InsertRecord(DbBackupRecordEntity entity) {
        // The entity's Id must be set before inserting, because the record is read back by that
        // Id; the re-read returns the row as stored, including any values the database filled in.
        Orm.Insert(entity)
            .ExecuteAffrows();

        return Orm.Select<DbBackupRecordEntity>()
            .Where(x => x.Id == entity.Id)
            .ToOne();
    }

    /// <summary>
    /// 按 Id 获取备份记录
    /// </summary>
    public DbBackupRecordEntity GetById(Guid id, string tenantId) {
        // Returns null when the Id is unknown, belongs to another tenant, or the record is
        // soft-deleted.
        return Orm.Select<DbBackupRecordEntity>()
            .Where(x => x.Id == id && x.TenantId == tenantId && x.IsDeleted == false)
            .ToOne();
    }

    /// <summary>
    /// 获取全部未删除备份记录中的有效文件路径集合（OrdinalIgnoreCase）
    /// </summary>
    public HashSet<string> GetAllFilePaths() {
        // Not filtered by tenant, so paths from every tenant's live records are included.
        var filePaths = Orm.Select<DbBackupRecordEntity>()
            .Where(x => x.IsDeleted == false && x.BackupFilePatch != null && x.BackupFilePatch != string.Empty)
            .ToList(x => x.BackupFilePatch);

        // Paths that differ only in letter case count as one, and duplicate paths collapse into a
        // single entry.
        return new HashSet<string>(filePaths, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// 按条件查询备份记录分页列表（排除已删除记录）
    /// </summary>
    public PageList<DbBackupRecordDto> GetDbBackupRecordList(BaseGetParam input) {
        var totalCount = 0L;
        var query = Orm.Select<DbBackupRecordEntity>()
            .UseTenant(input)
            .Where(x => x.IsDeleted == false);

        // 按备份时间筛选
        if (input.StartTime.HasValue) {
            // Start is truncated to midnight, so any time on the start day is included.
            var start = input.StartTime.Value.Date;
            query = query.Where(x => x.BackupTime >= start);
        }

        if (input.EndTime.HasValue) {
            // End becomes midnight of the following day and is compared with <, so the whole end
            // day is included: an EndTime of 15:30 yields a bound of 00:00 the next day.
            var end = input.EndTime.Value.Date.AddDays(1);
            query = query.Where(x => x.BackupTime < end);
        }

        if (!string.IsNullOrWhiteSpace(input.Keyword)) {
            // Matches the keyword as a substring of either the summary or the type.
            query = query.Where(x => x.BackupSummary.Contains(input.Keyword)
                                     || x.BackupType.Contains(input.Keyword));
        }

        // Newest backups come first; UsePage applies the page in input and reports the full match
        // count through totalCount, which goes into the returned PageList.
        var list = query
            .OrderByDescending(it => it.BackupTime)
            .UsePage(input, out totalCount)
            .ToList<DbBackupRecordDto>();

        return new PageList<DbBackupRecordDto>(list, input) { TotalCount = totalCount };
    }

    /// <summary>
    /// 软删除备份记录
    /// </summary>
    public void DeleteBackupRecord(Guid id, string tenantId) {
        // Only sets IsDeleted, so the row and its file path remain; the filter is limited to the
        // given tenant, so an id from another tenant changes nothing.
        Orm.Update<DbBackupRecordEntity>()
            .Set(x => x.IsDeleted, true)
            .Where(x => x.Id == id && x.TenantId == tenantId)
            .ExecuteAffrows();
    }

    /// <summary>
    /// 更新云端同步状态
    /// </summary>
    public void UpdateCloudStatus(Guid id, CloudSyncStatus status, string cloudObjectKey, DateTime? lastUploadTime, string lastUploadError) {
        // Status and error are written on every call; a null error is stored as empty, which
        // clears any earlier error.
        var update = Orm.Update<DbBackupRecordEntity>()
            .Set(x => x.CloudStatus, status)
            .Set(x => x.LastUploadError, lastUploadError ?? string.Empty);

        // Object key and upload time are overwritten only when supplied, so a call without them
        // keeps the values from an earlier upload.
        if (!string.IsNullOrWhiteSpace(cloudObjectKey)) {
            update = update.Set(x => x.CloudObjectKey, cloudObjectKey);
        }

        if (lastUploadTime.HasValue) {
            update = update.Set(x => x.LastUploadTime, lastUploadTime.Value);
        }

        // Matches by Id alone, with no tenant check.
        update.Where(x => x.Id == id)
            .ExecuteAffrows();
    }

    /// <summary>
    /// 更新备份文件路径
    /// </summary>
    public void UpdateBackupFilePath(Guid id, string filePath) {
        // Matches by Id only; setting null or empty makes the record drop out of GetAllFilePaths
        // and GetPendingCloudUpload.
        Orm.Update<DbBackupRecordEntity>()
            .Set(x => x.BackupFilePatch, filePath)
            .Where(x => x.Id == id)
            .ExecuteAffrows();
    }

    /// <summary>
    /// 检查当天是否已有备份
    /// </summary>
    public bool HasBackupOnDate(string tenantId, DateTime date) {
        // Uses a half-open day window from midnight to the next midnight, so a backup at exactly
        // midnight belongs to the new day.
        var start = date.Date;
        var end = start.AddDays(1);

        return Orm.Select<DbBackupRecordEntity>()
            .Where(x => x.TenantId == tenantId && x.IsDeleted == false && x.BackupTime >= start && x.BackupTime < end)
            .Any();
    }

    /// <summary>
    /// 获取最近一次备份时间
    /// </summary>
    public DateTime? GetLastBackupTime(string tenantId) {
        var record = Orm.Select<DbBackupRecordEntity>()
            .Where(x => x.TenantId == tenantId && x.IsDeleted == false)
            .OrderByDescending(x => x.BackupTime)
            .First();

        // Null when the tenant has no live record.
        return record?.BackupTime;
    }

    /// <summary>
    /// 按类型查询备份记录
    /// 排除已删除记录
    /// </summary>
    public List<DbBackupRecordEntity> GetBackupsByType(string tenantId, string backupType) {
        // Requires an exact match on BackupType and returns the newest first.
        return Orm.Select<DbBackupRecordEntity>()
            .Where(x => x.TenantId == tenantId && x.IsDeleted == false && x.BackupType == backupType)
            .OrderByDescending(x => x.BackupTime)
            .ToList();
    }

    /// <summary>
    /// 获取待补传云端的备份记录（CloudStatus != Success 且有本地文件）
    /// </summary>
    public List<DbBackupRecordEntity> GetPendingCloudUpload(string tenantId) {
        // Oldest come first; records without a local file path are excluded because there is
        // nothing to upload.
        return Orm.Select<DbBackupRecordEntity>()
            .Where(x => x.TenantId == tenantId && x.IsDeleted == false
                        && x.CloudStatus != CloudSyncStatus.Success
                        && x.BackupFilePatch != null && x.BackupFilePatch != string.Empty)
            .OrderBy(x => x.BackupTime)
            .ToList();
    }
}
