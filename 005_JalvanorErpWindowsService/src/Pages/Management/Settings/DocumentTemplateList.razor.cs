/*
 * Backs a settings page that lists document templates. On initialization it fills an in-memory
 * list of eight name/description items and stamps the status line. Row-click and selection-change
 * handlers both set the shared selected item and report it in the status. Preview and export need
 * a selection first. The other toolbar actions only update the status and show a message pointing
 * the user to the desktop client. Every status value is built in one place with a time prefix.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

public partial class DocumentTemplateList : ComponentBase
{
    [Inject] private ModalService Modal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Initial status shown until the first UpdateStatus call replaces it; every later value
    /// carries a time prefix.
    /// </summary>
    private string statusText = "就绪";
    private bool loading;
    /// <summary>
    /// LoadData replaces this list as a whole rather than appending to it, so calling LoadData
    /// again does not duplicate entries.
    /// </summary>
    private List<TemplateFileItem> fileList = new();
    private BootstrapBlazor.Components.Table<TemplateFileItem>? dgvList;
    private List<TemplateFileItem> SelectedRows = new();
    /// <summary>
    /// Shared by both selection handlers and read by preview and export; while it is null those two
    /// actions warn and return.
    /// </summary>
    private TemplateFileItem? selectedFile;
    private SettingFormModel settingForm = new();

    private class SettingFormModel
    {
        public string EntpName { get; set; } = "";
        public string VersionNo { get; set; } = "";
        public string DocCode { get; set; } = "";
        public string DraftDept { get; set; } = "";
        public string Drafter { get; set; } = "";
        public string Reviewer { get; set; } = "";
        public string Approver { get; set; } = "";
    }

    private class TemplateFileItem
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    private async Task LoadData()
    {
        // Set before the try and cleared in finally, so the flag drops even when an exception is
        // reported.
        loading = true;
        try
        {
            // 模拟模板文件列表
            fileList = new List<TemplateFileItem>
            {
                new() { Name = "药品购进记录", Description = "药品购进记录模板" },
                new() { Name = "药品验收记录", Description = "药品验收记录模板" },
                new() { Name = "药品养护记录", Description = "药品养护记录模板" },
                new() { Name = "温湿度记录", Description = "温湿度监测记录模板" },
                new() { Name = "药品销毁记录", Description = "不合格药品销毁记录模板" },
                new() { Name = "药品召回记录", Description = "药品召回处理记录模板" },
                new() { Name = "清洁卫生记录", Description = "清洁卫生检查记录模板" },
                new() { Name = "设备使用记录", Description = "仪器设备使用记录模板" },
            };

            UpdateStatus("已加载模板文件列表");
        }
        catch (Exception ex)
        {
            // Failures are shown as a message and not rethrown, so initialization completes and
            // fileList keeps whatever value it last held.
            await Message.Error($"加载数据失败: {ex.Message}");
        }
        finally
        {
            loading = false;
        }
    }

    private void OnFileSelected(object newSelection)
    {
        // The as cast yields null for any object that is not a TemplateFileItem; that clears the
        // selection and leaves the status unchanged.
        selectedFile = newSelection as TemplateFileItem;
        if (selectedFile != null)
        {
            UpdateStatus($"当前文档: {selectedFile.Name}");
        }
    }

    private Task OnFileRowClick(TemplateFileItem item)
    {
        selectedFile = item;
        UpdateStatus($"当前文档: {item.Name}");
        // The work is synchronous, so a completed task satisfies the Task-returning signature.
        return Task.CompletedTask;
    }

    private async Task OnSettingClick()
    {
        // Only the status and a success message change; settingForm is not read here.
        UpdateStatus("文件设置项已更新");
        await Message.Success("设置已保存");
    }

    private async Task OnNewClick()
    {
        UpdateStatus("新建文档 (请在桌面端操作)");
        await Message.Info("文档编辑功能请在桌面端执行");
    }

    private async Task OnOpenClick()
    {
        UpdateStatus("打开文档 (请在桌面端操作)");
        await Message.Info("文档编辑功能请在桌面端执行");
    }

    private async Task OnSaveClick()
    {
        UpdateStatus("保存文档 (请在桌面端操作)");
        await Message.Info("文档编辑功能请在桌面端执行");
    }

    private async Task OnSaveAsClick()
    {
        UpdateStatus("另存为 (请在桌面端操作)");
        await Message.Info("文档编辑功能请在桌面端执行");
    }

    private async Task OnPreviewClick()
    {
        // With no selection, a warning is shown and the status is left as it was.
        if (selectedFile == null) { await Message.Warning("请先选择一个模板文件"); return; }
        UpdateStatus($"预览: {selectedFile.Name} (请在桌面端操作)");
        await Message.Info("文档预览功能请在桌面端执行");
    }

    private async Task OnExportClick()
    {
        if (selectedFile == null) { await Message.Warning("请先选择一个模板文件"); return; }
        UpdateStatus($"导出: {selectedFile.Name} (请在桌面端操作)");
        await Message.Info("文档导出功能请在桌面端执行");
    }

    private void UpdateStatus(string message)
    {
        // Example: the message "x" at 14:05:09 local time becomes "14:05:09 - x".
        statusText = $"{DateTime.Now:HH:mm:ss} - {message}";
    }
}
