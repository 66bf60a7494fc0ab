/*
 * Code-behind for a Blazor dropdown that picks one user account and binds its Id, as a string,
 * through EditValue. LoadData requests the account list from the DAL as a single page of up to 999
 * rows. SyncSelectedFromEditValue maps the bound id to a loaded account after init and on every
 * parameter change. OnQueryAsync reloads only if no load has succeeded, then searches and pages
 * the list in memory. OnUserSelected pushes a new id back to the parent only when it differs.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using BootstrapBlazor.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public partial class UserDropListSelector
{
    /// <summary>
    /// 绑定字段、值、显示值
    /// </summary>
    [Parameter]
    public string EditValue { get; set; }

    [Parameter]
    public EventCallback<string> EditValueChanged { get; set; }

    /// <summary>
    /// 占位符文字
    /// </summary>
    [Parameter]
    public string Placeholder { get; set; } = "请选择人员";

    /// <summary>
    /// 是否禁用
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// 获取文本回调
    /// </summary>
    private string GetDisplayText(UserAccountDto item)
    {
        return item?.UserName ?? string.Empty;
    }

    [Inject]
    private SysUserAccountDal SysUserAccountDal { get; set; }

    [Inject]
    private ModelCreatorService ModelCreator { get; set; }

    /// <summary>
    /// Cached accounts shared by the id lookup and the dropdown query.
    /// </summary>
    private List<UserAccountDto> UserAccountList = new();
    private bool DataLoaded = false;
    private UserAccountDto SelectedUser;

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
        // 若初始值来自 Attribute 的 EditValue/EditText（而非 Picker 自己读库），在获取数据后补一次同步
        SyncSelectedFromEditValue();
    }

    protected override void OnParametersSet()
    {
        SyncSelectedFromEditValue();
    }

    private void SyncSelectedFromEditValue()
    {
        // An empty EditValue clears the selection without searching.
        if (string.IsNullOrEmpty(EditValue))
        {
            SelectedUser = null;
            return;
        }

        // Id strings that match no loaded account leave SelectedUser null, so the control shows no
        // selection.
        SelectedUser = UserAccountList.FirstOrDefault(u => u.Id.ToString() == EditValue);
    }

    private async Task OnUserSelected(UserAccountDto user)
    {
        SelectedUser = user;
        // Selecting nothing produces a null id, which clears the binding.
        var newValue = user?.Id.ToString();

        // Skips the callback when the id is unchanged, so the parent is not notified redundantly.
        if (EditValue != newValue)
        {
            EditValue = newValue;
            await EditValueChanged.InvokeAsync(EditValue);
        }
    }

    private async Task<QueryData<UserAccountDto>> OnQueryAsync(QueryPageOptions options)
    {
        // DataLoaded is set only after a successful load, so a failed initial load is retried on
        // each query.
        if (!DataLoaded)
        {
            await LoadData();
        }

        var query = Enumerable.AsEnumerable<UserAccountDto>(UserAccountList);

        if (!string.IsNullOrWhiteSpace(options.SearchText))
        {
            var keyword = options.SearchText;
            // A case-insensitive substring match on user name, login name or user code; a null
            // field counts as no match.
            query = query.Where(u =>
                (u.UserName?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (u.LoginName?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (u.UserCode?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false)
            );
        }

        // Total counts every match before paging so the pager reflects the full result.
        var total = query.Count();

        // 分页处理
        if (options.PageItems > 0)
        {
            // PageIndex is 1-based: PageIndex 2 with PageItems 10 skips 10 rows and takes the next
            // 10.
            query = query.Skip((options.PageIndex - 1) * options.PageItems).Take(options.PageItems);
        }

        var items = query.ToList();

        return new QueryData<UserAccountDto>
        {
            Items = items,
            TotalCount = total,
            IsSorted = false,
            IsFiltered = !string.IsNullOrWhiteSpace(options.SearchText),
            IsSearch = !string.IsNullOrWhiteSpace(options.SearchText)
        };
    }

    private async Task LoadData()
    {
        try
        {

            var param = ModelCreator.Create<GetUserAccountParam>();
            // Asks for page 1 with a page size of 999, so no more than 999 accounts are requested.
            param.PagerInfo = new PagerInfo
            {
                PageIndex = 1,
                PageSize = 999
            };

            // 对数据库进行查询, 将反复的通过该方法调用替代
            var pageList = await Task.Run(() => { return SysUserAccountDal.GetUserAccountList(param); });

            // A null result becomes an empty list, and the load still counts as successful.
            UserAccountList = pageList?.Values ?? new List<UserAccountDto>();

            // 设置数据加载完成标识
            DataLoaded = true;
        }
        catch
        {
            // On failure the list is emptied and DataLoaded stays false, which makes the next
            // OnQueryAsync try again.
            UserAccountList = new List<UserAccountDto>();
        }
    }
}
