/*
 * Code-behind for a Blazor picker that lets the user choose one of the current tenant's annual
 * training plans and binds the choice through an id/name parameter pair. OnInitializedAsync fills
 * PlanList once through LoadData and then calls SyncSelected, which resolves the bound values to a
 * plan. OnQueryAsync searches and pages that in-memory list for the dropdown and never reloads it.
 * OnPlanSelected writes the picked plan's id and name back to the parent and then raises
 * OnSelected.
 */
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Common.Interfaces;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public partial class TrainingPlanPicker
{

    /// <summary>
    /// 绑定字段、值
    /// </summary>
    [Parameter]
    public string PlanIdValue { get; set; }
    [Parameter]
    public EventCallback<string> PlanIdValueChanged { get; set; }

    /// <summary>
    /// 名称绑定字段 (需与Id绑定字段成对出现)
    /// </summary>
    [Parameter]
    public string PlanNameValue { get; set; }
    [Parameter]
    public EventCallback<string> PlanNameValueChanged { get; set; }

    /// <summary>
    /// 选中计划后触发的回调，传递选中的培训计划DTO
    /// </summary>
    [Parameter]
    public EventCallback<GspTrainingPlanDto> OnSelected { get; set; }

    /// <summary>
    /// 占位符文字
    /// </summary>
    [Parameter]
    public string Placeholder { get; set; } = "请选择年度培训计划";

    /// <summary>
    /// 是否禁用
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// 获取文本回调
    /// </summary>
    private string GetDisplayText(GspTrainingPlanDto item)
    {
        // Null-safe so an empty selection renders as an empty string.
        return item?.PlanName ?? string.Empty;
    }


    [Inject]
    private ICurrentUser CurrentUser { get; set; }

    [Inject]
    private QualityViewDal QualityViewDal { get; set; }

    /// <summary>
    /// Loaded once by LoadData; both SyncSelected and OnQueryAsync read it, so it must be filled
    /// before either can find anything.
    /// </summary>
    private List<GspTrainingPlanDto> PlanList = new();
    private bool DataLoaded = false;
    /// <summary>
    /// Holds a PlanList element, or a name-only object built by SyncSelected when the bound name
    /// has no matching plan.
    /// </summary>
    private GspTrainingPlanDto SelectedPlan;

    protected override async Task OnInitializedAsync()
    {
        // Loading before syncing lets the bound id or name be matched against real plans.
        await LoadData();
        // 若初始值来自 Attribute 的 EditValue/EditText（而非 Picker 自己读库），在获取数据后补一次同步
        SyncSelected();
    }

    protected override void OnParametersSet()
    {
        // Runs each time the parent passes parameters, so selection follows external changes to
        // the bound values.
        SyncSelected();
    }

    private void SyncSelected()
    {
        // With nothing bound, the selection is cleared and no lookup runs.
        if (string.IsNullOrEmpty(PlanIdValue) && string.IsNullOrEmpty(PlanNameValue))
        {
            SelectedPlan = null;
            return;
        }

        // 优先使用ID查找
        if (!string.IsNullOrEmpty(PlanIdValue))
        {
            // Ids are compared as strings, so PlanIdValue must equal Id.ToString() exactly to
            // match.
            SelectedPlan = PlanList.FirstOrDefault(u => u.Id.ToString() == PlanIdValue);
        }

        // 如果ID未找到，尝试使用名称查找
        if (SelectedPlan == null && !string.IsNullOrEmpty(PlanNameValue))
        {
            SelectedPlan = PlanList.FirstOrDefault(u => u.PlanName == PlanNameValue);
        }

        // 如果列表中未找到，创建一个临时对象
        if (SelectedPlan == null && !string.IsNullOrEmpty(PlanNameValue))
        {
            // Keeps a bound name visible even when no loaded plan has it; the object carries only
            // PlanName and a default Id.
            SelectedPlan = new GspTrainingPlanDto { PlanName = PlanNameValue ?? string.Empty };
        }
    }

    private async Task OnPlanSelected(GspTrainingPlanDto plan)
    {
        SelectedPlan = plan;
        // A null plan yields null for both values, which clears both bindings.
        var newId = plan?.Id.ToString();
        var newName = plan?.PlanName;

        // Callbacks fire only on a real change, which avoids pushing an unchanged value back to
        // the parent and re-rendering it.
        if (PlanIdValue != newId)
        {
            PlanIdValue = newId;
            await PlanIdValueChanged.InvokeAsync(PlanIdValue);
        }

        if (PlanNameValue != newName)
        {
            PlanNameValue = newName;
            await PlanNameValueChanged.InvokeAsync(PlanNameValue);
        }

        // 触发外部回调，传递整个计划对象
        await OnSelected.InvokeAsync(plan);
    }

    private Task<QueryData<GspTrainingPlanDto>> OnQueryAsync(QueryPageOptions options)
    {
        // Works on the cached list only; plans added after the component initialised will not
        // appear.
        var query = Enumerable.AsEnumerable<GspTrainingPlanDto>(PlanList);

        if (!string.IsNullOrWhiteSpace(options.SearchText))
        {
            var keyword = options.SearchText;
            query = query.Where(u =>
                (u.PlanName?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (u.InstructorName?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false)
            );
        }



        // Counted before paging so the pager sees every match, not just the current page.
        var total = query.Count();
        // 分页处理
        if (options.PageItems > 0)
        {
            // PageIndex is 1-based: PageIndex 3 with PageItems 20 skips 40 rows and takes rows 41
            // to 60.
            query = query.Skip((options.PageIndex - 1) * options.PageItems).Take(options.PageItems);
        }

        // The work is synchronous, so the result is wrapped in a completed task.
        return Task.FromResult(new QueryData<GspTrainingPlanDto>
        {
            Items = query.ToList(),
            TotalCount = total,
            IsSearch = !string.IsNullOrWhiteSpace(options.SearchText),
            IsFiltered = !string.IsNullOrWhiteSpace(options.SearchText),
        });
    }

    private async Task LoadData()
    {
        try
        {
            // 对数据库进行查询, 将反复的通过该方法调用替代
            PlanList = await Task.Run(() =>
            {
                // Keeps the current tenant's undeleted plans, newest PlanTime first, and projects
                // each row to GspTrainingPlanDto.
                return OrmDb.Instance.Fsql.Select<GspTrainingPlanEntity>()
                                             .Where(x => x.TenantId == CurrentUser.TenantId && x.IsDeleted == false)
                                             .OrderByDescending(x => x.PlanTime)
                                             .ToList<GspTrainingPlanDto>();
            });

            // 设置数据加载完成标识
            DataLoaded = true;
        }
        catch
        {
            // On any failure the picker shows an empty list, the exception is discarded and
            // DataLoaded stays false.
            PlanList = new List<GspTrainingPlanDto>();
        }
    }

}
