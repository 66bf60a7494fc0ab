/*
 * Manages stored files through authenticated endpoints: download, inline preview, upload and usage
 * totals. Storage keys arrive as catch-all route segments and must pass IsRelativeKey before
 * reaching the storage service. Upload creates a new key of sub-folder plus GUID plus original
 * extension, and returns that key for later download or preview. Content types are inferred from
 * the key's extension.
 */
using Jalvanor.Erp.Windows.Service.Services.FileStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers;

/// <summary>
/// 文件存储管理接口
/// </summary>
[ApiController]
[Authorize]
[Route("api/[controller]")]
public class FileController : ControllerBase
{
    private readonly IFileStorageService FileStorage;

    public FileController(IFileStorageService fileStorage)
    {
        FileStorage = fileStorage;
    }

    /// <summary>
    /// 下载文件（直接返回文件流）
    /// </summary>
    [HttpGet("download/{*storageKey}")]
    public IActionResult Download(string storageKey)
    {
        if (string.IsNullOrWhiteSpace(storageKey))
            return BadRequest("storageKey 不能为空");
        if (!IsRelativeKey(storageKey))
            return BadRequest("storageKey 无效");

        // Null means the storage service has no file for this key.
        var stream = FileStorage.Get(storageKey);
        if (stream == null)
            return NotFound("文件不存在");

        var contentType = GetContentType(storageKey);
        var fileName = Path.GetFileName(storageKey);
        // Passing a file name makes the response an attachment download, unlike Preview.
        return File(stream, contentType, fileName);
    }

    /// <summary>
    /// 预览文件（PDF / 图片等可在浏览器中直接打开）
    /// </summary>
    [HttpGet("preview/{*storageKey}")]
    public IActionResult Preview(string storageKey)
    {
        if (string.IsNullOrWhiteSpace(storageKey))
            return BadRequest("storageKey 不能为空");
        if (!IsRelativeKey(storageKey))
            return BadRequest("storageKey 无效");

        var stream = FileStorage.Get(storageKey);
        if (stream == null)
            return NotFound("文件不存在");

        var contentType = GetContentType(storageKey);

        // 不指定 fileDownloadName 参数，浏览器会以 inline 方式打开（可预览 PDF/图片）
        return File(stream, contentType);
    }

    /// <summary>
    /// 上传文件
    /// </summary>
    [HttpPost("upload")]
    public IActionResult Upload(IFormFile file, [FromForm] string subFolder)
    {
        if (file == null || file.Length == 0)
            return BadRequest("请选择要上传的文件");

        // A blank sub-folder falls back to "general".
        var folder = string.IsNullOrWhiteSpace(subFolder) ? "general" : subFolder;
        if (!IsRelativeKey(folder))
            return BadRequest("subFolder 无效");
        // Example: subFolder "contracts" and file "a.PDF" give "contracts/<guid>.PDF"; the
        // extension keeps its case, and GetContentType lowercases it later.
        var storageKey = $"{folder}/{Guid.NewGuid()}{Path.GetExtension(file.FileName)}";

        // The stream is disposed when the action returns, so Save must finish reading it before
        // then.
        using var stream = file.OpenReadStream();
        FileStorage.Save(storageKey, file.FileName, stream);

        return Ok(new
        {
            storageKey,
            fileName = file.FileName,
            fileSize = file.Length,
            contentType = file.ContentType
        });
    }

    /// <summary>
    /// 文件统计
    /// </summary>
    [HttpGet("statistics")]
    public IActionResult GetStatistics()
    {
        var (totalFiles, totalSize) = FileStorage.GetStatistics();
        return Ok(new { totalFiles, totalSize });
    }

    /// <summary>
    /// 存储键须为相对路径，且不含 ".." 段
    /// </summary>
    private static bool IsRelativeKey(string key)
    {
        // IsPathRooted catches "/x" and "\x"; the colon test also rejects drive-qualified forms
        // such as "C:x".
        if (Path.IsPathRooted(key) || key.Contains(':'))
            return false;
        // Both separators are split on, and segments are trimmed, so "a/../b" and "a/ .. /b" fail
        // while "a/..b" passes.
        foreach (var segment in key.Split('/', '\\'))
        {
            if (segment.Trim() == "..")
                return false;
        }
        return true;
    }

    /// <summary>
    /// 根据文件扩展名推断 Content-Type
    /// </summary>
    private static string GetContentType(string path)
    {
        // Lowercasing lets ".JPG" map to image/jpeg; unknown or missing extensions fall back to
        // application/octet-stream.
        return Path.GetExtension(path)?.ToLowerInvariant() switch
        {
            ".pdf" => "application/pdf",
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            ".bmp" => "image/bmp",
            ".webp" => "image/webp",
            ".doc" => "application/msword",
            ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ".xls" => "application/vnd.ms-excel",
            ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ".txt" => "text/plain",
            ".csv" => "text/csv",
            ".zip" => "application/zip",
            _ => "application/octet-stream"
        };
    }
}
