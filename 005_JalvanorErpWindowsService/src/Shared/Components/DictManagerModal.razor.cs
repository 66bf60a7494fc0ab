/*
 * A Blazor modal that lists the dictionary entries of one DataType for the current tenant and lets
 * the user add, edit, delete or mark one as the default. OpenAsync loads the entries and shows the
 * modal. Each change is made through DatalibDal on a thread-pool task and then followed by Reload,
 * which fetches the list again, works out the next index number and clears any inline edit.
 * OnCancelClick hides the modal and notifies the parent.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public partial class DictManagerModal
{
    [Inject] private AppMessageService Message { get; set; }
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private DatalibDal DatalibDal { get; set; }

    [Parameter] public EventCallback OnClosed { get; set; }
    [Parameter] public string DataType { get; set; } = "";
    [Parameter] public string DataTypeName { get; set; } = "";

    private bool Visible;
    private List<DatalibEntity> Items = new();
    private string NewValue = "";
    private int NewIndexNo = 1;
    /// <summary>
    /// Id of the single row being edited inline. Null means no row is in edit mode, and
    /// EditingValue holds that row's unsaved text.
    /// </summary>
    private Guid? EditingId;
    private string EditingValue = "";

    public async Task OpenAsync()
    {
        await Reload();
        Visible = true;
        StateHasChanged();
    }

    private async Task Reload()
    {
        try
        {
            // The DAL call runs on a thread-pool task, and its result replaces the whole list.
            Items = await Task.Run(() =>
                DatalibDal.GetDatalibByType(CurrentUser.TenantId, DataType));
            // The next index is one past the highest existing index. For example, entries with
            // IndexNo 1, 3 and 2 give 4, and an empty list gives 1.
            NewIndexNo = (Items.Any() ? Items.Max(x => x.IndexNo) : 0) + 1;
            // Clearing edit state here discards any open inline edit after every add, save,
            // default change or delete.
            EditingId = null;
            EditingValue = "";
            StateHasChanged();
        }
        catch (Exception e)
        {
            await Message.Error("加载字典失败: " + e.Message);
        }
    }

    private async Task OnAddClick()
    {
        if (string.IsNullOrWhiteSpace(NewValue))
        {
            await Message.Warning("请输入设定值");
            return;
        }
        try
        {
            var entity = new DatalibEntity
            {
                Id = Guid.NewGuid(),
                DataType = DataType,
                DataTypeName = DataTypeName,
                Value = NewValue.Trim(),
                IndexNo = NewIndexNo,
                AllowEdit = true,
                AllowDelete = true,
                IsDefault = false,
                TenantId = CurrentUser.TenantId
            };
            await Task.Run(() => DatalibDal.SaveDatalib(entity, CurrentUser.TenantId));
            await Message.Success("新增成功");
            // NewValue is cleared only after a successful save, so a failed add keeps the typed
            // text.
            NewValue = "";
            await Reload();
        }
        catch (Exception e)
        {
            await Message.Error("新增失败: " + e.Message);
        }
    }

    private void OnEditClick(DatalibEntity row)
    {
        if (!row.AllowEdit)
        {
            Message.Warning("该字典项不允许编辑");
            return;
        }
        EditingId = row.Id;
        EditingValue = row.Value;
    }

    private void OnCancelEditClick()
    {
        EditingId = null;
        EditingValue = "";
    }

    private async Task OnSaveEditClick(DatalibEntity row)
    {
        if (string.IsNullOrWhiteSpace(EditingValue))
        {
            await Message.Warning("请输入设定值");
            return;
        }
        try
        {
            // The row is changed in memory before saving, so if the save fails it still shows the
            // new text until the next Reload.
            row.Value = EditingValue.Trim();
            await Task.Run(() => DatalibDal.SaveDatalib(row, CurrentUser.TenantId));
            await Message.Success("更新成功");
            await Reload();
        }
        catch (Exception e)
        {
            await Message.Error("更新失败: " + e.Message);
        }
    }

    private async Task OnSetDefaultClick(DatalibEntity row)
    {
        try
        {
            // ToList takes a snapshot before the loop changes IsDefault. Other defaults are
            // cleared first and the chosen row is saved last, which leaves at most one default
            // among the loaded items. A failure partway through can leave no default until the
            // next Reload.
            foreach (var item in Items.Where(x => x.IsDefault && x.Id != row.Id).ToList())
            {
                item.IsDefault = false;
                await Task.Run(() => DatalibDal.SaveDatalib(item, CurrentUser.TenantId));
            }
            row.IsDefault = true;
            await Task.Run(() => DatalibDal.SaveDatalib(row, CurrentUser.TenantId));
            await Message.Success("已设为默认");
            await Reload();
        }
        catch (Exception e)
        {
            await Message.Error("设置失败: " + e.Message);
        }
    }

    private async Task OnDeleteClick(DatalibEntity row)
    {
        if (!row.AllowDelete)
        {
            await Message.Warning("该字典项不允许删除");
            return;
        }
        // Nothing is deleted unless the user confirms the dialog.
        if (!await Message.ConfirmDeleteAsync($"确定删除「{row.Value}」？", "确认删除")) return;
        try
        {
            var input = new BaseDeleteParam { Id = row.Id, TenantId = CurrentUser.TenantId };
            await Task.Run(() => DatalibDal.DeleteDatalib(input));
            await Message.Success("删除成功");
            await Reload();
        }
        catch (Exception e)
        {
            await Message.Error("删除失败: " + e.Message);
        }
    }

    private async Task OnCancelClick()
    {
        Visible = false;
        // The parent callback is optional, so it is only invoked when one is bound.
        if (OnClosed.HasDelegate)
        {
            await OnClosed.InvokeAsync();
        }
    }
}
