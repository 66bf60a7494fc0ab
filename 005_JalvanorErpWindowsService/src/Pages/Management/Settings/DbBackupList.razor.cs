/*
 * Blazor page component, built by hand on a RenderTreeBuilder, that lists database backup records
 * and lets the user create, download, restore, delete, upload and fetch them from cloud storage,
 * and edit the daily auto-backup and cloud settings in two side drawers. Each action that changes
 * records (backup, restore, upload, cloud download, delete, manual sync) ends by calling
 * BindingDataSource. That method first reconciles backup files found on disk into records, then
 * queries one page through the DAL into TableData. The render helpers all read shared component
 * state: TableData, vPagerInfo, the single Loading flag with its LoadingText, and separate
 * "loaded" and "form" copies of both settings objects, so drawer edits take effect only on save.
 * Which buttons a row shows depends on whether its file exists on disk at render time and on its
 * cloud status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.Backup;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using OneOf;
using Alignment = BootstrapBlazor.Components.Alignment;
using ScrollMode = BootstrapBlazor.Components.ScrollMode;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings
{
    /// <summary>
    /// 数据备份列表
    /// </summary>
    [Route("/management/settings/backup")]
    public class DbBackupList : ComponentBase
    {
        /// <summary>
        /// Services are injected by the Blazor container. The page does its file, database,
        /// scheduler and cloud work only through these and never touches storage directly, except
        /// for the File.Exists checks in HasLocalFile.
        /// </summary>
        [Inject] private NavigationManager Nav { get; set; }
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private DateInitService DateInit { get; set; }
        [Inject] private ICurrentUser CurrentUser { get; set; }
        [Inject] private AutoBackupService AutoBackup { get; set; }
        [Inject] private CloudBackupService CloudBackup { get; set; }
        [Inject] private DbBackupService BackupService { get; set; }
        [Inject] private DbBackupDal DbBackupDal { get; set; }
        [Inject] private ModalService Modal { get; set; }
        [Inject] private AppMessageService Message { get; set; }

        /// <summary>
        /// LoadingText is the single line of text shown in the grid overlay whenever Loading is
        /// true. Restore, upload and cloud download overwrite it with their own progress text, and
        /// BindingDataSource resets it to the default at the start of every reload.
        /// </summary>
        private string LoadingText = "数据加载中...";

        /// <summary>
        /// DgvList is filled by the component reference capture in RenderTableContent after the
        /// table first renders. No code shown reads it.
        /// </summary>
        private BootstrapBlazor.Components.Table<DbBackupRecordDto> DgvList;
        /// <summary>
        /// vPagerInfo is the paging state shared by three places: the list query reads it, the
        /// row-number column derives numbers from it, and the pagination control writes it.
        /// BindingDataSource also writes the query's TotalCount back into it.
        /// </summary>
        private PagerInfo vPagerInfo = new() { PageIndex = 1, PageSize = PagerInfo.DefaultListPageSize };
        private List<DbBackupRecordDto> TableData = new();
        /// <summary>
        /// SelectedRows is two-way bound to the table's selection, which ClickToSelect drives with
        /// single selection. No action on this page reads it.
        /// </summary>
        private List<DbBackupRecordDto> SelectedRows = new();
        /// <summary>
        /// These three flags drive spinners and block repeat actions. Loading covers the grid
        /// overlay, BackupLoading covers the create-backup modal, and RestoreLoading covers the
        /// restore modal buttons.
        /// </summary>
        private bool Loading;
        private bool BackupLoading;
        private bool RestoreLoading;

        private String vKeyword { get; set; } = string.Empty;
        private DateTime? vStartDate { get; set; }
        private DateTime? vEndDate { get; set; }
        private string vBackupSummary { get; set; } = string.Empty;

        private bool ShowBackupModal { get; set; }

        // 还原相关
        private bool ShowRestoreModal { get; set; }
        /// <summary>
        /// RestoreTarget is the row chosen for restore. It is set only after the file check in
        /// OnRestoreClick passes, and it is cleared only after a successful restore, so a failed
        /// restore leaves it in place for another try.
        /// </summary>
        private DbBackupRecordDto RestoreTarget { get; set; }
        /// <summary>
        /// vRestoreConfirmText holds the typed confirmation. It must equal "RESTORE" exactly, case
        /// included, before the confirm button enables or OnConfirmRestoreClick proceeds.
        /// </summary>
        private string vRestoreConfirmText { get; set; } = string.Empty;

        // ==================== 云端备份 ====================

        // 云端配置 / 自动备份抽屉显隐
        private bool ShowCloudDrawer { get; set; }
        /// <summary>
        /// The two drawer visibility flags. Each drawer's close handler refuses to clear its flag
        /// while one of that drawer's operations is still running.
        /// </summary>
        private bool ShowAutoDrawer { get; set; }

        // 当前生效的云端配置
        private CloudBackupConfig LoadedConfig;

        // 配置表单（独立副本，用户点保存后才生效）
        private CloudBackupConfig CloudForm = new();

        /// <summary>
        /// These flags mark the drawer operations in progress. Each one is bound to its button's
        /// Loading state, and all three are checked by OnCloseCloudDrawerClick.
        /// </summary>
        private bool CloudSaveLoading;
        private bool CloudTestLoading;
        private bool ManualSyncLoading;

        // 队列状态
        private int PendingCount;
        /// <summary>
        /// LastSyncMessage is set only by OnManualSyncClick. It lives in this component instance,
        /// so it starts empty each time the page is created and the drawer then shows "no record".
        /// </summary>
        private string LastSyncMessage = string.Empty;

        // ==================== 自动备份设置 ====================

        private AutoBackupOptions AutoOptions;
        /// <summary>
        /// AutoForm is the editable copy bound to the auto-backup drawer controls. AutoOptions
        /// (declared just above) stays the last loaded copy, and it feeds the stat card and the
        /// drawer summary.
        /// </summary>
        private AutoBackupOptions AutoForm = new();
        private bool AutoSaveLoading;
        /// <summary>
        /// HasBackupToday is filled by ReloadAutoOptions. It drives the "today" flag in the
        /// auto-backup drawer summary.
        /// </summary>
        private bool HasBackupToday;

        /// <summary>
        /// These are the only minutes offered in the minute dropdown, ten minutes apart. The hour
        /// dropdown is built separately from 0 to 23.
        /// </summary>
        private static readonly int[] AutoMinuteOptions = { 0, 10, 20, 30, 40, 50 };

        // 云端状态摘要
        private string CloudStatusSummary
        {
            // The checks run in order, so a null config (not loaded yet, or the load failed) wins
            // over everything else. An unconfigured config shows "not configured" whatever its
            // auto-upload flag says, and a configured one shows as manual or automatic by
            // AutoUploadEnabled.
            get
            {
                if (LoadedConfig == null) return "加载中…";
                if (!LoadedConfig.IsConfigured) return "未配置";
                if (!LoadedConfig.AutoUploadEnabled) return "已配置 · 手动";
                return "已启用 · 自动上传";
            }
        }

        private string AutoStatusSummary
        {
            get
            {
                // A null AutoOptions shows the loading text; it stays null if the first load
                // threw. When enabled, the summary reads like "每天 02:30 · 留 7 份", using the
                // options' own TimeText and KeepCount values.
                if (AutoOptions == null) return "加载中…";
                if (!AutoOptions.Enabled) return "未启用";
                return $"每天 {AutoOptions.TimeText} · 留 {AutoOptions.KeepCount} 份";
            }
        }

        /// <summary>
        /// 备份记录对应的本地文件是否存在。
        /// </summary>
        private static bool HasLocalFile(DbBackupRecordDto item)
        {
            // Whitespace or null paths are rejected before File.Exists is called. The check hits
            // the disk every time it is called, and the render path calls it several times per
            // row: in ActionColWidth, in RenderActionButtons and in the PendingCount count.
            return !string.IsNullOrWhiteSpace(item.BackupFilePatch)
                && System.IO.File.Exists(item.BackupFilePatch);
        }

        // 操作列宽需要按行内容动态计算 —— 不同行能显示的按钮数量不一样：
        //   - 本地（未同步）: 下载 / 还原 / 同步到云 / 删除 = 4 按钮
        //   - 本地（已同步）: 下载 / 还原 / 删除            = 3 按钮
        //   - 仅云端:         从云下载 / 删除                = 2 按钮
        //
        // ActionColWidth 选取表格中需要列出的最大按钮数那一行的宽度，所有行共享同一列宽
        // （sticky right 防止各行宽度不一样导致的跳动）。
        private int ActionColWidth
        {
            get
            {
                // Three flags record which button sets appear anywhere in the current page. The
                // widest case found decides the width shared by every row.
                bool anyFull = false;       // 本地存在且未同步
                bool anyLocal = false;      // 本地副本存在
                bool anyCloudOnly = false;  // 仅云端副本

                foreach (var item in TableData)
                {
                    if (HasLocalFile(item))
                    {
                        anyLocal = true;
                        // A local file whose status is anything other than Synced (not yet
                        // uploaded, uploading or failed) gets the extra sync-to-cloud button, so
                        // it counts as the full four-button case.
                        if (item.CloudStatus != CloudSyncStatus.Synced) anyFull = true;
                    }
                    else if (item.CloudStatus == CloudSyncStatus.Synced)
                    {
                        // A row with no local file and no Synced status shows only the delete
                        // button and sets none of the flags. A page made only of such rows
                        // therefore falls through to the 80px fallback.
                        anyCloudOnly = true;
                    }
                }

                // 本地未同步：4 按钮 ≈ 240px
                // 本地已同步：3 按钮 ≈ 160px
                // 仅云端：2 按钮 ≈ 140px
                if (anyFull) return 240;
                // Worked example: a page with one local synced row and one cloud-only row returns
                // 160, because anyLocal is checked before anyCloudOnly. Adding a single local
                // unsynced row would raise every row to 240.
                if (anyLocal) return 160;
                if (anyCloudOnly) return 140;
                return 80; // 空表兜底
            }
        }

        // 当前数据库名
        private string DatabaseName
        {
            get
            {
                // The database name comes from the backup service on every read. It appears only
                // in the restore warning text.
                return BackupService.GetDatabaseName();
            }
        }

        // 备份总数
        private int TotalBackups
        {
            get
            {
                // TotalCount comes from the last successful list query and counts all matching
                // records, not just this page. It is narrowed to int for display.
                return (int)vPagerInfo.TotalCount;
            }
        }

        // 当前页的最近备份时间
        private string LatestBackup
        {
            get
            {
                // Takes the first row of the current page as returned by the query. It is the
                // newest backup only if the DAL orders results that way. An empty page yields
                // null, which becomes "暂无记录".
                var latest = TableData.FirstOrDefault()?.BackupTime.ToString("yyyy-MM-dd HH:mm");
                return latest ?? "暂无记录";
            }
        }

        // 当前页总文件大小（格式化）
        private string TotalSize
        {
            get
            {
                // Sums only the rows of the current page, so the card shows this page's size
                // rather than the total of all backups. An empty page sums to 0 before formatting.
                long total = TableData.Sum(x => x.BackupFileSize);
                return DbBackupService.FormatFileSize(total);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // The date filter defaults come from DateInitService before the first query, so the
            // first list is already narrowed to that range.
            vStartDate = DateInit.GetDefaultStart();
            vEndDate = DateInit.GetDefaultEnd();

            // Each reload catches its own exception and reports it, so a failing settings load
            // does not stop the list from loading. The settings are loaded before the list so the
            // stat cards have values on the first full render.
            await ReloadCloudConfig();
            await ReloadAutoOptions();
            await BindingDataSource();
        }

        private async Task ReloadAutoOptions()
        {
            try
            {
                // Both service calls run on the thread pool, so synchronous storage access does
                // not block the render thread.
                AutoOptions = await Task.Run(() => AutoBackup.GetOptions());
                // If this second call throws, AutoOptions has already been replaced but AutoForm
                // keeps its previous values until the next successful reload.
                HasBackupToday = await Task.Run(() => AutoBackup.HasBackupToday());
                // AutoForm is a fresh object copied field by field, so drawer edits never touch
                // AutoOptions. The stat card and summary go on showing the saved state until
                // OnSaveAutoOptionsClick saves the form and reloads.
                AutoForm = new AutoBackupOptions
                {
                    Enabled = AutoOptions.Enabled,
                    Hour = AutoOptions.Hour,
                    Minute = AutoOptions.Minute,
                    KeepCount = AutoOptions.KeepCount,
                    LoginRemind = AutoOptions.LoginRemind
                };
            }
            catch (Exception ex)
            {
                await Message.Error("加载自动备份设置失败：" + ex.Message);
            }
        }

        private async Task ReloadCloudConfig()
        {
            try
            {
                // If GetConfig throws, LoadedConfig keeps its previous value, which is null on
                // first load, and CloudForm is not rebuilt.
                LoadedConfig = await Task.Run(() => CloudBackup.GetConfig());
                // CloudForm is a separate object rebuilt from LoadedConfig, credentials included.
                // Edits in the drawer stay out of the live config until "save" is pressed, and
                // reopening the drawer throws away unsaved edits because it reloads first.
                CloudForm = new CloudBackupConfig
                {
                    Provider = LoadedConfig.Provider,
                    Region = LoadedConfig.Region,
                    AppId = LoadedConfig.AppId,
                    SecretId = LoadedConfig.SecretId,
                    SecretKey = LoadedConfig.SecretKey,
                    Bucket = LoadedConfig.Bucket,
                    PathPrefix = LoadedConfig.PathPrefix,
                    AutoUploadEnabled = LoadedConfig.AutoUploadEnabled,
                    AutoUploadIntervalMinutes = LoadedConfig.AutoUploadIntervalMinutes
                };
            }
            catch (Exception ex)
            {
                await Message.Error("加载云端配置失败：" + ex.Message);
            }
        }

        private async Task BindingDataSource()
        {
            // Loading and the default LoadingText are set before any await, so the overlay appears
            // as soon as the framework renders after this handler yields.
            Loading = true;
            LoadingText = "数据加载中...";

            try
            {
                // 列出前先扫盘，把缺少历史记录的本地备份文件补回一条记录
                await Task.Run(() => BackupService.ReconcileMissingRecords(CurrentUser.TenantId));

                // The query carries the shared pager (its index and size) together with the
                // keyword and the date range. The DAL fills in paging from this same vPagerInfo
                // object.
                var param = new BaseGetParam()
                {
                    PagerInfo = vPagerInfo,
                    Keyword = vKeyword,
                    StartTime = vStartDate,
                    EndTime = vEndDate,
                };

                // A null result leaves TableData and TotalCount as they were. A result with null
                // Values clears the table but still takes the reported TotalCount.
                var vDtos = await Task.Run(() => DbBackupDal.GetDbBackupRecordList(param));

                if (vDtos != null)
                {
                    TableData = vDtos.Values ?? new List<DbBackupRecordDto>();
                    vPagerInfo.TotalCount = vDtos.TotalCount;
                }

                // 统计待同步数
                PendingCount = TableData.Count(x => x.CloudStatus != CloudSyncStatus.Synced && HasLocalFile(x));
            }
            catch (Exception ex)
            {
                // On failure TableData keeps whatever it held before, and the finally block still
                // clears the overlay.
                await Message.Error("加载数据失败: " + ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        private async Task OnSearchClick()
        {
            // A new search always starts at page 1. Otherwise a filter that returns fewer pages
            // could leave the index pointing past the last page.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        private void OnBackupClick()
        {
            // The summary input is cleared each time the modal opens, so text from an earlier
            // backup is not reused.
            vBackupSummary = string.Empty;
            ShowBackupModal = true;
        }

        private void OnCancelBackupClick()
        {
            // 备份进行中不允许关闭
            if (BackupLoading) return;
            // The modal is also made non-closable while BackupLoading is set, through its Closable
            // attribute. This guard covers the cancel button and the cancel callback.
            ShowBackupModal = false;
        }

        private async Task OnConfirmBackupClick()
        {
            // Repeat OK clicks are ignored while a backup runs. The flag is set before the first
            // await, so a second click that arrives during the backup returns here.
            if (BackupLoading) return;

            // 进入"备份中"状态
            BackupLoading = true;
            // StateHasChanged forces a render so the modal shows its spinner and disables the
            // summary input before the long backup call starts.
            StateHasChanged();

            try
            {
                // The service creates the backup file and its history record in one call, tagged
                // with the manual backup type. The returned entity provides the file name and
                // formatted size for the success message.
                var entity = await BackupService.CreateBackupWithRecordAsync(CurrentUser.TenantId, "手动备份", vBackupSummary);

                await Message.Success($"备份成功：{System.IO.Path.GetFileName(entity.BackupFilePatch)} ({entity.BackupFileSizeFormat})");
                ShowBackupModal = false;

                // Jumps back to page 1 before reloading, so the user sees the first page of
                // results after the backup.
                vPagerInfo.PageIndex = 1;
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                // On failure the modal stays open with the summary kept, and the finally block
                // re-enables it for another try.
                await Message.Error("备份失败: " + ex.Message);
            }
            finally
            {
                BackupLoading = false;
            }
        }

        private async Task OnDownloadClick(DbBackupRecordDto item)
        {
            // The file is checked again at click time, because it may have been removed since the
            // row's buttons were rendered.
            if (!HasLocalFile(item))
            {
                await Message.Warning("备份文件已被删除或不存在");
                return;
            }

            var url = $"/api/db-backup/download/{item.Id}";
            // Calls the browser's global open function, which opens the download endpoint for this
            // record id in a new tab. The file itself is served by that endpoint, not by this
            // component.
            await JS.InvokeVoidAsync("open", url, "_blank");
        }

        private void OnRestoreClick(DbBackupRecordDto item)
        {
            // A row can lose its local file between render and click. In that case this returns
            // before RestoreTarget is set, so the modal never opens.
            if (!HasLocalFile(item))
            {
                Message.Warning("备份文件已被删除或不存在，无法还原");
                return;
            }

            RestoreTarget = item;
            vRestoreConfirmText = string.Empty;
            ShowRestoreModal = true;
        }

        private async Task OnConfirmRestoreClick()
        {
            if (RestoreTarget == null) return;

            // Checked again here even though the button is disabled until the text matches, so the
            // restore cannot run without the exact confirmation.
            if (vRestoreConfirmText != "RESTORE")
            {
                await Message.Warning("请输入 RESTORE 以确认");
                return;
            }

            // Both flags are set: RestoreLoading locks the modal buttons and Loading covers the
            // grid behind it with the restore progress text.
            RestoreLoading = true;
            Loading = true;
            LoadingText = "正在还原数据库，请勿关闭页面...";
            StateHasChanged();

            try
            {
                // The restore overwrites the current database with the chosen file. History
                // records made after that backup may be gone afterwards, which is why the
                // reconcile step follows.
                await BackupService.RestoreBackupAsync(RestoreTarget.BackupFilePatch);

                // 还原完成后再扫一次盘，把缺少记录的本地备份补回备份历史
                LoadingText = "正在扫盘补回备份历史...";
                StateHasChanged();
                // The reconcile returns the number of records it recreated from files on disk.
                // That count goes into the success message, for example "自动补回 3 条备份历史" when three
                // files had no record.
                var recovered = await Task.Run(() => BackupService.ReconcileMissingRecords(CurrentUser.TenantId));

                await Message.Success($"数据库还原成功，自动补回 {recovered} 条备份历史。建议刷新页面以加载最新数据。");
                ShowRestoreModal = false;
                RestoreTarget = null;

                // The list is reloaded from the restored database. This reload runs
                // ReconcileMissingRecords once more before it queries.
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error("还原失败: " + ex.Message);
            }
            finally
            {
                RestoreLoading = false;
                Loading = false;
            }
        }

        // ==================== 云端备份：drawer / 单条操作 / 抽屉按钮 ====================

        private async Task OnOpenCloudDrawerClick()
        {
            // The config is reloaded before the drawer opens, so CloudForm reflects the stored
            // values and any unsaved edits from a previous visit are dropped.
            await ReloadCloudConfig();
            ShowCloudDrawer = true;
        }

        private void OnCloseCloudDrawerClick()
        {
            // 后台任务进行中（保存/测试/同步）禁止关闭
            if (CloudSaveLoading || CloudTestLoading || ManualSyncLoading) return;
            ShowCloudDrawer = false;
        }

        private async Task OnOpenAutoDrawerClick()
        {
            // The options are reloaded before the drawer opens, for the same reason: AutoForm and
            // HasBackupToday are refreshed and stale edits are dropped.
            await ReloadAutoOptions();
            ShowAutoDrawer = true;
        }

        private void OnCloseAutoDrawerClick()
        {
            // The drawer stays open while a save is in flight, so the Loading state on its save
            // button stays visible.
            if (AutoSaveLoading) return;
            ShowAutoDrawer = false;
        }

        private async Task OnSaveAutoOptionsClick()
        {
            // The flag is set and a render forced before the save, so the save button shows its
            // spinner and the drawer refuses to close.
            AutoSaveLoading = true;
            StateHasChanged();
            try
            {
                // The form is saved as edited; the hour, minute and count ranges are limited only
                // by the drawer controls. The reload afterwards rebuilds AutoOptions, AutoForm and
                // HasBackupToday from what was actually stored.
                await Task.Run(() => AutoBackup.SaveOptions(AutoForm));
                await ReloadAutoOptions();
                await Message.Success("自动备份设置已保存");
            }
            catch (Exception ex)
            {
                await Message.Error("保存失败：" + ex.Message);
            }
            finally
            {
                AutoSaveLoading = false;
            }
        }

        /// <summary>
        /// 把单条备份手动上传到云端。
        /// </summary>
        private async Task OnSyncToCloudClick(DbBackupRecordDto item)
        {
            try
            {
                // Loading and the file-name text are set inside the try, so the finally block
                // always clears them. The null-coalesce keeps Path.GetFileName from receiving
                // null.
                Loading = true;
                LoadingText = "正在上传到云端：" + System.IO.Path.GetFileName(item.BackupFilePatch ?? string.Empty);
                StateHasChanged();

                // The upload is requested by record id, so the service looks up the file and the
                // record itself. The reload that follows shows the row's new cloud status and
                // recounts PendingCount.
                await CloudBackup.UploadBackupAsync(item.Id);

                await Message.Success("已上传到云端");
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error("上传失败: " + ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// 手动从云端下载：把该条备份的云端副本拉到本地 Backup 目录，
        /// 之后可以在本页用「还原」按钮恢复数据库。
        /// </summary>
        private async Task OnDownloadFromCloudClick(DbBackupRecordDto item)
        {
            try
            {
                Loading = true;
                // The overlay shows the row's cloud object key rather than a local path, since a
                // cloud-only row has no local file to name.
                LoadingText = "正在从云端下载：" + item.CloudObjectKey;
                StateHasChanged();

                // The download is requested by record id as well. After the reload the row has a
                // local file again, so it shows the download, restore and other local buttons.
                await CloudBackup.DownloadBackupAsync(item.Id);

                await Message.Success("已下载到本地 Backup 目录");
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error("下载失败: " + ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        private async Task OnDeleteClick(DbBackupRecordDto item)
        {
            // The user must confirm in a dialog first; declining returns before anything is
            // touched. The dialog shows the backup time down to seconds.
            if (!await Message.ConfirmDeleteAsync($"确定要删除备份记录「{item.BackupTime:yyyy-MM-dd HH:mm:ss}」？\n本地文件会一并删除（云端副本不动）。", "确认删除")) return;

            try
            {
                // The file delete and the record delete run in one background task, in that order.
                // If the file delete throws, the record is not deleted and the error is reported.
                // A record with a blank path skips straight to deleting the record.
                await Task.Run(() =>
                {
                    if (!string.IsNullOrWhiteSpace(item.BackupFilePatch))
                    {
                        BackupService.DeleteBackupFile(item.BackupFilePatch);
                    }
                    // The record is deleted by id and tenant, using the current user's tenant.
                    // This block makes no cloud call.
                    DbBackupDal.DeleteBackupRecord(item.Id, CurrentUser.TenantId);
                });

                await Message.Success("删除成功");
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error("删除失败: " + ex.Message);
            }
        }

        private async Task OnTestConnectionClick()
        {
            CloudTestLoading = true;
            StateHasChanged();
            try
            {
                // The test uses CloudForm, meaning the values currently typed in the drawer and
                // not the saved config, so settings can be checked before saving.
                await CloudBackup.TestConnectionAsync(CloudForm);
                await Message.Success("连接成功，Bucket 可访问");
            }
            catch (Exception ex)
            {
                await Message.Error("连接失败：" + ex.Message);
            }
            finally
            {
                CloudTestLoading = false;
            }
        }

        private async Task OnSaveCloudConfigClick()
        {
            CloudSaveLoading = true;
            StateHasChanged();
            try
            {
                // After the save, ReloadCloudConfig refreshes LoadedConfig, which drives the
                // status card, the drawer summary and the manual sync button's enabled state, and
                // rebuilds CloudForm from stored values.
                await Task.Run(() => CloudBackup.SaveConfig(CloudForm));
                await ReloadCloudConfig();
                await Message.Success("云端配置已保存");
            }
            catch (Exception ex)
            {
                await Message.Error("保存失败：" + ex.Message);
            }
            finally
            {
                CloudSaveLoading = false;
            }
        }

        private async Task OnManualSyncClick()
        {
            ManualSyncLoading = true;
            StateHasChanged();
            try
            {
                // A manual sync uploads even when automatic upload is switched off.
                var result = await CloudBackup.SyncPendingAsync(respectAutoUploadFlag: false);
                // The message pairs the local time with the service's result text, for example
                // "2024-01-01 09:00:00 · …", and is shown in the drawer's last-sync row.
                LastSyncMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} · {result.Message}";
                await Message.Success(result.Message);
                // The reload updates the cloud status column and PendingCount after the sync.
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error("立即同步失败：" + ex.Message);
            }
            finally
            {
                ManualSyncLoading = false;
            }
        }

        // ==================== 页面渲染 ====================

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The page body goes inside FrameContainer as a child fragment. The drawers and modals
            // are siblings after it, so their visibility is driven only by the Show* flags.
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "Title", "数据备份管理");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPageContent);
            builder.CloseComponent();

            // 自动备份设置抽屉
            builder.OpenComponent<Drawer>(305);
            builder.AddAttribute(306, "Closable", true);
            builder.AddAttribute(307, "Visible", ShowAutoDrawer);
            builder.AddAttribute(308, "Title", (OneOf<RenderFragment, string>)"自动备份设置");
            builder.AddAttribute(309, "Width", 520);
            builder.AddAttribute(310, "Placement", "right");
            builder.AddAttribute(311, "OnClose", EventCallback.Factory.Create(this, OnCloseAutoDrawerClick));
            builder.AddAttribute(312, "ChildContent", (RenderFragment)RenderAutoDrawerContent);
            builder.CloseComponent();

            // 云端备份设置抽屉
            builder.OpenComponent<Drawer>(429);
            builder.AddAttribute(430, "Closable", true);
            builder.AddAttribute(431, "Visible", ShowCloudDrawer);
            builder.AddAttribute(432, "Title", (OneOf<RenderFragment, string>)"云端备份设置");
            builder.AddAttribute(433, "Width", 620);
            builder.AddAttribute(434, "Placement", "right");
            builder.AddAttribute(435, "OnClose", EventCallback.Factory.Create(this, OnCloseCloudDrawerClick));
            builder.AddAttribute(436, "ChildContent", (RenderFragment)RenderCloudDrawerContent);
            builder.CloseComponent();

            // 创建备份弹窗
            builder.OpenComponent<AntDesign.Modal>(644);
            builder.AddAttribute(645, "Title", "创建数据备份");
            builder.AddAttribute(646, "Visible", ShowBackupModal);
            builder.AddAttribute(647, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelBackupClick));
            builder.AddAttribute(648, "ConfirmLoading", BackupLoading);
            builder.AddAttribute(649, "OnOk", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmBackupClick));
            builder.AddAttribute(650, "OkText", new OneOf<string, RenderFragment>?("开始备份"));
            builder.AddAttribute(651, "CancelText", new OneOf<string, RenderFragment>?("取消"));
            builder.AddAttribute(652, "MaskClosable", false);
            builder.AddAttribute(653, "Closable", !BackupLoading);
            builder.AddAttribute(654, "Width", (OneOf<string, double>)480d);
            builder.AddAttribute(655, "ChildContent", (RenderFragment)RenderBackupModalContent);
            builder.CloseComponent();

            // 还原确认弹窗
            builder.OpenComponent<AntDesign.Modal>(678);
            builder.AddAttribute(679, "Title", "数据还原警告");
            builder.AddAttribute(680, "Visible", ShowRestoreModal);
            // This cancel callback only hides the modal. RestoreTarget and the typed text stay
            // until the next OnRestoreClick resets them.
            builder.AddAttribute(681, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowRestoreModal = false));
            builder.AddAttribute(682, "Footer", (OneOf<string, RenderFragment>?)null);
            builder.AddAttribute(683, "Width", (OneOf<string, double>)520d);
            builder.AddAttribute(684, "MaskClosable", false);
            builder.AddAttribute(685, "ChildContent", (RenderFragment)RenderRestoreModalContent);
            builder.CloseComponent();

            // The stylesheet is emitted as raw markup on every render, after the page, drawers and
            // modals.
            builder.AddMarkupContent(755, PageStyles);
        }

        private void RenderPageContent(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(3, "<div class=\"page-title\" style=\"margin-top: 16px; margin-left: 16px;\">数据备份管理</div>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "backup-stats-row");
            // The first three cards are static. TotalBackups counts all matching records, while
            // LatestBackup and TotalSize come from the current page only.
            RenderStatCard(builder, 6, "backup-stat-icon--total", "database", "备份总数", "backup-stat-value", TotalBackups);
            RenderStatCard(builder, 7, "backup-stat-icon--latest", "clock-circle", "最近备份", "backup-stat-value backup-stat-value--small", LatestBackup);
            RenderStatCard(builder, 8, "backup-stat-icon--size", "hdd", "存储占用", "backup-stat-value backup-stat-value--small", TotalSize);
            // The clickable cards take their tint from the loaded state: auto backup enabled, or
            // cloud storage configured. A null settings object counts as not configured.
            RenderClickableStatCard(builder, 9, AutoOptions?.Enabled ?? false, OnOpenAutoDrawerClick, "点击打开自动备份设置", "backup-stat-icon--auto", "history", "自动备份", AutoStatusSummary);
            RenderClickableStatCard(builder, 10, LoadedConfig?.IsConfigured ?? false, OnOpenCloudDrawerClick, "点击打开云端备份设置", "backup-stat-icon--cloud", "cloud", "云端状态", CloudStatusSummary);
            builder.CloseElement();

            // ListPageLayout receives four fragments (search, buttons, table, pagination) and
            // places them itself.
            builder.OpenComponent<ListPageLayout>(107);
            builder.AddAttribute(108, "SearchContent", (RenderFragment)RenderSearchContent);
            builder.AddAttribute(134, "ButtonContent", (RenderFragment)RenderButtonContent);
            builder.AddAttribute(143, "TableContent", (RenderFragment)RenderTableContent);
            builder.AddAttribute(296, "PaginationContent", (RenderFragment)RenderPaginationContent);
            builder.CloseComponent();
        }

        private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string iconClass, string iconType, string label, string valueClass, object value)
        {
            // OpenRegion starts a new sequence scope, so this helper's numbers from 0 do not clash
            // with the caller's. That lets it be called several times with different outer
            // numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "backup-stat-card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "backup-stat-icon " + iconClass);
            RenderIcon(builder, 4, iconType);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "backup-stat-body");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "backup-stat-label");
            builder.AddContent(9, label);
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", valueClass);
            // The value is added as an object, so TotalBackups (an int) and the formatted strings
            // share one helper.
            builder.AddContent(12, value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// This helper is an instance method because EventCallback.Factory needs this component as
        /// the receiver, so the component re-renders after the click handler finishes.
        /// </summary>
        private void RenderClickableStatCard(RenderTreeBuilder builder, int sequence, bool configured, Func<Task> onClick, string title, string iconClass, string iconType, string label, string summary)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            // The is-configured / is-unconfigured class picks the green or purple tint from
            // PageStyles. The hint text below switches between "edit" and "set up" on the same
            // flag.
            builder.AddAttribute(1, "class", "backup-stat-card backup-stat-card--clickable " + (configured ? "is-configured" : "is-unconfigured"));
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(3, "role", "button");
            builder.AddAttribute(4, "title", title);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "backup-stat-icon " + iconClass);
            RenderIcon(builder, 7, iconType);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "backup-stat-body");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "backup-stat-label");
            builder.AddContent(12, label + " ");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "backup-stat-action-hint");
            builder.AddContent(15, configured ? "点击修改" : "点击设置");
            RenderIcon(builder, 16, "right");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "backup-stat-value backup-stat-value--small");
            builder.AddContent(19, summary);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "flex items-center gap-3 flex-wrap");
            builder.AddMarkupContent(111, "<span class=\"search-label\">备份时间</span>");

            builder.OpenComponent<Shared.Components.DateRangePicker>(112);
            // A change in the date picker runs the same search as the button, resetting to page 1
            // and reloading. The start and end bindings update the fields the query reads.
            builder.AddAttribute(113, "OnChanged", EventCallback.Factory.Create(this, OnSearchClick));
            builder.AddAttribute(114, "StartValue", vStartDate);
            builder.AddAttribute(115, "StartValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vStartDate = value));
            builder.AddAttribute(116, "EndValue", vEndDate);
            builder.AddAttribute(117, "EndValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => vEndDate = value));
            builder.CloseComponent();

            builder.OpenComponent<Input<string>>(119);
            builder.AddAttribute(120, "Placeholder", "备份说明/备份类型");
            builder.AddAttribute(121, "Style", "width: 200px;");
            builder.AddAttribute(122, "Value", vKeyword);
            // The keyword is only stored as typed; no query runs until search is clicked or the
            // dates change.
            builder.AddAttribute(123, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
            builder.AddAttribute(124, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            builder.CloseComponent();

            builder.OpenComponent<Button>(126);
            builder.AddAttribute(127, "Type", "primary");
            builder.AddAttribute(128, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            builder.AddAttribute(129, "ChildContent", (RenderFragment)(content =>
            {
                RenderIcon(content, 130, "search");
                content.AddContent(133, " 查 询");
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderButtonContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Button>(135);
            builder.AddAttribute(136, "Type", "primary");
            builder.AddAttribute(137, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackupClick));
            builder.AddAttribute(138, "ChildContent", (RenderFragment)(content =>
            {
                RenderIcon(content, 139, "database");
                content.AddContent(142, " 创建备份");
            }));
            builder.CloseComponent();
        }

        private void RenderTableContent(RenderTreeBuilder builder)
        {
            // Built-in paging, toolbar and search are turned off, because paging is done
            // server-side through ListPagePagination and the search fields live in the layout's
            // search slot.
            builder.OpenComponent<BootstrapBlazor.Components.Table<DbBackupRecordDto>>(144);
            builder.AddAttribute(145, "ColumnMinWidth", (int?)220);
            builder.AddAttribute(146, "Items", (IEnumerable<DbBackupRecordDto>)TableData);
            builder.AddAttribute(147, "IsBordered", true);
            builder.AddAttribute(148, "ShowEmpty", true);
            builder.AddAttribute(149, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(150, "IsMultipleSelect", false);
            builder.AddAttribute(151, "ShowToolbar", false);
            builder.AddAttribute(152, "ShowSearch", false);
            builder.AddAttribute(153, "ShowExtendButtons", false);
            builder.AddAttribute(154, "ShowDefaultButtons", false);
            builder.AddAttribute(155, "IsPagination", false);
            builder.AddAttribute(156, "ClickToSelect", true);
            // Virtual scrolling needs a fixed row height and table height. Here 42px rows in a
            // 600px body means about 14 rows are rendered at a time.
            builder.AddAttribute(157, "ScrollMode", ScrollMode.Virtual);
            builder.AddAttribute(158, "RowHeight", 42f);
            builder.AddAttribute(159, "Height", (int?)600);
            builder.AddAttribute(160, "SelectedRows", SelectedRows);
            builder.AddAttribute(161, "SelectedRowsChanged", EventCallback.Factory.Create<List<DbBackupRecordDto>>(this, value => SelectedRows = value));
            // The columns fragment is called with a row context. Each TableColumn binds Field and
            // FieldExpression on that row so the table can read the value and the property's
            // metadata.
            builder.AddAttribute(162, "TableColumns", (RenderFragment<DbBackupRecordDto>)(context => columns => RenderTableColumns(columns, context)));
            builder.AddComponentReferenceCapture(288, value => DgvList = (BootstrapBlazor.Components.Table<DbBackupRecordDto>)value);
            builder.CloseComponent();

            // The overlay is a sibling drawn after the table whenever Loading is true. Its text is
            // whatever the current operation set in LoadingText.
            if (Loading)
            {
                builder.OpenElement(289, "div");
                builder.AddAttribute(290, "class", "dx-grid-loading-overlay");
                builder.OpenElement(291, "div");
                builder.AddAttribute(292, "class", "dx-grid-loading-box");
                builder.AddMarkupContent(293, "<div class=\"dx-grid-loading-spinner\"></div>");
                builder.OpenElement(294, "span");
                builder.AddContent(295, LoadingText);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        private void RenderTableColumns(RenderTreeBuilder builder, DbBackupRecordDto context)
        {
            // 序号
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<DbBackupRecordDto, Guid>>(163);
            builder.AddAttribute(164, "Text", "序号");
            builder.AddAttribute(165, "Width", (int?)60);
            builder.AddAttribute(166, "Align", (Alignment?)Alignment.Center);
            builder.AddAttribute(167, "Field", context.Id);
            builder.AddAttribute(168, "FieldChanged", EventCallback.Factory.Create<Guid>(this, value => context.Id = value));
            builder.AddAttribute(169, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
            builder.AddAttribute(170, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<DbBackupRecordDto, Guid>>)(item => cell =>
            {
                // Row numbers continue across pages. For example, the fifth row (index 4) on page
                // 3 with page size 20 shows 4 + 1 + (3 - 1) × 20 = 45. IndexOf finds the row by
                // reference in TableData.
                cell.AddContent(171, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
            }));
            builder.CloseComponent();

            // 备份时间
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<DbBackupRecordDto, DateTime>>(173);
            builder.AddAttribute(174, "Text", "备份时间");
            builder.AddAttribute(175, "Width", (int?)170);
            builder.AddAttribute(176, "Field", context.BackupTime);
            builder.AddAttribute(177, "FieldChanged", EventCallback.Factory.Create<DateTime>(this, value => context.BackupTime = value));
            builder.AddAttribute(178, "FieldExpression", (Expression<Func<DateTime>>)(() => context.BackupTime));
            builder.AddAttribute(179, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<DbBackupRecordDto, DateTime>>)(item => cell =>
            {
                cell.OpenElement(180, "span");
                cell.AddAttribute(181, "style", "font-variant-numeric: tabular-nums;");
                cell.AddContent(182, item.Row.BackupTime.ToString("yyyy-MM-dd HH:mm:ss"));
                cell.CloseElement();
            }));
            builder.CloseComponent();

            // 备份说明
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<DbBackupRecordDto, string>>(184);
            builder.AddAttribute(185, "Text", "备份说明");
            builder.AddAttribute(186, "Field", context.BackupSummary);
            builder.AddAttribute(187, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.BackupSummary = value));
            builder.AddAttribute(188, "FieldExpression", (Expression<Func<string>>)(() => context.BackupSummary));
            builder.CloseComponent();

            // 主机名
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<DbBackupRecordDto, string>>(190);
            builder.AddAttribute(191, "Text", "主机名");
            builder.AddAttribute(192, "Field", context.BackupComputerName);
            builder.AddAttribute(193, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.BackupComputerName = value));
            builder.AddAttribute(194, "FieldExpression", (Expression<Func<string>>)(() => context.BackupComputerName));
            builder.AddAttribute(195, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<DbBackupRecordDto, string>>)(item => cell =>
            {
                cell.OpenElement(196, "span");
                cell.AddAttribute(197, "style", "display:inline-flex;align-items:center;gap:4px;");
                RenderIcon(cell, 198, "desktop", style: "font-size:13px;color:#8c8c8c;");
                // A null computer name shows as "-" next to the desktop icon.
                cell.AddContent(203, item.Row.BackupComputerName ?? "-");
                cell.CloseElement();
            }));
            builder.CloseComponent();

            // 文件大小
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<DbBackupRecordDto, string>>(205);
            builder.AddAttribute(206, "Text", "文件大小");
            builder.AddAttribute(207, "Width", (int?)90);
            builder.AddAttribute(208, "Align", (Alignment?)Alignment.Right);
            builder.AddAttribute(209, "Field", context.BackupFileSizeFormat);
            builder.AddAttribute(210, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.BackupFileSizeFormat = value));
            builder.AddAttribute(211, "FieldExpression", (Expression<Func<string>>)(() => context.BackupFileSizeFormat));
            builder.AddAttribute(212, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<DbBackupRecordDto, string>>)(item => cell =>
            {
                cell.OpenElement(213, "span");
                cell.AddAttribute(214, "style", "font-variant-numeric: tabular-nums; color: #595959;");
                cell.AddContent(215, item.Row.BackupFileSizeFormat ?? "-");
                cell.CloseElement();
            }));
            builder.CloseComponent();

            // 类型
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<DbBackupRecordDto, string>>(217);
            builder.AddAttribute(218, "Text", "类型");
            builder.AddAttribute(219, "Width", (int?)100);
            builder.AddAttribute(220, "Align", (Alignment?)Alignment.Center);
            builder.AddAttribute(221, "Field", context.BackupType);
            builder.AddAttribute(222, "FieldChanged", EventCallback.Factory.Create<string>(this, value => context.BackupType = value));
            builder.AddAttribute(223, "FieldExpression", (Expression<Func<string>>)(() => context.BackupType));
            // The type tag, like the cloud tag below, renders from the row itself. The Field
            // binding only serves the column's metadata.
            builder.AddAttribute(224, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<DbBackupRecordDto, string>>)(item => cell => RenderBackupTypeTag(cell, item.Row)));
            builder.CloseComponent();

            // 云端
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<DbBackupRecordDto, CloudSyncStatus>>(235);
            builder.AddAttribute(236, "Text", "云端");
            builder.AddAttribute(237, "Width", (int?)120);
            builder.AddAttribute(238, "Align", (Alignment?)Alignment.Center);
            builder.AddAttribute(239, "Field", context.CloudStatus);
            builder.AddAttribute(240, "FieldChanged", EventCallback.Factory.Create<CloudSyncStatus>(this, value => context.CloudStatus = value));
            builder.AddAttribute(241, "FieldExpression", (Expression<Func<CloudSyncStatus>>)(() => context.CloudStatus));
            builder.AddAttribute(242, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<DbBackupRecordDto, CloudSyncStatus>>)(item => cell => RenderCloudStatusTag(cell, item.Row)));
            builder.CloseComponent();

            // 操作
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<DbBackupRecordDto, Guid>>(256);
            builder.AddAttribute(257, "Text", "操作");
            // The width is recomputed on every render from the rows now loaded, so the action
            // column can resize after a reload.
            builder.AddAttribute(258, "Width", (int?)ActionColWidth);
            builder.AddAttribute(259, "Align", (Alignment?)Alignment.Center);
            builder.AddAttribute(260, "Fixed", true);
            builder.AddAttribute(261, "Field", context.Id);
            builder.AddAttribute(262, "FieldChanged", EventCallback.Factory.Create<Guid>(this, value => context.Id = value));
            builder.AddAttribute(263, "FieldExpression", (Expression<Func<Guid>>)(() => context.Id));
            builder.AddAttribute(264, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<DbBackupRecordDto, Guid>>)(item => cell => RenderActionButtons(cell, item.Row)));
            builder.CloseComponent();
        }

        private static void RenderBackupTypeTag(RenderTreeBuilder builder, DbBackupRecordDto row)
        {
            // Only the three known type strings get a color and icon; any other value, null
            // included, falls to the grey default. Null is then shown as "未知" in the tag text.
            var (color, icon) = row.BackupType switch
            {
                "手动备份" => ("blue", "cloud-server"),
                "管理端备份" => ("blue", "laptop"),
                "自动备份" => ("green", "sync"),
                _ => ("default", "question-circle")
            };

            builder.OpenComponent<Tag>(225);
            builder.AddAttribute(226, "Color", color);
            builder.AddAttribute(227, "ChildContent", (RenderFragment)(content =>
            {
                RenderIcon(content, 228, icon, style: "margin-right:4px;");
                content.AddContent(233, row.BackupType ?? "未知");
            }));
            builder.CloseComponent();
        }

        private static void RenderCloudStatusTag(RenderTreeBuilder builder, DbBackupRecordDto row)
        {
            // Any status other than Synced, Uploading or Failed shows as grey "not synced" with an
            // upload icon.
            var (color, icon, text) = row.CloudStatus switch
            {
                CloudSyncStatus.Synced => ("green", "cloud", "已同步"),
                CloudSyncStatus.Uploading => ("blue", "cloud-sync", "上传中"),
                CloudSyncStatus.Failed => ("red", "exclamation-circle", "失败"),
                _ => ("default", "cloud-upload", "未同步")
            };

            string tip;
            // The tooltip shows the last error for failed rows, the object key and upload time for
            // synced rows, and is empty otherwise. A synced row with no upload time ends with an
            // empty "时间:" line.
            if (row.CloudStatus == CloudSyncStatus.Failed)
            {
                tip = row.LastUploadError;
            }
            else if (row.CloudStatus == CloudSyncStatus.Synced)
            {
                tip = "对象: " + row.CloudObjectKey + "\n时间: " + row.LastUploadTime?.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                tip = "";
            }

            builder.OpenComponent<Tooltip>(243);
            builder.AddAttribute(244, "Title", tip);
            builder.AddAttribute(245, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<Tag>(246);
                tooltip.AddAttribute(247, "Color", color);
                tooltip.AddAttribute(248, "ChildContent", (RenderFragment)(content =>
                {
                    RenderIcon(content, 249, icon, style: "margin-right:4px;");
                    content.AddContent(254, text);
                }));
                tooltip.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderActionButtons(RenderTreeBuilder builder, DbBackupRecordDto row)
        {
            builder.OpenElement(265, "div");
            builder.AddAttribute(266, "class", "action-btns");

            // The download and restore buttons appear only when the file exists on disk right now.
            if (HasLocalFile(row))
            {
                builder.OpenElement(267, "a");
                builder.AddAttribute(268, "class", "btn-action-detail");
                builder.AddAttribute(269, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDownloadClick(row)));
                builder.AddContent(270, "下载");
                builder.CloseElement();

                builder.OpenElement(272, "a");
                builder.AddAttribute(273, "class", "btn-action-edit");
                builder.AddAttribute(274, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRestoreClick(row)));
                builder.AddContent(275, "还原");
                builder.CloseElement();
            }

            // Upload is offered for any local file not yet Synced, including failed and uploading
            // rows. Cloud download is offered only when there is no local file and the row is
            // Synced. Delete always appears.
            if (HasLocalFile(row) && row.CloudStatus != CloudSyncStatus.Synced)
            {
                builder.OpenElement(276, "a");
                builder.AddAttribute(277, "class", "btn-action-cloud");
                builder.AddAttribute(278, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSyncToCloudClick(row)));
                builder.AddContent(279, "同步到云");
                builder.CloseElement();
            }

            if (!HasLocalFile(row) && row.CloudStatus == CloudSyncStatus.Synced)
            {
                builder.OpenElement(280, "a");
                builder.AddAttribute(281, "class", "btn-action-cloud");
                builder.AddAttribute(282, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDownloadFromCloudClick(row)));
                builder.AddContent(283, "从云下载");
                builder.CloseElement();
            }

            builder.OpenElement(284, "a");
            builder.AddAttribute(285, "class", "btn-action-delete");
            builder.AddAttribute(286, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(row)));
            builder.AddContent(287, "删除");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListPagePagination>(297);
            // The pager writes the new index and size back into vPagerInfo through its changed
            // callbacks. OnPageChanged reloads through BindingDataSource, which reads those same
            // fields.
            builder.AddAttribute(298, "Total", (int)vPagerInfo.TotalCount);
            builder.AddAttribute(299, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(300, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(301, "PageIndexChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageIndex = value));
            builder.AddAttribute(302, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(303, "PageSizeChanged", EventCallback.Factory.Create<int>(this, value => vPagerInfo.PageSize = value));
            builder.CloseComponent();
        }

        private void RenderAutoDrawerContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(313, "div");
            builder.AddAttribute(314, "class", "cloud-drawer-body");
            builder.OpenElement(315, "div");
            builder.AddAttribute(316, "class", "cloud-config-card");
            RenderCardHeader(builder, 317, "history", "每天自动备份");

            builder.OpenElement(325, "div");
            builder.AddAttribute(326, "class", "cloud-config-form");

            // 开关
            builder.OpenElement(327, "div");
            builder.AddAttribute(328, "class", "cfg-row cfg-row-inline");
            builder.AddMarkupContent(329, "<label>自动备份</label>");
            builder.OpenComponent<Switch>(330);
            builder.AddAttribute(331, "CheckedChildren", "开启");
            builder.AddAttribute(332, "UnCheckedChildren", "关闭");
            // All controls in this drawer bind to AutoForm, never to AutoOptions, so nothing takes
            // effect until "save".
            builder.AddAttribute(333, "Checked", AutoForm.Enabled);
            builder.AddAttribute(334, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => AutoForm.Enabled = value));
            builder.CloseComponent();
            builder.CloseElement();

            // 备份时间
            builder.OpenElement(336, "div");
            builder.AddAttribute(337, "class", "cfg-row");
            builder.AddMarkupContent(338, "<label>备份时间</label>");
            builder.OpenElement(339, "div");
            builder.AddAttribute(340, "style", "display:flex; align-items:center; gap:8px;");

            builder.OpenComponent<Select<int, int>>(341);
            builder.AddAttribute(342, "Style", "width:120px;");
            builder.AddAttribute(343, "Value", AutoForm.Hour);
            builder.AddAttribute(344, "ValueChanged", EventCallback.Factory.Create<int>(this, value => AutoForm.Hour = value));
            builder.AddAttribute(345, "ValueExpression", (Expression<Func<int>>)(() => AutoForm.Hour));
            builder.AddAttribute(346, "SelectOptions", (RenderFragment)(options =>
            {
                for (int hour = 0; hour < 24; hour++)
                {
                    // The same sequence number is used for every option in the loop. Each option
                    // is wrapped in its own region by RenderSelectOption, and the hour label is
                    // zero-padded, such as "07 时".
                    RenderSelectOption(options, 347, hour, $"{hour:D2} 时");
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<Select<int, int>>(351);
            builder.AddAttribute(352, "Style", "width:120px;");
            builder.AddAttribute(353, "Value", AutoForm.Minute);
            builder.AddAttribute(354, "ValueChanged", EventCallback.Factory.Create<int>(this, value => AutoForm.Minute = value));
            builder.AddAttribute(355, "ValueExpression", (Expression<Func<int>>)(() => AutoForm.Minute));
            builder.AddAttribute(356, "SelectOptions", (RenderFragment)(options =>
            {
                foreach (int minute in AutoMinuteOptions)
                {
                    RenderSelectOption(options, 357, minute, $"{minute:D2} 分");
                }
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.AddMarkupContent(361, "<div class=\"cfg-hint\">到点时若电脑没开机，开机后会自动补做当天的备份。</div>");
            builder.CloseElement();

            // 保留份数
            builder.OpenElement(363, "div");
            builder.AddAttribute(364, "class", "cfg-row");
            builder.AddMarkupContent(365, "<label>本地保留份数</label>");
            builder.OpenComponent<InputNumber<int>>(366);
            // The count input allows 1 to 60 in steps of 1. The saved value is used as is by
            // SaveOptions.
            builder.AddAttribute(367, "Min", 1);
            builder.AddAttribute(368, "Max", 60);
            builder.AddAttribute(369, "Step", 1);
            builder.AddAttribute(370, "Style", "width:100%;");
            builder.AddAttribute(371, "Value", AutoForm.KeepCount);
            builder.AddAttribute(372, "ValueChanged", EventCallback.Factory.Create<int>(this, value => AutoForm.KeepCount = value));
            builder.AddAttribute(373, "ValueExpression", (Expression<Func<int>>)(() => AutoForm.KeepCount));
            builder.CloseComponent();
            builder.AddMarkupContent(375, "<div class=\"cfg-hint\">超出份数的自动备份会从最早的开始清理，手动备份不受影响。</div>");
            builder.CloseElement();

            // 登录提醒
            builder.OpenElement(377, "div");
            builder.AddAttribute(378, "class", "cfg-row cfg-row-inline");
            builder.AddMarkupContent(379, "<label>登录提醒</label>");
            builder.OpenComponent<Switch>(380);
            builder.AddAttribute(381, "CheckedChildren", "开启");
            builder.AddAttribute(382, "UnCheckedChildren", "关闭");
            builder.AddAttribute(383, "Checked", AutoForm.LoginRemind);
            builder.AddAttribute(384, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => AutoForm.LoginRemind = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(386, "<div class=\"cfg-hint\" style=\"margin-top:-8px;\">登录后若当天还没有备份，会弹窗提醒备份一次。</div>\r\n<div class=\"cfg-divider\"></div>");

            // 状态摘要
            builder.OpenElement(387, "div");
            builder.AddAttribute(388, "class", "cfg-summary");
            // The summary rows show loaded state: HasBackupToday and AutoOptions' last run time,
            // plus its last error, which appears only when not blank.
            RenderSummaryFlag(builder, 389, "今天", HasBackupToday, " 已备份", " 尚未备份");
            RenderSummaryRow(builder, 405, "上次自动备份", AutoOptions?.LastRunTime?.ToString("yyyy-MM-dd HH:mm:ss") ?? "暂无记录");
            if (!string.IsNullOrWhiteSpace(AutoOptions?.LastError))
            {
                builder.OpenElement(410, "div");
                builder.AddAttribute(411, "class", "cfg-summary-row");
                builder.AddMarkupContent(412, "<span class=\"cfg-summary-label\">上次失败原因</span>");
                builder.OpenElement(413, "span");
                builder.AddAttribute(414, "style", "color:#cf1322; text-align:right; word-break:break-all;");
                builder.AddContent(415, AutoOptions.LastError);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(417, "div");
            builder.AddAttribute(418, "class", "cfg-actions");
            builder.OpenComponent<Button>(419);
            builder.AddAttribute(420, "Type", "primary");
            builder.AddAttribute(421, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveAutoOptionsClick));
            builder.AddAttribute(422, "Loading", AutoSaveLoading);
            builder.AddAttribute(423, "ChildContent", (RenderFragment)(content =>
            {
                RenderIcon(content, 424, "save");
                content.AddContent(427, " 保存设置");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderCloudDrawerContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(437, "div");
            builder.AddAttribute(438, "class", "cloud-drawer-body");

            // 对象存储服务
            builder.OpenElement(439, "div");
            builder.AddAttribute(440, "class", "cloud-config-card");
            RenderCardHeader(builder, 441, "cloud-server", "对象存储服务");

            builder.OpenElement(449, "div");
            builder.AddAttribute(450, "class", "cloud-config-form");

            builder.OpenElement(451, "div");
            builder.AddAttribute(452, "class", "cfg-row");
            builder.AddMarkupContent(453, "<label>服务商</label>");
            builder.OpenComponent<Select<string, string>>(454);
            builder.AddAttribute(455, "Style", "width:100%;");
            // All cloud inputs bind to CloudForm. The test button uses these values directly,
            // while the summary below reads LoadedConfig.
            builder.AddAttribute(456, "Value", CloudForm.Provider);
            builder.AddAttribute(457, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CloudForm.Provider = value));
            builder.AddAttribute(458, "ValueExpression", (Expression<Func<string>>)(() => CloudForm.Provider));
            builder.AddAttribute(459, "SelectOptions", (RenderFragment)(options =>
            {
                // Only one provider option is offered, so the provider dropdown cannot be set to
                // anything else from this page.
                RenderSelectOption(options, 460, "TencentCos", "腾讯云 COS");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(464, "div");
            builder.AddAttribute(465, "class", "cfg-row");
            builder.AddMarkupContent(466, "<label>地域 (Region)</label>");
            builder.OpenComponent<Select<string, string>>(467);
            builder.AddAttribute(468, "Style", "width:100%;");
            builder.AddAttribute(469, "Value", CloudForm.Region);
            builder.AddAttribute(470, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CloudForm.Region = value));
            builder.AddAttribute(471, "ValueExpression", (Expression<Func<string>>)(() => CloudForm.Region));
            builder.AddAttribute(472, "SelectOptions", (RenderFragment)(options =>
            {
                RenderSelectOption(options, 473, "ap-beijing", "华北-北京 (ap-beijing)");
                RenderSelectOption(options, 477, "ap-shanghai", "华东-上海 (ap-shanghai)");
                RenderSelectOption(options, 481, "ap-guangzhou", "华南-广州 (ap-guangzhou)");
                RenderSelectOption(options, 485, "ap-chengdu", "西南-成都 (ap-chengdu)");
                RenderSelectOption(options, 489, "ap-hongkong", "港澳台-香港 (ap-hongkong)");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(493, "div");
            builder.AddAttribute(494, "class", "cfg-row");
            builder.AddMarkupContent(495, "<label>APPID</label>");
            RenderTextInput(builder, 496, "如 1250000000", CloudForm.AppId, value => CloudForm.AppId = value, () => CloudForm.AppId);
            builder.CloseElement();

            builder.OpenElement(502, "div");
            builder.AddAttribute(503, "class", "cfg-row");
            builder.AddMarkupContent(504, "<label>SecretId</label>");
            RenderTextInput(builder, 505, "AKID...（保存后将 AES 加密入库）", CloudForm.SecretId, value => CloudForm.SecretId = value, () => CloudForm.SecretId);
            builder.CloseElement();

            builder.OpenElement(511, "div");
            builder.AddAttribute(512, "class", "cfg-row");
            builder.AddMarkupContent(513, "<label>SecretKey</label>");
            // The secret key uses a password input, so it is masked on screen while still bound to
            // CloudForm like the other fields.
            builder.OpenComponent<InputPassword>(514);
            builder.AddAttribute(515, "Placeholder", "保存后将 AES 加密入库");
            builder.AddAttribute(516, "Value", CloudForm.SecretKey);
            builder.AddAttribute(517, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CloudForm.SecretKey = value));
            builder.AddAttribute(518, "ValueExpression", (Expression<Func<string>>)(() => CloudForm.SecretKey));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(520, "div");
            builder.AddAttribute(521, "class", "cfg-row");
            builder.AddMarkupContent(522, "<label>Bucket</label>");
            RenderTextInput(builder, 523, "如 examplebucket-1250000000（含 APPID 后缀）", CloudForm.Bucket, value => CloudForm.Bucket = value, () => CloudForm.Bucket);
            builder.CloseElement();

            builder.OpenElement(529, "div");
            builder.AddAttribute(530, "class", "cfg-row");
            builder.AddMarkupContent(531, "<label>路径前缀</label>");
            RenderTextInput(builder, 532, "backups/", CloudForm.PathPrefix, value => CloudForm.PathPrefix = value, () => CloudForm.PathPrefix);
            builder.CloseElement();

            builder.OpenElement(538, "div");
            builder.AddAttribute(539, "class", "cfg-actions");
            builder.OpenComponent<Button>(540);
            builder.AddAttribute(541, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnTestConnectionClick));
            builder.AddAttribute(542, "Loading", CloudTestLoading);
            builder.AddAttribute(543, "ChildContent", (RenderFragment)(content =>
            {
                RenderIcon(content, 544, "api");
                content.AddContent(547, " 测试连接");
            }));
            builder.CloseComponent();
            builder.OpenComponent<Button>(549);
            builder.AddAttribute(550, "Type", "primary");
            builder.AddAttribute(551, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveCloudConfigClick));
            builder.AddAttribute(552, "Loading", CloudSaveLoading);
            builder.AddAttribute(553, "ChildContent", (RenderFragment)(content =>
            {
                RenderIcon(content, 554, "save");
                content.AddContent(557, " 保存配置");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // 定时同步
            builder.OpenElement(559, "div");
            builder.AddAttribute(560, "class", "cloud-config-card");
            builder.AddAttribute(561, "style", "margin-top:16px;");
            RenderCardHeader(builder, 562, "schedule", "定时同步");

            builder.OpenElement(570, "div");
            builder.AddAttribute(571, "class", "cloud-config-form");

            builder.OpenElement(572, "div");
            builder.AddAttribute(573, "class", "cfg-row cfg-row-inline");
            builder.AddMarkupContent(574, "<label>自动上传</label>");
            builder.OpenComponent<Switch>(575);
            builder.AddAttribute(576, "CheckedChildren", "开启");
            builder.AddAttribute(577, "UnCheckedChildren", "关闭");
            builder.AddAttribute(578, "Checked", CloudForm.AutoUploadEnabled);
            builder.AddAttribute(579, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => CloudForm.AutoUploadEnabled = value));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(581, "div");
            builder.AddAttribute(582, "class", "cfg-row");
            builder.AddMarkupContent(583, "<label>扫描间隔（分钟）</label>");
            builder.OpenComponent<InputNumber<int>>(584);
            // The interval input allows 5 to 1440 minutes in steps of 5, that is up to one day.
            builder.AddAttribute(585, "Min", 5);
            builder.AddAttribute(586, "Max", 1440);
            builder.AddAttribute(587, "Step", 5);
            builder.AddAttribute(588, "Style", "width:100%;");
            builder.AddAttribute(589, "Value", CloudForm.AutoUploadIntervalMinutes);
            builder.AddAttribute(590, "ValueChanged", EventCallback.Factory.Create<int>(this, value => CloudForm.AutoUploadIntervalMinutes = value));
            builder.AddAttribute(591, "ValueExpression", (Expression<Func<int>>)(() => CloudForm.AutoUploadIntervalMinutes));
            builder.CloseComponent();
            builder.AddMarkupContent(593, "<div class=\"cfg-hint\">最小 5 分钟。修改后保存配置即可，新间隔将在下个调度周期生效。</div>");
            builder.CloseElement();

            builder.AddMarkupContent(594, "<div class=\"cfg-divider\"></div>");

            builder.OpenElement(595, "div");
            builder.AddAttribute(596, "class", "cfg-summary");
            // The summary reflects the saved config and the PendingCount of the current page, not
            // the unsaved form.
            RenderSummaryFlag(builder, 597, "已配置", LoadedConfig?.IsConfigured ?? false, " 是", " 未配置");
            RenderSummaryRow(builder, 613, "自动上传", LoadedConfig?.AutoUploadEnabled ?? false ? "已启用" : "未启用");
            RenderSummaryRow(builder, 619, "待同步", PendingCount + " 条");
            RenderSummaryRow(builder, 626, "上次同步", string.IsNullOrEmpty(LastSyncMessage) ? "暂无记录" : LastSyncMessage);
            builder.CloseElement();

            builder.OpenElement(632, "div");
            builder.AddAttribute(633, "class", "cfg-actions");
            builder.OpenComponent<Button>(634);
            builder.AddAttribute(635, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnManualSyncClick));
            builder.AddAttribute(636, "Loading", ManualSyncLoading);
            // Manual sync is disabled unless the saved config exists and is configured, so changes
            // made only in the form do not enable it until saved.
            builder.AddAttribute(637, "Disabled", LoadedConfig?.IsConfigured != true);
            builder.AddAttribute(638, "ChildContent", (RenderFragment)(content =>
            {
                RenderIcon(content, 639, "sync");
                content.AddContent(642, " 立即扫描并上传");
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderBackupModalContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(656, "div");
            builder.AddAttribute(657, "style", "padding: 4px 0;");
            builder.AddMarkupContent(658, "<div style=\"margin-bottom: 16px; color: #595959; line-height: 1.6;\">\r\n            将当前全部数据保存为一份备份，备份期间请不要关闭页面。\r\n        </div>");

            builder.OpenElement(659, "div");
            builder.AddAttribute(660, "class", "form-item");
            builder.AddMarkupContent(661, "<label style=\"display:block; margin-bottom: 6px;\">备份说明</label>");
            builder.OpenComponent<Input<string>>(662);
            builder.AddAttribute(663, "Placeholder", "可选，例如：系统升级前备份");
            // The summary is limited to 40 characters and locked while the backup runs.
            builder.AddAttribute(664, "MaxLength", 40);
            builder.AddAttribute(665, "Disabled", BackupLoading);
            builder.AddAttribute(666, "Value", vBackupSummary);
            builder.AddAttribute(667, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vBackupSummary = value));
            builder.AddAttribute(668, "ValueExpression", (Expression<Func<string>>)(() => vBackupSummary));
            builder.CloseComponent();
            builder.CloseElement();

            // The progress row appears only during a backup; it is redrawn after the
            // StateHasChanged call in OnConfirmBackupClick.
            if (BackupLoading)
            {
                builder.OpenElement(669, "div");
                builder.AddAttribute(670, "class", "backup-modal-progress");
                builder.OpenComponent<Icon>(671);
                builder.AddAttribute(672, "Type", "loading");
                builder.AddAttribute(673, "Theme", "outline");
                builder.AddAttribute(674, "Spin", true);
                builder.CloseComponent();
                builder.AddMarkupContent(676, "<span>正在备份，请稍候…</span>");
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderRestoreModalContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(686, "div");
            builder.AddAttribute(687, "class", "backup-modal-body");

            builder.OpenElement(688, "div");
            builder.AddAttribute(689, "class", "backup-modal-icon");
            RenderIcon(builder, 690, "warning", "filled", "font-size: 48px; color: #faad14;");
            builder.CloseElement();

            builder.AddMarkupContent(695, "<div class=\"backup-modal-title\" style=\"color: #d4380d;\">此操作不可撤销</div>");

            builder.OpenElement(696, "div");
            builder.AddAttribute(697, "class", "backup-modal-desc");
            builder.AddMarkupContent(698, "数据还原将<b>完全覆盖</b>当前数据库 ");
            builder.OpenElement(700, "b");
            // The database name is added as text content, so any HTML in it is escaped. The bold
            // warning around it uses literal markup.
            builder.AddContent(701, DatabaseName);
            builder.CloseElement();
            builder.AddMarkupContent(702, " 中的所有数据，还原后无法恢复到当前状态。\r\n            建议在执行前先<b>创建一次当前备份</b>。");
            builder.CloseElement();

            // The info block is drawn only while a target is set. It shows "-" for a blank summary
            // or a missing size.
            if (RestoreTarget != null)
            {
                builder.OpenElement(704, "div");
                builder.AddAttribute(705, "class", "backup-restore-info");
                RenderRestoreInfoRow(builder, 706, "备份时间", RestoreTarget.BackupTime.ToString("yyyy-MM-dd HH:mm:ss"));
                RenderRestoreInfoRow(builder, 712, "备份说明", string.IsNullOrWhiteSpace(RestoreTarget.BackupSummary) ? "-" : RestoreTarget.BackupSummary);
                RenderRestoreInfoRow(builder, 718, "文件大小", RestoreTarget.BackupFileSizeFormat ?? "-");
                builder.CloseElement();
            }

            builder.OpenElement(723, "div");
            builder.AddAttribute(724, "style", "margin-top: 16px;");
            builder.AddMarkupContent(725, "<div style=\"margin-bottom: 8px;\">请输入 <b>RESTORE</b> 以确认操作：</div>");
            RenderTextInput(builder, 726, "输入大写 RESTORE", vRestoreConfirmText, value => vRestoreConfirmText = value, () => vRestoreConfirmText);
            builder.CloseElement();

            builder.OpenElement(732, "div");
            builder.AddAttribute(733, "style", "display: flex; gap: 12px; margin-top: 20px;");

            builder.OpenComponent<Button>(734);
            builder.AddAttribute(735, "Block", true);
            builder.AddAttribute(736, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowRestoreModal = false));
            builder.AddAttribute(737, "Disabled", RestoreLoading);
            builder.AddAttribute(738, "ChildContent", (RenderFragment)(content => content.AddContent(739, "取消")));
            builder.CloseComponent();

            builder.OpenComponent<Button>(741);
            builder.AddAttribute(742, "Type", "primary");
            builder.AddAttribute(743, "Danger", true);
            builder.AddAttribute(744, "Block", true);
            builder.AddAttribute(745, "Loading", RestoreLoading);
            builder.AddAttribute(746, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmRestoreClick));
            // The confirm button enables only on an exact "RESTORE" match. That check is repeated
            // in OnConfirmRestoreClick.
            builder.AddAttribute(747, "Disabled", vRestoreConfirmText != "RESTORE");
            builder.AddAttribute(748, "ChildContent", (RenderFragment)(content =>
            {
                RenderIcon(content, 749, "rollback", style: "margin-right: 4px;");
                content.AddContent(753, "确认还原");
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        private static void RenderIcon(RenderTreeBuilder builder, int sequence, string type, string theme = "outline", string style = null)
        {
            // Each icon sits in its own region, so callers can pass any outer sequence number. The
            // Style attribute is added only when given, leaving the icon's default style
            // otherwise.
            builder.OpenRegion(sequence);
            builder.OpenComponent<Icon>(0);
            builder.AddAttribute(1, "Type", type);
            builder.AddAttribute(2, "Theme", theme);
            if (style != null)
            {
                builder.AddAttribute(3, "Style", style);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void RenderCardHeader(RenderTreeBuilder builder, int sequence, string iconType, string title)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cloud-config-card-header");
            RenderIcon(builder, 2, iconType);
            builder.OpenElement(3, "span");
            builder.AddContent(4, title);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void RenderSelectOption<TValue>(RenderTreeBuilder builder, int sequence, TValue value, string label)
        {
            builder.OpenRegion(sequence);
            // The option value and the select's item type share TValue, so both int selects and
            // string selects can use this helper.
            builder.OpenComponent<SelectOption<TValue, TValue>>(0);
            builder.AddAttribute(1, "Value", value);
            builder.AddAttribute(2, "Label", label);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// This helper is an instance method because the ValueChanged callback needs this component
        /// as the receiver. The expression feeds the input's ValueExpression for the bound
        /// property.
        /// </summary>
        private void RenderTextInput(RenderTreeBuilder builder, int sequence, string placeholder, string value, Action<string> onChanged, Expression<Func<string>> expression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Input<string>>(0);
            builder.AddAttribute(1, "Placeholder", placeholder);
            builder.AddAttribute(2, "Value", value);
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<string>(this, onChanged));
            builder.AddAttribute(4, "ValueExpression", expression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void RenderSummaryRow(RenderTreeBuilder builder, int sequence, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cfg-summary-row");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "cfg-summary-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddContent(6, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void RenderSummaryFlag(RenderTreeBuilder builder, int sequence, string label, bool ok, string okText, string warnText)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cfg-summary-row");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "cfg-summary-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            // The ok and warn branches use different sequence numbers, so switching between them
            // replaces the span rather than patching it in place.
            if (ok)
            {
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "cfg-summary-value-ok");
                RenderIcon(builder, 7, "check-circle", "filled");
                builder.AddContent(8, okText);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(9, "span");
                builder.AddAttribute(10, "class", "cfg-summary-value-warn");
                RenderIcon(builder, 11, "warning", "filled");
                builder.AddContent(12, warnText);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void RenderRestoreInfoRow(RenderTreeBuilder builder, int sequence, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "backup-restore-info-row");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "backup-restore-info-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddContent(6, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The stylesheet lays out the five stat cards in a five-column grid, drops to three
        /// columns at 1500px and below, and to two at 900px and below, where the clickable cards'
        /// action hint is also hidden.
        /// </summary>
        private const string PageStyles = @"<style>
    /* 统计卡 */
    .backup-stats-row {
        display: grid;
        grid-template-columns: repeat(5, 1fr);
        gap: 16px;
        padding: 0 16px 16px 16px;
    }

    .backup-stat-card {
        display: flex;
        align-items: center;
        gap: 14px;
        background: #fff;
        border: 1px solid #f0f0f0;
        border-radius: 8px;
        padding: 16px 20px;
        transition: box-shadow 0.2s, border-color 0.2s;
    }

    .backup-stat-card:hover {
        box-shadow: 0 2px 8px rgba(0,0,0,0.06);
        border-color: #e6e6e6;
    }

    /* 可点击的统计卡（云端状态 -> 打开配置抽屉） */
    .backup-stat-card--clickable {
        cursor: pointer;
        position: relative;
        transition: all 0.2s;
    }

    .backup-stat-card--clickable.is-unconfigured {
        background: linear-gradient(135deg, #faf4ff 0%, #fff 75%);
        border-color: #efdbff;
    }

    .backup-stat-card--clickable.is-configured {
        background: linear-gradient(135deg, #f6ffed 0%, #fff 75%);
        border-color: #d9f7be;
    }

    .backup-stat-card--clickable:hover {
        transform: translateY(-1px);
    }

    .backup-stat-card--clickable.is-unconfigured:hover {
        border-color: #722ed1;
        box-shadow: 0 4px 12px rgba(114, 46, 209, 0.18);
    }

    .backup-stat-card--clickable.is-configured:hover {
        border-color: #52c41a;
        box-shadow: 0 4px 12px rgba(82, 196, 26, 0.18);
    }

    .backup-stat-action-hint {
        margin-left: 6px;
        font-size: 11px;
        color: #bfbfbf;
        display: inline-flex;
        align-items: center;
        gap: 2px;
        transition: color 0.2s;
    }

    .backup-stat-card--clickable:hover .backup-stat-action-hint {
        color: #722ed1;
    }

    .backup-stat-card--clickable.is-configured:hover .backup-stat-action-hint {
        color: #52c41a;
    }

    .backup-stat-icon {
        display: flex;
        align-items: center;
        justify-content: center;
        width: 44px;
        height: 44px;
        border-radius: 10px;
        font-size: 22px;
        flex-shrink: 0;
    }

    .backup-stat-icon--total { background: #e6f7ff; color: #1890ff; }
    .backup-stat-icon--latest { background: #f6ffed; color: #52c41a; }
    .backup-stat-icon--size { background: #fff7e6; color: #fa8c16; }
    .backup-stat-icon--auto { background: #e6fffb; color: #13c2c2; }
    .backup-stat-icon--cloud { background: #f9f0ff; color: #722ed1; }

    .backup-stat-body { display: flex; flex-direction: column; min-width: 0; }
    .backup-stat-label { font-size: 13px; color: #8c8c8c; line-height: 1.4; }
    .backup-stat-value { font-size: 24px; font-weight: 600; color: #262626; line-height: 1.3; font-variant-numeric: tabular-nums; }
    .backup-stat-value--small { font-size: 14px; font-weight: 600; word-break: break-all; }

    /* Drawer 内容 */
    .cloud-drawer-body { padding: 4px 0; }

    .cloud-config-card {
        background: #fff;
        border: 1px solid #f0f0f0;
        border-radius: 8px;
        overflow: hidden;
    }

    .cloud-config-card-header {
        display: flex;
        align-items: center;
        gap: 8px;
        padding: 12px 16px;
        border-bottom: 1px solid #f0f0f0;
        background: #fafafa;
        font-size: 14px;
        font-weight: 600;
        color: #262626;
    }

    .cloud-config-form { padding: 18px 16px; }

    .cfg-row { margin-bottom: 14px; }
    .cfg-row label { display: block; margin-bottom: 4px; font-size: 13px; color: #595959; }
    .cfg-row-inline {
        display: flex;
        align-items: center;
        gap: 12px;
    }
    .cfg-row-inline label { margin-bottom: 0; min-width: 80px; }
    .cfg-hint { margin-top: 4px; font-size: 12px; color: #8c8c8c; }

    .cfg-divider {
        margin: 8px 0 14px;
        border-top: 1px dashed #f0f0f0;
    }

    .cfg-summary {
        background: #fafafa;
        border-radius: 6px;
        padding: 10px 14px;
        margin-bottom: 14px;
    }

    .cfg-summary-row {
        display: flex;
        justify-content: space-between;
        align-items: center;
        padding: 4px 0;
        font-size: 13px;
        color: #434343;
    }

    .cfg-summary-label { color: #8c8c8c; }
    .cfg-summary-value-ok { color: #52c41a; display: inline-flex; align-items: center; gap: 4px; }
    .cfg-summary-value-warn { color: #faad14; display: inline-flex; align-items: center; gap: 4px; }

    .cfg-actions {
        display: flex;
        gap: 12px;
        margin-top: 8px;
    }

    .btn-action-cloud {
        color: #722ed1;
        cursor: pointer;
        margin: 0 4px;
    }

    .btn-action-cloud:hover { color: #531dab; text-decoration: underline; }

    .backup-modal-body { text-align: center; padding: 8px 0; }
    .backup-modal-icon { margin-bottom: 16px; }

    .backup-modal-title {
        font-size: 18px;
        font-weight: 600;
        color: #262626;
        margin-bottom: 8px;
    }

    .backup-modal-desc {
        font-size: 14px;
        color: #595959;
        line-height: 1.6;
        margin-bottom: 4px;
    }

    .backup-restore-info {
        background: #fffbe6;
        border: 1px solid #ffe58f;
        border-radius: 8px;
        padding: 14px 18px;
        margin-top: 16px;
        text-align: left;
    }

    .backup-restore-info-row {
        display: flex;
        align-items: center;
        padding: 4px 0;
        font-size: 13px;
        color: #434343;
    }

    .backup-restore-info-label {
        width: 72px;
        flex-shrink: 0;
        color: #8c8c8c;
    }

    .backup-modal-progress {
        display: flex;
        align-items: center;
        gap: 8px;
        margin-top: 16px;
        padding: 8px 12px;
        border-radius: 6px;
        background: #e6f7ff;
        color: #1890ff;
        font-size: 13px;
    }

    @media (max-width: 1500px) {
        .backup-stats-row { grid-template-columns: repeat(3, 1fr); }
    }

    @media (max-width: 900px) {
        .backup-stats-row { grid-template-columns: repeat(2, 1fr); }
        .backup-stat-action-hint { display: none; }
    }
</style>";
    }
}
