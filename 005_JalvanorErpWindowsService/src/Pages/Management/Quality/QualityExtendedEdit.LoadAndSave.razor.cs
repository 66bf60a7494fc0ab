/*
 * Runs one edit page for many quality-record kinds: it reads the record kind from the URL path,
 * loads or creates the matching DTO, and saves it through the data-access classes.
 * OnParametersSetAsync calls ParseEditType and then calls BindingDataSource only when the kind has
 * changed. OnSaveClick maps the current DTO to its entity, saves it and returns through
 * OnBackClick. For defective drugs it first offers to stop sales of stock batches with the same
 * code and batch number. The editType string is the shared state behind every switch. The Id
 * parameter decides between edit mode and new-record mode.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Licensing;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

/// <summary>
/// 药品质量管理 - 扩展编辑/新增页面
/// 支持药品养护、验收、售后、质量档案等模块统一编辑
/// </summary>
public partial class QualityExtendedEdit : ComponentBase
{
    /// <summary>
    /// Used only to supply the tenant id when a health-check record is saved.
    /// </summary>
    [Inject]
    private ICurrentUser CurrentUser { get; set; }

    [Inject]
    private ModelCreatorService ModelCreator { get; set; }

    /// <summary>
    /// Used only by the defective-drug follow-up, to find sellable batches and switch their status
    /// off.
    /// </summary>
    [Inject]
    private GoodsBatchDal GoodsBatchDal { get; set; }

    /// <summary>
    /// Loads and saves health-check records for the "staff-exam" kind, which do not go through
    /// QualityViewDal.
    /// </summary>
    [Inject]
    private GspBodycheckDal GspBodycheckDal { get; set; }

    /// <summary>
    /// Reads and saves every other record kind, and resolves goods names from goods codes.
    /// </summary>
    [Inject]
    private QualityViewDal QualityViewDal { get; set; }

    [Inject]
    private AppMessageService Message { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; }

    /// <summary>
    /// The value is a string, so it can hold a non-GUID value; isEdit treats such a value as
    /// new-record mode.
    /// </summary>
    [Parameter]
    public string? Id { get; set; }

    /// <summary>
    /// True only when Id parses as a GUID; an empty Id or a value such as "abc" means a new record,
    /// which gets a fresh Guid on save.
    /// </summary>
    private bool isEdit => !string.IsNullOrEmpty(Id) && Guid.TryParse(Id, out _);

    /// <summary>
    /// Unknown kinds give an empty title. "batch-prohibition" appears here but has no case in
    /// BindingDataSource or OnSaveClick, so for that kind only the title, subtitle and back URL
    /// change.
    /// </summary>
    private string pageTitle => editType switch
    {
        "drug-maintenance" => (isEdit ? "编辑" : "新增") + "药品养护记录",
        "device-maintenance" => (isEdit ? "编辑" : "新增") + "仪器设备养护记录",
        "cleaning-qingdou" => (isEdit ? "编辑" : "新增") + "清斗复核记录",
        "cleaning-zhuangdou" => (isEdit ? "编辑" : "新增") + "装斗复核记录",
        "sanitation" => (isEdit ? "编辑" : "新增") + "清洁卫生检查记录",
        "temp-humidity" => (isEdit ? "编辑" : "新增") + "温湿度记录",
        "staff-training" => (isEdit ? "编辑" : "新增") + "员工培训记录",
        "staff-exam" => (isEdit ? "编辑" : "新增") + "员工体检记录",
        "receiving-record" => (isEdit ? "编辑" : "新增") + "收货验收记录",
        "after-sales" => (isEdit ? "编辑" : "新增") + "售后服务记录",
        "quality-file" => (isEdit ? "编辑" : "新增") + "药品质量档案",
        "defective-drug" => (isEdit ? "编辑" : "新增") + "不合格药品记录",
        "display-plan" => (isEdit ? "编辑" : "新增") + "陈列检查记录",
        "batch-prohibition" => (isEdit ? "编辑" : "新增") + "批次启禁售",
        _ => ""
    };

    /// <summary>
    /// Uses the same keys as pageTitle; any other kind gives an empty subtitle.
    /// </summary>
    private string pageSubtitle => editType switch
    {
        "drug-maintenance" => "记录药品养护检查情况",
        "device-maintenance" => "记录仪器设备养护情况",
        "cleaning-qingdou" => "记录中药饮片清斗复核情况",
        "cleaning-zhuangdou" => "记录中药饮片装斗复核情况",
        "sanitation" => "记录清洁卫生检查情况",
        "temp-humidity" => "记录药品陈列储存环境温湿度",
        "staff-training" => "记录员工培训情况",
        "staff-exam" => "记录员工健康体检情况",
        "receiving-record" => "记录药品收货验收情况",
        "after-sales" => "记录售后服务处理情况",
        "quality-file" => "管理药品质量档案信息",
        "defective-drug" => "记录不合格药品处理情况",
        "display-plan" => "记录药品陈列检查情况",
        "batch-prohibition" => "管理药品批次启禁售状态",
        _ => ""
    };

    /// <summary>
    /// "receiving-record" and "defective-drug" both map to GspReceivingInspection, matching how
    /// both are stored. "staff-exam" and "batch-prohibition" fall through to an empty string.
    /// </summary>
    private string GetEntityTypeName() => editType switch
    {
        "drug-maintenance" => "GspMtmain",
        "device-maintenance" => "GspDeviceMaintenance",
        "cleaning-qingdou" => "GspClearingReview",
        "cleaning-zhuangdou" => "GspLoadingReview",
        "sanitation" => "GspCleaningInspection",
        "temp-humidity" => "GspTemperature",
        "staff-training" => "GspTrainingRecord",
        "receiving-record" => "GspReceivingInspection",
        "defective-drug" => "GspReceivingInspection",
        "after-sales" => "GspAfterservice",
        "quality-file" => "GspQualityfiles",
        "display-plan" => "GspClearupbucket",
        _ => ""
    };

    /// <summary>
    /// Drives every switch in the page and is set only by ParseEditType. It starts empty, so the
    /// first parameter pass that finds a kind always triggers a load.
    /// </summary>
    private string editType = "";

    /// <summary>
    /// One DTO per kind, each created up front so the form never binds to null before loading.
    /// BindingDataSource replaces only the DTO of the current kind.
    /// </summary>
    private Jalvanor.Erp.Models.Dtos.GspMtmainDto mtEntity = new Jalvanor.Erp.Models.Dtos.GspMtmainDto();
    private Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto deviceMaintEntity = new Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto();
    private Jalvanor.Erp.Models.Dtos.GspClearingReviewDto clearingEntity = new Jalvanor.Erp.Models.Dtos.GspClearingReviewDto();
    private Jalvanor.Erp.Models.Dtos.GspLoadingReviewDto loadingEntity = new Jalvanor.Erp.Models.Dtos.GspLoadingReviewDto();
    private Jalvanor.Erp.Models.Dtos.GspCleaningInspectionDto cleaningEntity = new Jalvanor.Erp.Models.Dtos.GspCleaningInspectionDto();
    private Jalvanor.Erp.Models.Dtos.GspTemperatureDto tempEntity = new Jalvanor.Erp.Models.Dtos.GspTemperatureDto();
    private Jalvanor.Erp.Models.Dtos.GspTrainingRecordDto trainingRecordEntity = new Jalvanor.Erp.Models.Dtos.GspTrainingRecordDto();
    private Jalvanor.Erp.Models.Dtos.GspStaffMedicalDto staffMedicalEntity = new Jalvanor.Erp.Models.Dtos.GspStaffMedicalDto();
    /// <summary>
    /// This is the DTO the "staff-exam" kind loads and saves.
    /// </summary>
    private Jalvanor.Erp.Models.Dtos.GspBodycheckDto bodycheckEntity = new Jalvanor.Erp.Models.Dtos.GspBodycheckDto();
    private Jalvanor.Erp.Models.Dtos.GspReceivingInspectionDto receivingEntity = new Jalvanor.Erp.Models.Dtos.GspReceivingInspectionDto();
    private Jalvanor.Erp.Models.Dtos.GspAfterserviceDto afterServiceEntity = new Jalvanor.Erp.Models.Dtos.GspAfterserviceDto();
    private Jalvanor.Erp.Models.Dtos.GspQualityfilesDto qualityFileEntity = new Jalvanor.Erp.Models.Dtos.GspQualityfilesDto();
    /// <summary>
    /// Same DTO type as receivingEntity but kept as separate state; on save its InspectionResult is
    /// forced to "不合格".
    /// </summary>
    private Jalvanor.Erp.Models.Dtos.GspReceivingInspectionDto defectiveEntity = new Jalvanor.Erp.Models.Dtos.GspReceivingInspectionDto();
    private Jalvanor.Erp.Models.Dtos.GspClearupbucketDto displayPlanEntity = new Jalvanor.Erp.Models.Dtos.GspClearupbucketDto();

    /// <summary>
    /// Display names shown by the goods pickers for three kinds whose DTOs store only the goods
    /// code; they are filled when goods are picked, not when a record is loaded.
    /// </summary>
    private string vAfterSalesGoodsName = "";
    private string vQualityFileGoodsName = "";
    private string vDisplayPlanGoodsName = "";

    // 设备选择
    private void OnMaintDeviceSelected(Jalvanor.Erp.Models.Dtos.GspDeviceDto? device)
    {
        // A null selection is ignored, so the previously chosen device's values stay in place.
        if (device == null) return;
        // The device's name, serial and model are copied into the record itself. The factory and
        // purchase dates go only into view fields, and BindingDataSource refills them from the
        // device when editing.
        deviceMaintEntity.DeviceId = device.Id.ToString();
        deviceMaintEntity.DeviceNameSnapshot = device.DeviceName ?? string.Empty;
        deviceMaintEntity.DeviceSNSnapshot = device.DeviceSN ?? string.Empty;
        deviceMaintEntity.DeviceModelSnapshot = device.DeviceModel ?? string.Empty;
        vMaintFactoryDate = device.FactoryDate;
        vMaintPurchaseDate = device.PurchaseDate;
        // Re-renders so the form shows the copied device values.
        StateHasChanged();
    }

    // 培训计划选择
    private void OnTrainingPlanSelected(Jalvanor.Erp.Models.Dtos.GspTrainingPlanDto? plan)
    {
        if (plan == null) return;
        // Plan id and name are always overwritten; the fields below are filled only when the user
        // has left them blank.
        trainingRecordEntity.PlanId = plan.Id.ToString();
        trainingRecordEntity.PlanName = plan.PlanName ?? string.Empty;
        // Blank-only filling keeps values the user typed; an instructor already entered survives
        // even when a different plan is picked.
        if (string.IsNullOrEmpty(trainingRecordEntity.InstructorName))
            trainingRecordEntity.InstructorName = plan.InstructorName ?? string.Empty;
        if (string.IsNullOrEmpty(trainingRecordEntity.TeachingMethod))
            trainingRecordEntity.TeachingMethod = plan.TeachingMethod ?? string.Empty;
        // Zero counts as unset. With TrainingHours 0 and PlannedHours 2 the result is 2, an
        // entered 3 stays 3, and a plan with 0 planned hours leaves 0.
        if (trainingRecordEntity.TrainingHours == 0 && plan.PlannedHours > 0)
            trainingRecordEntity.TrainingHours = plan.PlannedHours;
        if (string.IsNullOrEmpty(trainingRecordEntity.TrainingLocation))
            trainingRecordEntity.TrainingLocation = plan.PlannedLocation ?? string.Empty;
        if (string.IsNullOrEmpty(trainingRecordEntity.TrainingContent))
            trainingRecordEntity.TrainingContent = plan.TrainingContent ?? string.Empty;
        StateHasChanged();
    }

    // 体检页签
    private string vExamTab = "1";
    /// <summary>
    /// Initial keys for the health-check tabs and sub-tabs, which PillTabCls compares against.
    /// </summary>
    private string vExamSubTab = "1a";

    // 售后-药品选择
    private void OnAfterSalesGoodsSelected(Jalvanor.Erp.Models.Dtos.GoodsBaseinfoDto? goods)
    {
        // Only the code goes into the record; the name is kept for display only.
        if (goods == null) return;
        afterServiceEntity.GoodCode = goods.GoodCode ?? "";
        vAfterSalesGoodsName = goods.GoodName ?? "";
    }

    // 质量档案-药品选择
    private void OnQualityFileGoodsSelected(Jalvanor.Erp.Models.Dtos.GoodsBaseinfoDto? goods)
    {
        if (goods == null) return;
        qualityFileEntity.GoodCode = goods.GoodCode ?? "";
        vQualityFileGoodsName = goods.GoodName ?? "";
    }

    // 陈列检查-药品选择
    private void OnDisplayPlanGoodsSelected(Jalvanor.Erp.Models.Dtos.GoodsBaseinfoDto? goods)
    {
        if (goods == null) return;
        displayPlanEntity.GoodCode = goods.GoodCode ?? "";
        vDisplayPlanGoodsName = goods.GoodName ?? "";
    }

    // 不合格药品-药品选择
    private void OnDefectiveGoodsSelected(Jalvanor.Erp.Models.Dtos.GoodsBaseinfoDto? goods)
    {
        // Unlike the other goods pickers, this one also copies name, specification and
        // manufacturer into the record.
        if (goods == null) return;
        defectiveEntity.GoodCode = goods.GoodCode ?? "";
        defectiveEntity.GoodName = goods.GoodName ?? "";
        defectiveEntity.Specification = goods.Spec ?? "";
        defectiveEntity.Manufacturer = goods.Factory ?? "";
    }

    /// <summary>
    /// 保存不合格登记后，若存在同批次的在售库存批次，提示是否禁售该批次。
    /// </summary>
    private async Task PromptProhibitDefectiveBatchesAsync()
    {
        // Runs after the record is already saved. Any failure is reported here and not rethrown,
        // so OnSaveClick still shows success and navigates back.
        try
        {
            // Both code and batch number are needed; with a blank BatchNo there is no query and no
            // prompt.
            if (string.IsNullOrWhiteSpace(defectiveEntity.GoodCode) || string.IsNullOrWhiteSpace(defectiveEntity.BatchNo))
            {
                return;
            }

            // The synchronous data call runs on a pool thread so the UI is not blocked while it
            // runs.
            var batches = await Task.Run(() => GoodsBatchDal.GetSellableBatches(defectiveEntity.GoodCode, defectiveEntity.BatchNo));
            // No sellable batch with this code and batch number means nothing to prohibit, so the
            // method ends silently.
            if (batches == null || batches.Count == 0)
            {
                return;
            }

            // The dialog shows the batch count; declining leaves every batch status unchanged.
            bool confirm = await Message.ConfirmAsync(
                $"检测到该药品存在在售库存批次：{defectiveEntity.GoodName}（{defectiveEntity.GoodCode}）批号 {defectiveEntity.BatchNo}，共 {batches.Count} 条。\n按 GSP 第八十七条，不合格药品应有效隔离、不得销售。是否立即禁售该批次？",
                "不合格药品批次禁售",
                "立即禁售",
                "取消",
                "danger");
            if (!confirm)
            {
                return;
            }

            // The situation text is capped at 200 characters. A 250-character text keeps its first
            // 200, giving a reason of "不合格药品登记：" plus 200 characters, 208 in all.
            string situation = defectiveEntity.UnqualifiedSituation ?? string.Empty;
            if (situation.Length > 200)
            {
                situation = situation[..200];
            }

            // Batches are updated one by one. If an update throws, the earlier batches stay
            // prohibited and control jumps to the catch.
            foreach (var batchEntity in batches)
            {
                var statusParam = ModelCreator.Create<UpdateBatchStatusParam>();
                statusParam.Status = false;
                statusParam.Id = batchEntity.Id;
                statusParam.Reason = string.IsNullOrWhiteSpace(situation) ? "不合格药品登记" : "不合格药品登记：" + situation;
                await Task.Run(() => GoodsBatchDal.UpdateGoodBatchStatus(statusParam));
            }

            await Message.Success($"已禁售 {batches.Count} 个批次");
        }
        catch (Exception ex)
        {
            // The text states the registration was saved, which holds because this method runs
            // only after the save.
            await Message.Error("批次禁售联动失败（登记已保存）: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns "pill-tab-btn active" when current equals key (for example "1a" and "1a"), and
    /// otherwise the plain class.
    /// </summary>
    private static string PillTabCls(string current, string key) =>
        current == key ? "pill-tab-btn active" : "pill-tab-btn";
    /// <summary>
    /// Runs on every parameter set, but reloads only when the parsed kind differs from the previous
    /// one, so a change of Id alone does not reload.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var oldType = editType;
        ParseEditType();
        if (oldType != editType)
            await BindingDataSource();
    }

    /// <summary>
    /// The kind comes from the URL path, not from a route parameter. Without an "edit" segment,
    /// editType keeps its current value.
    /// </summary>
    private void ParseEditType()
    {
        var uri = new Uri(Navigation.Uri);
        var segments = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        int editIdx = Array.IndexOf(segments, "edit");
        if (editIdx < 0) return;

        // For "/management/quality/edit/drug-maintenance/{guid}" the segment after edit is not a
        // GUID, so editType becomes "drug-maintenance".
        var nextSeg = editIdx + 1 < segments.Length ? segments[editIdx + 1] : null;
        // 下一段不是 GUID：/edit/{type}/{Id?}，下一段即 editType
        if (nextSeg != null && !Guid.TryParse(nextSeg, out _))
        {
            editType = nextSeg;
        }
        else if (editIdx >= 1)
        {
            // /{type}/edit/{Id?} → editType 从 edit 上一段取（路由名可能与实体名不同）
            var seg = segments[editIdx - 1];
            // Route names that differ from kind names are translated; for example
            // ".../display/edit/{guid}" gives "display-plan", and all other names pass through
            // unchanged.
            editType = seg switch
            {
                "display" => "display-plan",
                "staff-medical" => "staff-exam",
                _ => seg
            };
        }
    }

    /// <summary>
    /// In edit mode the record is fetched by the parsed Id and mapped into its DTO with Mapster's
    /// Adapt; in new mode a fresh DTO replaces the old one.
    /// </summary>
    protected async Task BindingDataSource()
    {
        switch (editType)
        {
            case "drug-maintenance":
                // This case has no new-mode branch, so in new mode mtEntity keeps whatever
                // instance it already holds.
                if (isEdit && Guid.TryParse(Id, out var mtId))
                    mtEntity = (await Task.Run(() => QualityViewDal.GetMtmainById(mtId))).Adapt<Jalvanor.Erp.Models.Dtos.GspMtmainDto>();
                break;
            case "device-maintenance":
                if (isEdit && Guid.TryParse(Id, out var dvId))
                {
                    deviceMaintEntity = (await Task.Run(() => QualityViewDal.GetDeviceMaintenanceById(dvId))).Adapt<Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto>();
                    // The maintenance record stores only DeviceId, so the device is fetched to
                    // fill the two date view fields. Guid.Parse throws if DeviceId is not a GUID.
                    if (deviceMaintEntity != null && !string.IsNullOrEmpty(deviceMaintEntity.DeviceId))
                    {
                        var devEntity = await Task.Run(() => QualityViewDal.GetDeviceById(Guid.Parse(deviceMaintEntity.DeviceId)));
                        if (devEntity != null)
                        {
                            vMaintFactoryDate = devEntity.FactoryDate;
                            vMaintPurchaseDate = devEntity.PurchaseDate;
                        }
                    }
                }
                else
                {
                    // New mode also clears the date fields, so dates from an earlier device do not
                    // show.
                    deviceMaintEntity = new Jalvanor.Erp.Models.Dtos.GspDeviceMaintenanceDto();
                    vMaintFactoryDate = null;
                    vMaintPurchaseDate = null;
                }
                break;
            case "cleaning-qingdou":
                if (isEdit && Guid.TryParse(Id, out var q1Id))
                    clearingEntity = (await Task.Run(() => QualityViewDal.GetClearingReviewById(q1Id))).Adapt<Jalvanor.Erp.Models.Dtos.GspClearingReviewDto>();
                else
                    clearingEntity = new Jalvanor.Erp.Models.Dtos.GspClearingReviewDto();
                break;
            case "cleaning-zhuangdou":
                if (isEdit && Guid.TryParse(Id, out var q2Id))
                    loadingEntity = (await Task.Run(() => QualityViewDal.GetLoadingReviewById(q2Id))).Adapt<Jalvanor.Erp.Models.Dtos.GspLoadingReviewDto>();
                else
                    loadingEntity = new Jalvanor.Erp.Models.Dtos.GspLoadingReviewDto();
                break;
            case "sanitation":
                if (isEdit && Guid.TryParse(Id, out var s1Id))
                    cleaningEntity = (await Task.Run(() => QualityViewDal.GetCleaningInspectionById(s1Id))).Adapt<Jalvanor.Erp.Models.Dtos.GspCleaningInspectionDto>();
                else
                    cleaningEntity = new Jalvanor.Erp.Models.Dtos.GspCleaningInspectionDto();
                break;
            case "temp-humidity":
                if (isEdit && Guid.TryParse(Id, out var t1Id))
                    tempEntity = (await Task.Run(() => QualityViewDal.GetTemperatureById(t1Id))).Adapt<Jalvanor.Erp.Models.Dtos.GspTemperatureDto>();
                else
                    tempEntity = new Jalvanor.Erp.Models.Dtos.GspTemperatureDto();
                break;
            case "staff-training":
                if (isEdit && Guid.TryParse(Id, out var w1Id))
                    trainingRecordEntity = (await Task.Run(() => QualityViewDal.GetTrainingRecordById(w1Id))).Adapt<Jalvanor.Erp.Models.Dtos.GspTrainingRecordDto>();
                else
                    trainingRecordEntity = new Jalvanor.Erp.Models.Dtos.GspTrainingRecordDto();
                break;
            case "staff-exam":
                if (isEdit && Guid.TryParse(Id, out var b1Id))
                    bodycheckEntity = await Task.Run(() => GspBodycheckDal.GetModelById(new Jalvanor.Erp.Models.Params.Common.BaseGetParam { Keyword = b1Id.ToString() }));
                else
                    bodycheckEntity = new Jalvanor.Erp.Models.Dtos.GspBodycheckDto();
                break;
            case "receiving-record":
                if (isEdit && Guid.TryParse(Id, out var r1Id))
                    receivingEntity = (await Task.Run(() => QualityViewDal.GetReceivingInspectionById(r1Id))).Adapt<Jalvanor.Erp.Models.Dtos.GspReceivingInspectionDto>();
                else
                    receivingEntity = new Jalvanor.Erp.Models.Dtos.GspReceivingInspectionDto();
                break;
            case "defective-drug":
                // Defective-drug records are read with the same receiving-inspection getter as
                // "receiving-record".
                if (isEdit && Guid.TryParse(Id, out var r2Id))
                    defectiveEntity = (await Task.Run(() => QualityViewDal.GetReceivingInspectionById(r2Id))).Adapt<Jalvanor.Erp.Models.Dtos.GspReceivingInspectionDto>();
                else
                    defectiveEntity = new Jalvanor.Erp.Models.Dtos.GspReceivingInspectionDto();
                break;
            case "after-sales":
                if (isEdit && Guid.TryParse(Id, out var a2Id))
                    afterServiceEntity = (await Task.Run(() => QualityViewDal.GetAfterserviceById(a2Id))).Adapt<Jalvanor.Erp.Models.Dtos.GspAfterserviceDto>();
                else
                    afterServiceEntity = new Jalvanor.Erp.Models.Dtos.GspAfterserviceDto();
                break;
            case "quality-file":
                if (isEdit && Guid.TryParse(Id, out var f2Id))
                    qualityFileEntity = (await Task.Run(() => QualityViewDal.GetQualityfilesById(f2Id))).Adapt<Jalvanor.Erp.Models.Dtos.GspQualityfilesDto>();
                else
                    qualityFileEntity = new Jalvanor.Erp.Models.Dtos.GspQualityfilesDto();
                break;
            case "display-plan":
                if (isEdit && Guid.TryParse(Id, out var d1Id))
                    displayPlanEntity = (await Task.Run(() => QualityViewDal.GetClearupbucketById(d1Id))).Adapt<Jalvanor.Erp.Models.Dtos.GspClearupbucketDto>();
                else
                    displayPlanEntity = new Jalvanor.Erp.Models.Dtos.GspClearupbucketDto();
                break;
            default:
                break;
        }
        // Re-renders so the form binds to the freshly assigned DTO.
        StateHasChanged();
    }

    /// <summary>
    /// For each kind, a new record gets its Guid on the DTO before mapping, so the saved entity
    /// carries it. isEdit is passed to SaveEntity. Kinds with no case still reach the success
    /// message and navigate back.
    /// </summary>
    private async Task OnSaveClick()
    {
        try
        {
            switch (editType)
            {
                case "drug-maintenance":
                    if (!isEdit) mtEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(mtEntity.Adapt<GspMtmainEntity>(), isEdit));
                    break;
                case "device-maintenance":
                    if (!isEdit) deviceMaintEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(deviceMaintEntity.Adapt<GspDeviceMaintenanceEntity>(), isEdit));
                    break;
                case "cleaning-qingdou":
                    if (!isEdit) clearingEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(clearingEntity.Adapt<GspClearingReviewEntity>(), isEdit));
                    break;
                case "cleaning-zhuangdou":
                    if (!isEdit) loadingEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(loadingEntity.Adapt<GspLoadingReviewEntity>(), isEdit));
                    break;
                case "sanitation":
                    if (!isEdit) cleaningEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(cleaningEntity.Adapt<GspCleaningInspectionEntity>(), isEdit));
                    break;
                case "temp-humidity":
                    if (!isEdit) tempEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(tempEntity.Adapt<GspTemperatureEntity>(), isEdit));
                    break;
                case "staff-training":
                    if (!isEdit) trainingRecordEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(trainingRecordEntity.Adapt<GspTrainingRecordEntity>(), isEdit));
                    break;
                case "staff-exam":
                    if (!isEdit) bodycheckEntity.Id = Guid.NewGuid();
                    // The health-check record is saved through its own data class with the DTO,
                    // without mapping to an entity and without the isEdit flag; that class sets the
                    // row's tenant from the parameter, so the signed-in user's tenant goes with it.
                    await Task.Run(() => GspBodycheckDal.Create(new Jalvanor.Erp.Models.Params.Common.BaseParam<Jalvanor.Erp.Models.Dtos.GspBodycheckDto> { TenantId = CurrentUser.TenantId, Model = bodycheckEntity }));
                    break;
                case "receiving-record":
                    if (!isEdit) receivingEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(receivingEntity.Adapt<GspReceivingInspectionEntity>(), isEdit));
                    break;
                case "defective-drug":
                    // The result is forced before mapping, whatever the form holds, so every
                    // record saved from this page is marked unqualified.
                    defectiveEntity.InspectionResult = "不合格";
                    if (!isEdit) defectiveEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(defectiveEntity.Adapt<GspReceivingInspectionEntity>(), isEdit));
                    // Runs only after the save returns; its own errors are caught inside it, so
                    // they never show as a save failure.
                    await PromptProhibitDefectiveBatchesAsync();
                    break;
                case "after-sales":
                    if (!isEdit) afterServiceEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(afterServiceEntity.Adapt<GspAfterserviceEntity>(), isEdit));
                    break;
                case "quality-file":
                    if (!isEdit) qualityFileEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(qualityFileEntity.Adapt<GspQualityfilesEntity>(), isEdit));
                    break;
                case "display-plan":
                    if (!isEdit) displayPlanEntity.Id = Guid.NewGuid();
                    await Task.Run(() => QualityViewDal.SaveEntity(displayPlanEntity.Adapt<GspClearupbucketEntity>(), isEdit));
                    break;
            }
            // On success the page always leaves for the list; on failure it shows the message and
            // stays, keeping the user's input.
            await Message.Success("保存成功");
            OnBackClick();
        }
        catch (Exception ex)
        {
            await Message.Error("保存失败: " + ex.Message);
        }
    }

    private void OnBackClick()
    {
        // Uses the reverse of ParseEditType's route translation: "staff-exam" returns to
        // ".../staff-medical" and "display-plan" to ".../display". Unknown kinds go to the
        // receiving-record list.
        var url = editType switch
        {
            "drug-maintenance" => "/management/quality/drug-maintenance",
            "device-maintenance" => "/management/quality/device-maintenance",
            "batch-prohibition" => "/management/quality/batch-prohibition",
            "display-plan" => "/management/quality/display",
            "cleaning-qingdou" => "/management/quality/qingdou",
            "cleaning-zhuangdou" => "/management/quality/zhuangdou",
            "sanitation" => "/management/quality/sanitation",
            "temp-humidity" => "/management/quality/temp-humidity",
            "staff-training" => "/management/quality/staff-training",
            "staff-exam" => "/management/quality/staff-medical",
            "receiving-record" => "/management/quality/receiving-record",
            "defective-drug" => "/management/quality/defective-drug",
            "quality-file" => "/management/quality/quality-file",
            "after-sales" => "/management/quality/after-sales",
            _ => "/management/quality/receiving-record"
        };
        Navigation.NavigateTo(url);
    }

    // 药品名称解析（根据药品编码查询药品名称）
    private string GetAfterSalesGoodsName() => QualityViewDal.GetGoodsNameByCode(afterServiceEntity.GoodCode);
    private string GetQualityFileGoodsName() => QualityViewDal.GetGoodsNameByCode(qualityFileEntity.GoodCode);
    private string GetDisplayPlanGoodsName() => QualityViewDal.GetGoodsNameByCode(displayPlanEntity.GoodCode);
}
