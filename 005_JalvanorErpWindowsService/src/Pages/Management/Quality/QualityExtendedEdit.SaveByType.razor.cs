/*
 * Save handlers for this partial page component, one per record type. Most forward the edited
 * entity to its service's Update. The device, cleaning, temperature, exam and receiving-inspection
 * handlers first check conditions and try a "WithLedger" service call, showing a success message
 * when it returns true. The exam handler saves a copy carrying the selected months and then
 * reloads the page's data in place. The quality-file handler saves the record and then uploads its
 * attached file.
 */
using AntDesign;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Helpers;
using Jalvanor.Erp.Windows.Service.Services.Interfaces;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality;

public partial class QualityExtendedEdit : ComponentBase
{
    private Task SaveMtaintenance(GspMtmainEntity m) => MtmainServices.Update(m);
    private Task SaveDeviceMaintenance(GspDeviceMaintenanceEntity m) => DeviceMaintenanceServices.Update(m);
    private async Task SaveEquipment(GspDeviceEntity m)
    {
        var init = m.InitDate.HasValue && m.InitDate.Value.Year <= 1;
        var daily = m.DailyDate.HasValue && m.DailyDate.Value.Year <= 1;
        var monthly = m.MonthlyDate.HasValue && m.MonthlyDate.Value.Year <= 1;
        var season = m.SeasonDate.HasValue && m.SeasonDate.Value.Year <= 1;
        var cycle = (init || daily || monthly || season)
            && !m.InitDate.HasValue && !m.DailyDate.HasValue && !m.MonthlyDate.HasValue && !m.SeasonDate.HasValue;
        // The ledger path needs a non-empty DeviceCode plus cycle or one of the Daily, Monthly or
        // Season flags set to true; a null flag does not count.
        if (!string.IsNullOrEmpty(m.DeviceCode) && (cycle || m.Daily == true || m.Monthly == true || m.Season == true))
        {
            // If the ledger call returns false, the method ends without calling Update.
            if (await DeviceServices.UpLogWithLedger(m))
            {
                await MessageService.Success("设备信息修改成功");
                // The second argument forces a full page load of BackUri rather than an in-app
                // route change.
                Navigation.NavigateTo(BackUri, true);
            }
        }
        else
        {
            await DeviceServices.Update(m);
        }
    }
    private Task SaveCleanQingDou(GspClearingReviewEntity m) => ClearingReviewServices.Update(m);
    private Task SaveCleanZhuangDou(GspLoadingReviewEntity m) => LoadingReviewServices.Update(m);
    private async Task SaveSanitation(GspCleaningInspectionEntity m)
    {
        // The && order means the ledger call runs only for a non-blank CheckName, and Update runs
        // when either that check or the ledger call fails.
        if (!string.IsNullOrWhiteSpace(m.CheckName)
            && await CleaningInspectionServices.CleaningRecordWithLedger(m))
        {
            await MessageService.Success("保存成功");
            Navigation.NavigateTo(BackUri, true);
        }
        else
        {
            await CleaningInspectionServices.Update(m);
        }
    }
    private async Task SaveTempHumidity(GspTemperatureEntity m)
    {
        // Same pattern as the cleaning save, but the page stays open after success.
        if (!string.IsNullOrWhiteSpace(m.CheckName)
            && await TemperatureServices.AutoRecordWithLedger(m))
        {
            await MessageService.Success("保存成功");
        }
        else await TemperatureServices.Update(m);
    }
    private Task SaveDisplayPlan(GspDisplayPlanEntity m) => DisplayPlanServices.Update(m);
    private Task SaveStaffTraining(GspTrainingRecordEntity m) => TrainingRecordServices.Update(m);
    private async Task SaveStaffExam(GspAssessmentresultsEntity m)
    {
        // 保存时 Remark 使用斜杠（/）拼接已选月份，以便 EXAMMONTH 的 Select 能正确预选月份列表。
        GspAssessmentresultsEntity examModel;
        // Cloning keeps the Remark change off m, which the form still uses; for example, selected
        // months 1 and 3 save Remark as "1/3".
        if (EXAMMONTH != null && EXAMMONTH.Count > 0)
        {
            examModel = (GspAssessmentresultsEntity)m.Clone();
            examModel.Remark = string.Join("/", EXAMMONTH);
        }
        else
        {
            examModel = m;
        }

        // The Userinfo check reads m, while both service calls receive examModel.
        if (!string.IsNullOrWhiteSpace(m.Userinfo)
            && await AssessmentresultsServices.AutoRecordWithLedger(examModel))
        {
            await MessageService.Success("保存成功");
        }
        else await AssessmentresultsServices.Update(examModel);

        // 同页重新加载数据。
        Id = m.ID;
        // Id is set from the saved record before ReloadMainModel runs, and StateHasChanged then
        // re-renders with the reloaded data.
        await ReloadMainModel();
        StateHasChanged();
    }
    private Task SaveStaffMedical(GspBodycheckDto m) => BodycheckServices.Update(m);
    private async Task SaveBatchProhibition(GspReceivingInspectionEntity m)
    {
        // IsEdit must be exactly false, so null skips the ledger path, and UnderlineHealthIs must
        // be null.
        if (m.IsEdit == false && m.UnderlineHealthIs == null
            && !string.IsNullOrWhiteSpace(m.CheckName)
            && await ReceivingInspectionServices.AutoRecordWithLedger(m))
        {
            await MessageService.Success("保存成功");
        }
        else await ReceivingInspectionServices.Update(m);
    }
    private Task SaveReceivingRecord(GspReceivingInspectionEntity m) => ReceivingInspectionServices.Update(m);
    private Task SaveDefectiveDrug(GspAfterserviceEntity m) => AfterServices.Update(m);
    // 质量档案：文件保存后上传到质量档案子目录。
    private async Task SaveQualityFile(GspQualityfilesEntity m)
    {
        await QualityfilesServices.Update(m);

        var ext = Path.GetExtension(m.Filepath) ?? "";
        // For Filename "report" and a ".pdf" path, the name becomes "report_" plus a 17-digit
        // local timestamp plus ".pdf".
        var fileName = $"{m.Filename}_{DateTime.Now:yyyyMMddHHmmssfff}{ext}";
        var relativePath = StationPaths.Combine(StationPaths.Qualityfiles) + "/" + fileName;

        // The upload runs after Update finishes. On success Backup is cleared; on failure no
        // message is shown and Backup keeps its content.
        var res = await UploadApiService.FileUpload(Path.GetFileName(m.Filepath), m.Backup!, relativePath);
        if (res)
        {
            m.Backup = null;
            await MessageService.Success("保存成功");
        }
    }
    private Task SaveAfterSales(GspAfterserviceEntity m) => AfterServices.Update(m);
}
