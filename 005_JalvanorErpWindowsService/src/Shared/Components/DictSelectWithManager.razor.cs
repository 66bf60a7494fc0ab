/*
 * Shows a dropdown of dictionary entries for the current tenant and the given DataType, and passes
 * the chosen entry text back through two-way binding on Value. The entry list is loaded when
 * DataType changes, and reloaded after the manager modal closes, so edits made there show up in
 * the dropdown.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 「下拉选项传 DataType 名称」的场景（Cat-A 业务字段、供应商/客户等类别）：
    /// Value 是 DataType 的条目文本；旁边带「管理」按钮，弹出 DictManagerModal 增删改。
    /// </summary>
    public partial class DictSelectWithManager : ComponentBase
    {
        [Parameter] public string Value { get; set; } = string.Empty;
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        /// <summary>字典类型名，如 "供应商类别"、"销售类型"、"客户类别"，对应 DatalibEntity.Type</summary>
        [Parameter] public string DataType { get; set; } = "";
        /// <summary>弹窗标题里展示的中文名（多数情况与 DataType 相同）</summary>
        [Parameter] public string DataTypeName { get; set; } = "";
        [Parameter] public string Placeholder { get; set; } = "请选择";
        [Parameter] public bool Disabled { get; set; } = false;

        [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
        [Inject] private DatalibDal DatalibDal { get; set; } = default!;

        private List<DatalibEntity> Items = new();
        /// <summary>
        /// Holds the DataType the current Items were loaded for, so parameter updates that keep the
        /// same DataType skip the query.
        /// </summary>
        private string LoadedForDataType = "";

        protected override async Task OnParametersSetAsync()
        {
            if (LoadedForDataType != DataType)
            {
                LoadedForDataType = DataType;
                await LoadItems();
            }
        }

        private async Task LoadItems()
        {
            // A blank DataType clears the options without querying.
            if (string.IsNullOrWhiteSpace(DataType)) { Items = new(); return; }
            try
            {
                // The DAL call runs on the thread pool through Task.Run; if it throws, Items
                // becomes an empty list and the dropdown has no options.
                Items = await Task.Run(() => DatalibDal.GetDatalibByType(CurrentUser.TenantId, DataType));
            }
            catch
            {
                Items = new();
            }
        }

        private async Task OnValueChangedInternal(string newValue)
        {
            // A null selection is stored and reported to the parent as an empty string.
            Value = newValue ?? string.Empty;
            if (ValueChanged.HasDelegate) await ValueChanged.InvokeAsync(Value);
        }

        // ===== 管理按钮 =====
        private DictManagerModal? UcManagerModal;

        private async Task OnManageClick()
        {
            // The modal reference is assigned only after render, so an earlier click does nothing.
            if (UcManagerModal is null) return;
            await UcManagerModal.OpenAsync();
        }

        private async Task OnManagerClosed()
        {
            // 用户在弹窗里可能增删改了条目，刷新列表保证下拉框选项同步
            await LoadItems();
            // Re-renders so the dropdown shows the reloaded Items.
            StateHasChanged();
        }
    }
}
