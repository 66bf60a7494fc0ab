/*
 * Serves stored database backup files for download to signed-in users. The record is fetched by id
 * within the current user's tenant, so an id belonging to another tenant yields 404. The path
 * stored in the record must still exist on disk. The stream is opened through the backup service
 * and handed to the file result, which disposes it after sending.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services.Backup;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers;

/// <summary>
/// 备份文件下载
/// </summary>
[ApiController]
[Route("api/db-backup")]
[Authorize]
public class DbBackupController : ControllerBase
{
    private readonly DbBackupDal Dal;
    private readonly DbBackupService BackupService;
    private readonly ICurrentUser CurrentUser;

    public DbBackupController(DbBackupDal dal, DbBackupService backupService, ICurrentUser currentUser)
    {
        Dal = dal;
        BackupService = backupService;
        CurrentUser = currentUser;
    }

    /// <summary>
    /// The guid constraint makes non-GUID ids fall through the route entirely.
    /// </summary>
    [HttpGet("download/{id:guid}")]
    public IActionResult Download(Guid id)
    {
        var row = Dal.GetById(id, CurrentUser.TenantId);
        if (row == null)
            return NotFound("备份记录不存在");

        if (string.IsNullOrWhiteSpace(row.BackupFilePatch) || !System.IO.File.Exists(row.BackupFilePatch))
            return NotFound("备份文件已被删除或不存在");

        var fileName = Path.GetFileName(row.BackupFilePatch);
        var stream = BackupService.OpenReadStream(row.BackupFilePatch);
        // Only a .zip extension gets a specific type; everything else downloads as generic binary.
        var contentType = fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)
            ? "application/zip"
            : "application/octet-stream";
        return File(stream, contentType, fileName);
    }
}
