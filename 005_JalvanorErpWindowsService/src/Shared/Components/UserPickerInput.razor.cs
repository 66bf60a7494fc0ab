/*
 * Provides a person picker that binds both a user's Id and name as strings and shows accounts in a
 * searchable drop-down table. LoadData pulls one page of up to 999 accounts from SysUserAccountDal
 * into UserAccountList, and OnQueryAsync then filters and pages that cached list in memory on each
 * table query. SyncSelectedFromValues turns the bound Id and name into the selected row, while
 * OnUserSelected pushes a picked row back out through the two change callbacks. SelectedUser is
 * the shared selection state read by rendering and written by parameter sync and the selection
 * handler.
 */
using System.Linq.Expressions;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 用户人员输入组件 - 带远程搜索功能
    /// </summary>
    public class UserPickerInput : ComponentBase
    {
        /// <summary>
        /// 当前选中的人员ID
        /// </summary>
        [Parameter]
        public string? IdValue { get; set; }

        /// <summary>
        /// 选中的人员ID变化回调
        /// </summary>
        [Parameter]
        public EventCallback<string> IdValueChanged { get; set; }

        /// <summary>
        /// 当前选中的人员名称
        /// </summary>
        [Parameter]
        public string? NameValue { get; set; }

        /// <summary>
        /// 选中的人员名称变化回调
        /// </summary>
        [Parameter]
        public EventCallback<string> NameValueChanged { get; set; }

        /// <summary>
        /// 占位符文本
        /// </summary>
        [Parameter]
        public string? Placeholder { get; set; } = "请选择人员";

        /// <summary>
        /// 是否禁用
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; }

        [Inject]
        private SysUserAccountDal SysUserAccountDal { get; set; } = null!;

        [Inject]
        private ModelCreatorService ModelCreator { get; set; } = null!;

        /// <summary>
        /// 人员数据源（用于显示）
        /// </summary>
        private List<UserAccountDto> UserAccountList = new();
        /// <summary>
        /// Set only after a successful load; it stays false after a failed load, so OnQueryAsync
        /// calls LoadData again on the next query.
        /// </summary>
        private bool DataLoaded = false;
        /// <summary>
        /// Row shown as the current value; it is either an entry of UserAccountList or a separate
        /// DTO built from the bound name alone by SyncSelectedFromValues.
        /// </summary>
        private UserAccountDto? SelectedUser = null;

        /// <summary>
        /// Renders a SelectTable bound to SelectedUser with this component's query, selection and
        /// text callbacks, with its search box and clearing switched on and a table height of 400.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "user-picker-input");
            builder.OpenComponent<SelectTable<UserAccountDto>>(2);
            builder.AddAttribute(3, "Value", SelectedUser);
            builder.AddAttribute(4, "OnValueChanged", new Func<UserAccountDto, Task>(OnUserSelected));
            builder.AddAttribute(5, "OnQueryAsync", new Func<QueryPageOptions, Task<QueryData<UserAccountDto>>>(OnQueryAsync));
            builder.AddAttribute(6, "GetTextCallback", new Func<UserAccountDto, string>(GetDisplayText));
            builder.AddAttribute(7, "PlaceHolder", Placeholder);
            builder.AddAttribute(8, "IsClearable", true);
            builder.AddAttribute(9, "ShowSearch", true);
            builder.AddAttribute(10, "ShowEmpty", true);
            builder.AddAttribute(11, "Height", 400);
            builder.AddAttribute(12, "TableMinWidth", (int?)450);
            builder.AddAttribute(13, "IsDisabled", Disabled);
            // Each AddTableColumn call uses six sequence numbers (sequence to sequence+5), so
            // starting points 15, 22, 29 and 36 keep the four columns from sharing numbers.
            builder.AddAttribute(14, "TableColumns", (RenderFragment<UserAccountDto>)(context => columns =>
            {
                AddTableColumn(columns, 15, "工号", 100, context.UserCode, v => context.UserCode = v, () => context.UserCode);
                AddTableColumn(columns, 22, "姓名", 130, context.UserName, v => context.UserName = v, () => context.UserName);
                AddTableColumn(columns, 29, "登录名", 120, context.LoginName, v => context.LoginName = v, () => context.LoginName);
                AddTableColumn(columns, 36, "联系电话", 120, context.Phone, v => context.Phone = v, () => context.Phone);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            // Uses sequence 43, above the 36+5 = 41 taken by the last column, and stretches the
            // wrapper and the select table to full width.
            builder.AddMarkupContent(43, "<style>\r\n    .user-picker-input { width: 100%; }\r\n    .user-picker-input .select-table { width: 100%; }\r\n</style>");
        }

        /// <summary>
        /// Emits one TableColumn for a string property of the row, passing its value, a change
        /// callback and an expression so the column is bound to that property.
        /// </summary>
        private void AddTableColumn(RenderTreeBuilder builder, int sequence, string text, int width, string? value, Action<string> setter, Expression<Func<string>> expression)
        {
            builder.OpenComponent<TableColumn<UserAccountDto, string>>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "Width", (int?)width);
            builder.AddAttribute(sequence + 3, "Field", value);
            // A written-back field goes through setter into the row object, which for loaded rows
            // is the same instance held in UserAccountList.
            builder.AddAttribute(sequence + 4, "FieldChanged", EventCallback.Factory.Create(this, setter));
            builder.AddAttribute(sequence + 5, "FieldExpression", expression);
            builder.CloseComponent();
        }

        /// <summary>
        /// A null item or a null name gives an empty display text.
        /// </summary>
        private string GetDisplayText(UserAccountDto item)
        {
            return item?.UserName ?? string.Empty;
        }

        /// <summary>
        /// The list must be loaded before syncing, because the Id and name lookups search
        /// UserAccountList.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadData();
            SyncSelectedFromValues();
        }

        /// <summary>
        /// Re-runs the sync whenever the parent passes new values, so a changed Id or name selects
        /// the matching loaded row.
        /// </summary>
        protected override void OnParametersSet()
        {
            SyncSelectedFromValues();
        }

        /// <summary>
        /// Resolves the selection in order: Id match, then name match, then a new DTO carrying only
        /// the name. Example: IdValue "" and NameValue "Li" with no loaded user named "Li" yields a
        /// DTO whose UserName is "Li" and whose other fields keep their defaults. With both values
        /// empty the selection is cleared.
        /// </summary>
        private void SyncSelectedFromValues()
        {
            if (string.IsNullOrEmpty(IdValue) && string.IsNullOrEmpty(NameValue))
            {
                SelectedUser = null;
                return;
            }

            if (!string.IsNullOrEmpty(IdValue))
            {
                // Ids are compared as strings, so IdValue must equal Id.ToString() exactly; no
                // match leaves SelectedUser null for the name fallback.
                SelectedUser = UserAccountList.FirstOrDefault(u => u.Id.ToString() == IdValue);
            }

            if (SelectedUser == null && !string.IsNullOrEmpty(NameValue))
            {
                SelectedUser = UserAccountList.FirstOrDefault(u => u.UserName == NameValue);
            }

            // Keeps a bound name visible even when it is not in the loaded list; a set Id with no
            // name and no match leaves nothing selected.
            if (SelectedUser == null && !string.IsNullOrEmpty(NameValue))
            {
                SelectedUser = new UserAccountDto 
                { 
                    UserName = NameValue ?? string.Empty,
                };
            }
        }

        /// <summary>
        /// Clearing the table passes null, which turns both values into null. Each value is written
        /// and its callback raised only when it differs from the current one, Id before name.
        /// </summary>
        private async Task OnUserSelected(UserAccountDto user)
        {
            SelectedUser = user;
            var newId = user?.Id.ToString();
            var newName = user?.UserName;
            
            if (IdValue != newId)
            {
                IdValue = newId;
                await IdValueChanged.InvokeAsync(IdValue);
            }
            
            if (NameValue != newName)
            {
                NameValue = newName;
                await NameValueChanged.InvokeAsync(NameValue);
            }
        }

        /// <summary>
        /// 搜索查询回调
        /// </summary>
        private async Task<QueryData<UserAccountDto>> OnQueryAsync(QueryPageOptions options)
        {
            // Covers a failed initial load by loading again before filtering.
            if (!DataLoaded)
            {
                await LoadData();
            }

            var items = UserAccountList.AsEnumerable();
            if (!string.IsNullOrWhiteSpace(options.SearchText))
            {
                // The keyword matches case-insensitively anywhere in the name, login name or user
                // code; null fields never match.
                var keyword = options.SearchText;
                items = items.Where(u =>
                    (u.UserName?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (u.LoginName?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (u.UserCode?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false));
            }

            // Counted after filtering but before paging, so the pager sees every match rather than
            // one page.
            var totalCount = items.Count();
            if (options.PageItems > 0)
            {
                // Example: 25 matches with PageIndex 2 and PageItems 10 skip 10 rows and take rows
                // 11 to 20, while TotalCount stays 25. A PageItems of 0 or less returns all
                // matches.
                items = items.Skip((options.PageIndex - 1) * options.PageItems).Take(options.PageItems);
            }

            return new QueryData<UserAccountDto>
            {
                Items = items.ToList(),
                TotalCount = totalCount,
                IsSorted = false,
                IsFiltered = !string.IsNullOrWhiteSpace(options.SearchText),
                IsSearch = !string.IsNullOrWhiteSpace(options.SearchText)
            };
        }

        /// <summary>
        /// On success replaces the cache with the DAL result, or with an empty list if the result
        /// or its Values is null. On any exception the cache becomes empty and DataLoaded keeps its
        /// previous value.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                var param = ModelCreator.Create<GetUserAccountParam>();
                // Requests a single page of 999 rows; accounts beyond that are never cached, so
                // they cannot be searched or matched here.
                param.PagerInfo = new Models.PagerInfo { PageIndex = 1, PageSize = 999 };
                // The synchronous DAL call runs on a thread-pool thread, so this method awaits it
                // instead of blocking the caller.
                var result = await Task.Run(() => SysUserAccountDal.GetUserAccountList(param));
                UserAccountList = result?.Values ?? new List<UserAccountDto>();
                DataLoaded = true;
            }
            catch
            {
                UserAccountList = new List<UserAccountDto>();
            }
        }
    }
}
