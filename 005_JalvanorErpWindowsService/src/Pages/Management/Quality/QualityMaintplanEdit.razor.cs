/*
 * Adds, edits or shows one display maintenance plan record in a Blazor page. On start, add mode
 * builds a new DTO with a fresh Guid, today's date and a default cycle from system settings. Edit
 * and detail modes load the record by Id through the data layer and copy its nullable fields into
 * plain view fields. The form binds to those view fields. Saving copies them back into the model,
 * passes it to the data layer and returns to the plan list.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>
/// 陈列养护计划（新增/编辑/详情）
/// EditMode = add / edit / detail（只读）
/// </summary>
public partial class QualityMaintplanEdit : ComponentBase
{
    [Inject] private ISystemContext SystemContext { get; set; } = null!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private GspMaintplanDal GspMaintplanDal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    [Parameter] public string EditMode { get; set; } = "add";
    [Parameter] public string? Id { get; set; }

    /// <summary>
    /// Only the exact string "detail" makes the form read-only, so an unknown mode is treated as
    /// editable.
    /// </summary>
    private bool isReadOnly => EditMode == "detail";
    private string pageTitle => EditMode switch
    {
        "add" => "新增陈列养护计划",
        "edit" => "编辑陈列养护计划",
        "detail" => "陈列养护计划详情",
        _ => "陈列养护计划"
    };
    private bool saving;

    private GspMaintplanDto model = new();

    // 视图镜像
    private int vPlanCycle = 1;
    /// <summary>
    /// These mirrors hold non-nullable copies so form controls can bind to plain bool and int
    /// values. A null in the record shows as false, or as 1 for the cycle.
    /// </summary>
    private bool vIsDrugMaint, vIsNearEffDrugTable, vIsHumiture, vIsDrugQualityArc;
    private bool vIsApparatusReg, vIsDrugDisConQue, vIsApparatusMaint, vIsAllPass;

    protected override async Task OnInitializedAsync()
    {
        // In edit or detail mode with a null or empty Id, nothing is loaded and the form shows an
        // empty DTO with default view values.
        if (EditMode == "add")
        {
            model = ModelCreator.Create<GspMaintplanDto>();
            model.Id = Guid.NewGuid();
            model.CreateTime = DateTime.Today;
            vPlanCycle = GetDefaultPlanCycle();
        }
        else if (!string.IsNullOrEmpty(Id))
        {
            await LoadModel();
        }
    }

    private int GetDefaultPlanCycle()
    {
        try
        {
            var def = SystemContext?.Settings?.DrgInsptCTime;
            // The setting is nullable, and comparing null with 0 gives false. So a null or
            // non-positive setting yields 1: a setting of 0 gives 1, and 7 gives 7.
            return def > 0 ? def!.Value : 1;
        }
        catch { return 1; }
    }

    private async Task LoadModel()
    {
        try
        {
            var getParam = ModelCreator.Create<BaseGetParam>();
            getParam.Keyword = Id;
            // Task.Run moves the synchronous data call off the render thread. If no record is
            // found, the result is null and the page falls back to an empty DTO.
            var dto = await Task.Run(() => GspMaintplanDal.GetModelById(getParam));
            model = dto ?? new GspMaintplanDto();
            BindViewFromModel();
        }
        catch (Exception ex)
        {
            await Message.Error($"加载数据失败: {ex.Message}");
        }
    }

    private void BindViewFromModel()
    {
        vPlanCycle = model.PlanCycle ?? 1;
        vIsDrugMaint = model.IsDrugMaint ?? false;
        vIsNearEffDrugTable = model.IsNearEffDrugTable ?? false;
        vIsHumiture = model.IsHumiture ?? false;
        vIsDrugQualityArc = model.IsDrugQualityArc ?? false;
        vIsApparatusReg = model.IsApparatusReg ?? false;
        vIsDrugDisConQue = model.IsDrugDisConQue ?? false;
        vIsApparatusMaint = model.IsApparatusMaint ?? false;
        vIsAllPass = model.IsAllPass ?? false;
    }

    private void BindModelFromView()
    {
        // Every flag is overwritten from the view, so a flag that was null in the loaded record is
        // saved as false. CreateTime is set only when it is still null.
        model.PlanCycle = vPlanCycle;
        model.IsDrugMaint = vIsDrugMaint;
        model.IsNearEffDrugTable = vIsNearEffDrugTable;
        model.IsHumiture = vIsHumiture;
        model.IsDrugQualityArc = vIsDrugQualityArc;
        model.IsApparatusReg = vIsApparatusReg;
        model.IsDrugDisConQue = vIsDrugDisConQue;
        model.IsApparatusMaint = vIsApparatusMaint;
        model.IsAllPass = vIsAllPass;
        model.CreateTime ??= DateTime.Today;
    }

    private async Task OnSaveClick()
    {
        // The finally block clears the flag even when the save throws.
        saving = true;
        try
        {
            BindModelFromView();
            var input = ModelCreator.Create<CreateGspMaintplanParam>();
            input.Model = model;
            // The same Create call runs in add and edit modes, passing the model with its existing
            // Id.
            await Task.Run(() => GspMaintplanDal.Create(input));
            await Message.Success("保存成功");
            // The page navigates away only after a successful save. On failure it stays open and
            // shows the error text.
            Navigation.NavigateTo("/management/quality/display-plan", forceLoad: false);
        }
        catch (Exception ex)
        {
            await Message.Error($"保存失败: {ex.Message}");
        }
        finally
        {
            saving = false;
        }
    }

    private void OnBackClick()
    {
        Navigation.NavigateTo("/management/quality/display-plan", forceLoad: false);
    }
}
