/*
 * Provides a person picker bound to one string value, normally a user code, shown in a paged
 * drop-down table. Each table query calls SysUserAccountDal for just the requested page, passing
 * the table's search text as the keyword. The bound value is resolved to a row lazily inside
 * OnQueryAsync, from whichever page was fetched, while OnParametersSet only clears the selection.
 * OnUserSelected sends the picked row's UserCode back through ValueChanged.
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
    /// 人员选择组件
    /// </summary>
    public class UserSelect : ComponentBase
    {
        /// <summary>
        /// 当前选中的人员编码
        /// </summary>
        [Parameter]
        public string? Value { get; set; }

        /// <summary>
        /// 选中的人员编码变化回调
        /// </summary>
        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// 组件标题
        /// </summary>
        [Parameter]
        public string Title { get; set; } = "选择人员";

        /// <summary>
        /// 是否允许清空
        /// </summary>
        [Parameter]
        public bool AllowClear { get; set; } = true;

        /// <summary>
        /// Page sizes offered by the table pager; being static, the one array is shared by all
        /// instances.
        /// </summary>
        private static readonly IEnumerable<int> PageItemsSource = new[] { 10, 20, 50 };

        [Inject]
        private SysUserAccountDal SysUserAccountDal { get; set; } = null!;

        [Inject]
        private ModelCreatorService ModelCreator { get; set; } = null!;

        /// <summary>
        /// Null until a row is picked or a fetched page contains a row matching Value.
        /// </summary>
        private UserAccountDto? SelectedUser;

        /// <summary>
        /// Configures the SelectTable with its search box hidden, pagination and clearing on and a
        /// fixed placeholder, inside a wrapper limited to 150 to 200 pixels wide.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "min-width: 150px; max-width: 200px;");
            builder.OpenComponent<SelectTable<UserAccountDto>>(2);
            builder.AddAttribute(3, "Value", SelectedUser);
            builder.AddAttribute(4, "OnValueChanged", new Func<UserAccountDto, Task>(OnUserSelected));
            builder.AddAttribute(5, "OnQueryAsync", new Func<QueryPageOptions, Task<QueryData<UserAccountDto>>>(OnQueryAsync));
            builder.AddAttribute(6, "GetTextCallback", new Func<UserAccountDto, string>(GetDisplayText));
            builder.AddAttribute(7, "PlaceHolder", "请选择人员...");
            builder.AddAttribute(8, "IsClearable", true);
            builder.AddAttribute(9, "ShowSearch", false);
            builder.AddAttribute(10, "ShowEmpty", true);
            builder.AddAttribute(11, "IsPagination", true);
            builder.AddAttribute(12, "Height", 400);
            builder.AddAttribute(13, "TableMinWidth", (int?)470);
            builder.AddAttribute(14, "PageItemsSource", PageItemsSource);
            // Columns take sequence numbers 16 through 42, six per column with starts 7 apart, so
            // none overlap.
            builder.AddAttribute(15, "TableColumns", (RenderFragment<UserAccountDto>)(context => columns =>
            {
                AddTableColumn(columns, 16, "用户编码", 100, context.UserCode, v => context.UserCode = v, () => context.UserCode);
                AddTableColumn(columns, 23, "用户名", 130, context.UserName, v => context.UserName = v, () => context.UserName);
                AddTableColumn(columns, 30, "登录名", 120, context.LoginName, v => context.LoginName = v, () => context.LoginName);
                AddTableColumn(columns, 37, "联系电话", 120, context.Phone, v => context.Phone = v, () => context.Phone);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one TableColumn bound to a string property of the row: header text, width, field
        /// value, setter callback and field expression.
        /// </summary>
        private void AddTableColumn(RenderTreeBuilder builder, int sequence, string text, int width, string? value, Action<string> setter, Expression<Func<string>> expression)
        {
            builder.OpenComponent<TableColumn<UserAccountDto, string>>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "Width", (int?)width);
            builder.AddAttribute(sequence + 3, "Field", value);
            builder.AddAttribute(sequence + 4, "FieldChanged", EventCallback.Factory.Create(this, setter));
            builder.AddAttribute(sequence + 5, "FieldExpression", expression);
            builder.CloseComponent();
        }

        /// <summary>
        /// 搜索查询
        /// </summary>
        private async Task<QueryData<UserAccountDto>> OnQueryAsync(QueryPageOptions options)
        {
            try
            {
                var param = ModelCreator.Create<GetUserAccountParam>();
                param.KeyWord = options.SearchText ?? string.Empty;
                // Passes the pager's page straight through, and a PageItems of 0 or less falls
                // back to 10 rows. Example: PageIndex 3 with PageItems 20 asks the DAL for page 3
                // of size 20.
                param.PagerInfo = new Models.PagerInfo { PageIndex = options.PageIndex, PageSize = options.PageItems > 0 ? options.PageItems : 10 };

                var result = await Task.Run(() => SysUserAccountDal.GetUserAccountList(param));
                var items = result?.Values ?? new List<UserAccountDto>();
                // The DAL's total, cast to int, drives the pager, since Items holds only the
                // current page.
                var totalCount = (int)(result?.TotalCount ?? 0);

                // 如果有默认值且未加载，尝试加载默认值
                if (!string.IsNullOrEmpty(Value) && SelectedUser == null)
                {
                    // Matches Value first as a UserCode, then as an Id string, but only among rows
                    // of the page just fetched; a value whose row lies on another page stays
                    // unresolved until that page is queried. This runs only while nothing is
                    // selected, so an existing selection is kept.
                    SelectedUser = items.FirstOrDefault(x => x.UserCode == Value) 
                       ?? items.FirstOrDefault(x => x.Id.ToString() == Value);
                }

                return new QueryData<UserAccountDto>()
                {
                    Items = items,
                    TotalCount = totalCount,
                    IsSorted = false,
                    IsFiltered = !string.IsNullOrWhiteSpace(options.SearchText),
                    IsSearch = !string.IsNullOrWhiteSpace(options.SearchText)
                };
            }
            catch (Exception ex)
            {
                // Any failure is written to the console and yields an empty page with a total of
                // zero rather than propagating the exception.
                System.Console.WriteLine($"UserSelect OnQueryAsync Error: {ex.Message}");
                return new QueryData<UserAccountDto>()
                {
                    Items = new List<UserAccountDto>(),
                    TotalCount = 0
                };
            }
        }

        /// <summary>
        /// 显示文本
        /// </summary>
        private string GetDisplayText(UserAccountDto item)
        {
            // Shows the name with the login name in parentheses, for example "Ann (ann01)"; a null
            // item gives an empty string.
            return item != null ? $"{item.UserName} ({item.LoginName})" : string.Empty;
        }

        /// <summary>
        /// Only an empty Value is handled here; a new non-empty Value is matched later by
        /// OnQueryAsync, and only while nothing is selected.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (string.IsNullOrEmpty(Value))
            {
                SelectedUser = null;
            }
            // 其他情况由 OnQueryAsync 中的逻辑处理（如果已加载数据）
        }

        /// <summary>
        /// Writes back the row's UserCode, or null when the selection is cleared, and raises
        /// ValueChanged only when that differs from the current Value.
        /// </summary>
        private async Task OnUserSelected(UserAccountDto user)
        {
            SelectedUser = user;
            var newValue = user?.UserCode;
            if (Value != newValue)
            {
                Value = newValue;
                await ValueChanged.InvokeAsync(Value);
            }
        }
    }
}
