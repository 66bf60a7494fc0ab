/*
 * Code-behind for a Blazor page that lists stored attachments and lets the user filter, upload,
 * preview, download and delete them. Initialization loads the business-name filter options, then
 * the storage statistics, then the first page of rows, one after another. The keyword,
 * business-name filter and pager fields feed BindingDataSource. Upload and delete both finish by
 * reloading the statistics and the current page. Upload saves the file to storage before inserting
 * its database row, and delete removes the stored file before deleting the row.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.FileStorage;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

public partial class AttachmentList : ComponentBase
{
    [Inject]
    private IFileStorageService FileStorage { get; set; } = null!;

    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = null!;

    [Inject]
    private AttachmentDal AttachmentDal { get; set; } = null!;

    [Inject]
    private ConfirmService ConfirmService { get; set; } = null!;

    [Inject]
    private AppMessageService Message { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    private List<AttachmentDto> TableData { get; set; } = new();
    /// <summary>
    /// Pager state shared by every query: search and reset put PageIndex back to 1, and
    /// BindingDataSource writes the returned TotalCount back into it.
    /// </summary>
    private PagerInfo vPagerInfo { get; set; } = new PagerInfo { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };
    private bool Loading;
    private string vKeyword = "";
    private string vBusiNameFilter = "";

    private List<string> BusiNames = new();

    // 统计
    private long vTotalFiles;
    private long vTotalSizeBytes;

    // 上传
    private bool UploadModalVisible;
    private bool Uploading;
    private string UploadMessage = "";
    private bool UploadSuccess;

    // 预览
    private bool PreviewModalVisible;
    private string PreviewUrl = "";
    private string PreviewFileName = "";

    protected override async Task OnInitializedAsync()
    {
        await LoadBusiNames();
        await LoadStatistics();
        await BindingDataSource();
    }

    /// <summary>
    /// Loading is raised and StateHasChanged is called before the await so the loading state
    /// renders. The finally block clears it on success or error, and a successful result replaces
    /// TableData wholesale.
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            Loading = true;
            StateHasChanged();

            var param = ModelCreator.Create<GetAttachmentPageListParam>();
            param.Keyword = vKeyword;
            param.BusiName = vBusiNameFilter;
            param.PagerInfo = vPagerInfo;

            // Task.Run moves the synchronous DAL call off the rendering thread; the same pattern
            // is used for every storage and database call below.
            var result = await Task.Run(() => AttachmentDal.GetAttachmentPageList(param));
            TableData = result.Values;
            vPagerInfo.TotalCount = result.TotalCount;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            Loading = false;
        }
    }

    /// <summary>
    /// Errors are swallowed, so BusiNames keeps its previous value, which starts as an empty list.
    /// </summary>
    private async Task LoadBusiNames()
    {
        try
        {
            var param = ModelCreator.Create<BaseParam>();
            BusiNames = await Task.Run(() => AttachmentDal.GetDistinctBusiNames(param));
        }
        catch { }
    }

    /// <summary>
    /// Errors are swallowed here too, so the counters keep their previous values, which start at
    /// zero.
    /// </summary>
    private async Task LoadStatistics()
    {
        try
        {
            var (totalFiles, totalSizeBytes) = await Task.Run(() => FileStorage.GetStatistics());
            vTotalFiles = totalFiles;
            vTotalSizeBytes = totalSizeBytes;
        }
        catch { }
    }

    private async Task OnSearchClick()
    {
        // Back to page 1, because the new filter may return fewer pages than the current index.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        vKeyword = "";
        vBusiNameFilter = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnUploadClick()
    {
        UploadMessage = "";
        UploadSuccess = false;
        UploadModalVisible = true;
    }

    private async Task OnFilesSelected(List<SelectedFileInfo> files)
    {
        // Ignores a second selection while an upload is running. Only the first selected file is
        // ever processed.
        if (Uploading || files == null || files.Count == 0) return;
        Uploading = true;
        UploadMessage = "";
        StateHasChanged();

        try
        {
            var selected = files.First();
            // 50 * 1024 * 1024 = 52,428,800 bytes. An oversize file only sets the message and
            // returns, and the finally block still clears Uploading.
            var maxSize = 50 * 1024 * 1024;
            if (selected.FileSize > maxSize)
            {
                UploadMessage = "文件大小不能超过 50MB";
                UploadSuccess = false;
                return;
            }

            // The extension is lowercased, so "Report.PDF" gives ".pdf" and the key
            // "attachments/<guid>.pdf". The original name never enters the key, so two uploads
            // with the same name do not collide.
            var ext = Path.GetExtension(selected.FileName)?.ToLowerInvariant() ?? "";
            var storageKey = $"attachments/{Guid.NewGuid()}{ext}";

            // The read limit matches the size check. The content is buffered in memory and rewound
            // to position 0 so Save reads it from the start.
            using var stream = selected.OpenReadStream(50 * 1024 * 1024);
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            ms.Position = 0;

            await Task.Run(() => FileStorage.Save(storageKey, selected.FileName, ms));

            // 写数据库
            var entity = ModelCreator.Create<AttachmentEntity>();
            entity.FileName = selected.FileName;
            entity.Extension = ext;
            // The last segment of the key, e.g. "<guid>.pdf".
            entity.LocalFileName = Path.GetFileName(storageKey);
            entity.StorageKey = storageKey;
            entity.FileSize = selected.FileSize;
            entity.ContentType = GetContentType(ext);

            await Task.Run(() =>
            {
                // The row is inserted through OrmDb.Instance.Fsql directly, not through
                // AttachmentDal.
                OrmDb.Instance.Fsql.Insert(entity).ExecuteAffrows();
            });

            UploadMessage = $"上传成功: {selected.FileName}";
            UploadSuccess = true;
            await LoadStatistics();
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            UploadMessage = $"上传失败: {ex.Message}";
            UploadSuccess = false;
        }
        finally
        {
            Uploading = false;
        }
    }

    /// <summary>
    /// A null extension switches on null and falls to octet-stream, as does any unlisted extension
    /// such as ".bmp".
    /// </summary>
    private static string GetContentType(string ext) => ext?.ToLowerInvariant() switch
    {
        ".pdf" => "application/pdf",
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".gif" => "image/gif",
        ".doc" => "application/msword",
        ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ".xls" => "application/vnd.ms-excel",
        ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ".zip" => "application/zip",
        ".txt" => "text/plain",
        _ => "application/octet-stream"
    };

    private void OnPreviewClick(AttachmentDto item)
    {
        if (string.IsNullOrWhiteSpace(item.StorageKey)) return;
        // The storage key already contains "attachments/", so the URL becomes
        // /api/file/preview/attachments/<guid>.png.
        PreviewUrl = $"/api/file/preview/{item.StorageKey}";
        PreviewFileName = item.FileName ?? "预览";
        PreviewModalVisible = true;
    }

    private void OnDownloadClick(AttachmentDto item)
    {
        if (string.IsNullOrWhiteSpace(item.StorageKey)) return;
        // forceLoad is true, so the browser makes a real request to the download endpoint instead
        // of routing inside the Blazor app.
        Navigation.NavigateTo($"/api/file/download/{item.StorageKey}", true);
    }

    private async Task OnDeleteClick(AttachmentDto item)
    {
        var confirm = await Message.ConfirmDeleteAsync($"确定要删除附件「{item.FileName}」？", "确认删除");
        if (!confirm)
            return;

        try
        {
            // When the key is blank, no stored file is touched but the database row is still
            // deleted. Any exception shows an error and skips the refresh.
            if (!string.IsNullOrWhiteSpace(item.StorageKey))
            {
                await Task.Run(() => FileStorage.Delete(item.StorageKey));
            }

            var param = ModelCreator.Create<BaseDeleteParam>();
            param.Id = item.Id;
            await Task.Run(() => AttachmentDal.Delete(param));

            await Message.Success("删除成功");
            await LoadStatistics();
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error($"删除失败: {ex.Message}");
        }
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the unit reaches GB. For example, 1536
    /// gives "1.5 KB", 500 gives "500.0 B", and 2 TB gives "2048.0 GB". Zero or negative sizes give
    /// "0 B".
    /// </summary>
    private static string FormatFileSize(long bytes)
    {
        if (bytes <= 0) return "0 B";
        string[] units = { "B", "KB", "MB", "GB" };
        int i = 0;
        double size = bytes;
        while (size >= 1024 && i < units.Length - 1) { size /= 1024; i++; }
        return $"{size:F1} {units[i]}";
    }

    /// <summary>
    /// Only image extensions qualify; the check ignores case, and a blank extension returns false.
    /// </summary>
    private static bool IsPreviewable(string ext)
    {
        if (string.IsNullOrWhiteSpace(ext)) return false;
        var lower = ext.ToLowerInvariant();
        return lower == ".png" || lower == ".jpg" || lower == ".jpeg" || lower == ".gif" || lower == ".bmp" || lower == ".webp";
    }

    /// <summary>
    /// Returns a tag color name by file family. Unlisted extensions, ".bmp" among them, get
    /// "default".
    /// </summary>
    private static string GetExtColor(string ext)
    {
        if (string.IsNullOrWhiteSpace(ext)) return "default";
        return ext.ToLowerInvariant() switch
        {
            ".pdf" => "red",
            ".png" or ".jpg" or ".gif" or ".jpeg" or ".webp" => "green",
            ".doc" or ".docx" => "blue",
            ".xls" or ".xlsx" => "lime",
            ".zip" or ".rar" => "orange",
            _ => "default"
        };
    }
}
