/*
 * A Blazor settings page that loads the current tenant's medical-insurance parameters into one
 * in-memory form, shows them with AntDesign controls built in code, and writes them back on save.
 * On start, OnInitializedAsync goes through OnLoad and BindingDataSource to LoadAreas, which fills
 * the area dropdown, and then LoadSettings, which reads the parameter codes and one report-config
 * row. Every control's ValueChanged callback writes straight into the shared form object.
 * OnSaveClick turns the whole form into parameter strings plus one report-config entity and saves
 * both. OnResetClick runs LoadSettings again, which overwrites unsaved edits with the stored
 * values.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

/// <summary>
/// The component is routed to this path, and all of its markup comes from BuildRenderTree below
/// rather than from a template.
/// </summary>
[Route("/management/settings/medical-insurance")]
public class MedicalInsuranceSettings : ComponentBase
{
    /// <summary>
    /// The tenant id from CurrentUser scopes the area lookup, the parameter read and the parameter
    /// batch save, while the report-config row is read and saved by area code alone.
    /// </summary>
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private DatalibDal DatalibDal { get; set; }
    [Inject] private DataParamDal DataParamDal { get; set; }
    [Inject] private YbReportConfigDal YbReportConfigDal { get; set; }
    /// <summary>
    /// Each load and save step catches its own exceptions and shows them through this service with
    /// a prefix naming the step, so a failure leaves the page usable instead of throwing.
    /// </summary>
    [Inject] private AppMessageService Message { get; set; }

    /// <summary>
    /// One mutable model shared by rendering, loading and saving. LoadSettings assigns its
    /// properties in place and never replaces the object, so the reference handed to the Form
    /// component as Model stays the same.
    /// </summary>
    private MedicalInsuranceForm form = new();
    /// <summary>
    /// Always replaced with a new list rather than modified, including the empty list used on null
    /// or failure. The area Select is keyed on this reference, so each assignment makes it rebuild.
    /// </summary>
    private List<Models.Entites.DatalibEntity> areaOptions = new();

    /// <summary>
    /// Keys are form property names and values are the stored parameter codes; here every value
    /// equals its key. LoadSettings uses only the 30 values, as the list of codes to fetch. The
    /// load assignments and the save dictionary spell the codes out again, so a new field has to be
    /// added in all three places.
    /// </summary>
    static readonly Dictionary<string, string> FieldParamMap = new()
    {
        [nameof(MedicalInsuranceForm.MedicalInstitutionID)] = "MedicalInstitutionID",
        [nameof(MedicalInsuranceForm.IsUseCountryYb)] = "IsUseCountryYb",
        [nameof(MedicalInsuranceForm.YbAreaName)] = "YbAreaName",
        [nameof(MedicalInsuranceForm.IsUseMixedSettle)] = "IsUseMixedSettle",
        [nameof(MedicalInsuranceForm.CountryYbUrl)] = "CountryYbUrl",
        [nameof(MedicalInsuranceForm.CountryYbAppKey)] = "CountryYbAppKey",
        [nameof(MedicalInsuranceForm.CountryYbAppSecret)] = "CountryYbAppSecret",
        [nameof(MedicalInsuranceForm.CountryMdtrtareaAdmvs)] = "CountryMdtrtareaAdmvs",
        [nameof(MedicalInsuranceForm.CountryYbMedicalInstitutionName)] = "CountryYbMedicalInstitutionName",
        [nameof(MedicalInsuranceForm.CountryInfver)] = "CountryInfver",
        [nameof(MedicalInsuranceForm.CountryCardUrl)] = "CountryCardUrl",
        [nameof(MedicalInsuranceForm.CountryCardUser)] = "CountryCardUser",
        [nameof(MedicalInsuranceForm.CountryQrCodeUrl)] = "CountryQrCodeUrl",
        [nameof(MedicalInsuranceForm.ServiceCode)] = "ServiceCode",
        [nameof(MedicalInsuranceForm.ServiceSign)] = "ServiceSign",
        [nameof(MedicalInsuranceForm.IsYtMedicalInstitution)] = "IsYtMedicalInstitution",
        [nameof(MedicalInsuranceForm.IsSbMedicalInstitution)] = "IsSbMedicalInstitution",
        [nameof(MedicalInsuranceForm.IsTlMedicalInstitution)] = "IsTlMedicalInstitution",
        [nameof(MedicalInsuranceForm.Isbcydz_2103)] = "Isbcydz_2103",
        [nameof(MedicalInsuranceForm.YbReportEnabled)] = "YbReportEnabled",
        [nameof(MedicalInsuranceForm.YbReportAutoEnabled)] = "YbReportAutoEnabled",
        [nameof(MedicalInsuranceForm.YbReportEnableBuy)] = "YbReportEnableBuy",
        [nameof(MedicalInsuranceForm.YbReportEnableRBuy)] = "YbReportEnableRBuy",
        [nameof(MedicalInsuranceForm.YbReportEnableSale)] = "YbReportEnableSale",
        [nameof(MedicalInsuranceForm.YbReportEnableRSale)] = "YbReportEnableRSale",
        [nameof(MedicalInsuranceForm.YbReportEnableStockChange)] = "YbReportEnableStockChange",
        [nameof(MedicalInsuranceForm.YbReportEnableFeedetail)] = "YbReportEnableFeedetail",
        [nameof(MedicalInsuranceForm.YbReportEnableCheck)] = "YbReportEnableCheck",
        [nameof(MedicalInsuranceForm.YbReportIntervalSeconds)] = "YbReportIntervalSeconds",
        [nameof(MedicalInsuranceForm.YbReportStartTime)] = "YbReportStartTime"
    };

    /// <summary>
    /// The report config row the collection service's only handler (HeiLongJiangDataReportService) reads.
    /// </summary>
    const string ReportAreaCode = "HLJ", ReportAreaName = "黑龙江";

    /// <summary>
    /// Blazor renders once while this awaited load is still pending and again after it completes.
    /// The first render therefore shows an empty form and an empty area list.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await OnLoad();
    }

    /// <summary>
    /// Forwards to BindingDataSource so first load goes through a single entry point.
    /// </summary>
    private async Task OnLoad()
    {
        await BindingDataSource();
    }

    /// <summary>
    /// Loads areas and then settings, one after the other. Each inner method catches and reports
    /// its own failure, so a failed area lookup does not stop the settings from loading.
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            await LoadAreas();
            await LoadSettings();
        }
        catch (Exception ex)
        {
            await Message.Error("加载数据失败: " + ex.Message);
        }
    }

    private async Task LoadAreas()
    {
        try
        {
            // Task.Run moves the synchronous DAL call off the calling thread; "YbArea" picks the
            // rows that become the dropdown options.
            var areas = await Task.Run(() => DatalibDal.GetDatalibByType(CurrentUser.TenantId, "YbArea"));
            // A null result becomes an empty list, so the option loop in AddAreaSelect never
            // iterates null.
            areaOptions = areas ?? new();
        }
        catch (Exception ex)
        {
            // On failure the dropdown is left empty, so a stored area code still binds but has no
            // option to show it against.
            areaOptions = new();
            await Message.Error("加载医保区域失败: " + ex.Message);
        }
    }

    private async Task LoadSettings()
    {
        try
        {
            // All 30 codes are fetched in one call instead of one query per field.
            var paramCodes = FieldParamMap.Values.ToArray();
            // Null values become "", so On and the text fields never receive null. If two rows
            // share a Code, ToDictionary throws before any form field is assigned, so the form
            // keeps its previous values and the error is shown.
            var paramDict = (await Task.Run(() => DataParamDal.GetDataParamsByCodes(CurrentUser.TenantId, paramCodes)))
                .ToDictionary(x => x.Code, x => x.Value ?? "");

            // A code missing from the dictionary falls back to "" for text and "false" for flags,
            // so a tenant with no stored rows loads a blank, all-unchecked form.
            form.MedicalInstitutionID = paramDict.GetValueOrDefault("MedicalInstitutionID", "");
            // A flag reads as the setting class reads it (CommonGlobalSystemSetting.GetValue<bool>): "true" in
            // any case, "1" or "yes" is checked, so the seeded "1" of IsUseCountryYb loads checked. The save
            // method writes "true" or "false", so values this page saved load back the same way.
            static bool On(string v) => bool.TryParse(v.Trim(), out var b) ? b : v.Trim() == "1" || v.Trim().Equals("yes", StringComparison.OrdinalIgnoreCase);
            // Worked values for On: " TRUE " trims and parses to true; "Yes" fails bool parsing
            // but matches "yes" ignoring case, so it is true; "0" and "" both end as false.
            form.IsUseCountryYb = On(paramDict.GetValueOrDefault("IsUseCountryYb", "false"));
            form.YbAreaName = paramDict.GetValueOrDefault("YbAreaName", "");
            form.IsUseMixedSettle = On(paramDict.GetValueOrDefault("IsUseMixedSettle", "false"));
            form.CountryYbUrl = paramDict.GetValueOrDefault("CountryYbUrl", "");
            form.CountryYbAppKey = paramDict.GetValueOrDefault("CountryYbAppKey", "");
            form.CountryYbAppSecret = paramDict.GetValueOrDefault("CountryYbAppSecret", "");
            form.CountryMdtrtareaAdmvs = paramDict.GetValueOrDefault("CountryMdtrtareaAdmvs", "");
            form.CountryYbMedicalInstitutionName = paramDict.GetValueOrDefault("CountryYbMedicalInstitutionName", "");
            form.CountryInfver = paramDict.GetValueOrDefault("CountryInfver", "");
            form.CountryCardUrl = paramDict.GetValueOrDefault("CountryCardUrl", "");
            form.CountryCardUser = paramDict.GetValueOrDefault("CountryCardUser", "");
            form.CountryQrCodeUrl = paramDict.GetValueOrDefault("CountryQrCodeUrl", "");
            form.ServiceCode = paramDict.GetValueOrDefault("ServiceCode", "");
            form.ServiceSign = paramDict.GetValueOrDefault("ServiceSign", "");
            form.IsYtMedicalInstitution = On(paramDict.GetValueOrDefault("IsYtMedicalInstitution", "false"));
            form.IsSbMedicalInstitution = On(paramDict.GetValueOrDefault("IsSbMedicalInstitution", "false"));
            form.IsTlMedicalInstitution = On(paramDict.GetValueOrDefault("IsTlMedicalInstitution", "false"));
            form.Isbcydz_2103 = On(paramDict.GetValueOrDefault("Isbcydz_2103", "false"));
            form.YbReportEnabled = On(paramDict.GetValueOrDefault("YbReportEnabled", "false"));
            form.YbReportAutoEnabled = On(paramDict.GetValueOrDefault("YbReportAutoEnabled", "false"));
            form.YbReportEnableBuy = On(paramDict.GetValueOrDefault("YbReportEnableBuy", "false"));
            form.YbReportEnableRBuy = On(paramDict.GetValueOrDefault("YbReportEnableRBuy", "false"));
            form.YbReportEnableSale = On(paramDict.GetValueOrDefault("YbReportEnableSale", "false"));
            form.YbReportEnableRSale = On(paramDict.GetValueOrDefault("YbReportEnableRSale", "false"));
            form.YbReportEnableStockChange = On(paramDict.GetValueOrDefault("YbReportEnableStockChange", "false"));
            form.YbReportEnableFeedetail = On(paramDict.GetValueOrDefault("YbReportEnableFeedetail", "false"));
            form.YbReportEnableCheck = On(paramDict.GetValueOrDefault("YbReportEnableCheck", "false"));
            // The interval and start time stay raw text: this page neither parses nor range-checks
            // them, so what is typed here is saved exactly as typed.
            form.YbReportIntervalSeconds = paramDict.GetValueOrDefault("YbReportIntervalSeconds", "");
            form.YbReportStartTime = paramDict.GetValueOrDefault("YbReportStartTime", "");

            // Looked up by the fixed area code. When no row exists, the null-conditional fallbacks
            // below give an unchecked switch and empty URL and keys, and a later save sends a row
            // with that same code.
            var report = await YbReportConfigDal.GetByAreaAsync(ReportAreaCode);
            form.YbReportConfigEnabled = report?.Enabled ?? false;
            form.YbReportUrl = report?.Url ?? "";
            form.YbReportAppSecret = report?.AppSecret ?? "";
            form.YbReportAppServiceSign = report?.AppServiceSign ?? "";
        }
        catch (Exception ex)
        {
            await Message.Error("加载配置失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Every save writes all 30 codes, changed or not, and then the report-config row. Flags are
    /// always written as "true" or "false", never "1", even when the stored value was "1".
    /// </summary>
    private async Task OnSaveClick()
    {
        try
        {
            // The keys must match the codes in FieldParamMap, since LoadSettings reads back only
            // those codes. Empty text fields are written as empty strings rather than skipped.
            var values = new Dictionary<string, string>
            {
                ["MedicalInstitutionID"] = form.MedicalInstitutionID,
                ["IsUseCountryYb"] = form.IsUseCountryYb ? "true" : "false",
                ["YbAreaName"] = form.YbAreaName,
                ["IsUseMixedSettle"] = form.IsUseMixedSettle ? "true" : "false",
                ["CountryYbUrl"] = form.CountryYbUrl,
                ["CountryYbAppKey"] = form.CountryYbAppKey,
                ["CountryYbAppSecret"] = form.CountryYbAppSecret,
                ["CountryMdtrtareaAdmvs"] = form.CountryMdtrtareaAdmvs,
                ["CountryYbMedicalInstitutionName"] = form.CountryYbMedicalInstitutionName,
                ["CountryInfver"] = form.CountryInfver,
                ["CountryCardUrl"] = form.CountryCardUrl,
                ["CountryCardUser"] = form.CountryCardUser,
                ["CountryQrCodeUrl"] = form.CountryQrCodeUrl,
                ["ServiceCode"] = form.ServiceCode,
                ["ServiceSign"] = form.ServiceSign,
                ["IsYtMedicalInstitution"] = form.IsYtMedicalInstitution ? "true" : "false",
                ["IsSbMedicalInstitution"] = form.IsSbMedicalInstitution ? "true" : "false",
                ["IsTlMedicalInstitution"] = form.IsTlMedicalInstitution ? "true" : "false",
                ["Isbcydz_2103"] = form.Isbcydz_2103 ? "true" : "false",
                ["YbReportEnabled"] = form.YbReportEnabled ? "true" : "false",
                ["YbReportAutoEnabled"] = form.YbReportAutoEnabled ? "true" : "false",
                ["YbReportEnableBuy"] = form.YbReportEnableBuy ? "true" : "false",
                ["YbReportEnableRBuy"] = form.YbReportEnableRBuy ? "true" : "false",
                ["YbReportEnableSale"] = form.YbReportEnableSale ? "true" : "false",
                ["YbReportEnableRSale"] = form.YbReportEnableRSale ? "true" : "false",
                ["YbReportEnableStockChange"] = form.YbReportEnableStockChange ? "true" : "false",
                ["YbReportEnableFeedetail"] = form.YbReportEnableFeedetail ? "true" : "false",
                ["YbReportEnableCheck"] = form.YbReportEnableCheck ? "true" : "false",
                ["YbReportIntervalSeconds"] = form.YbReportIntervalSeconds,
                ["YbReportStartTime"] = form.YbReportStartTime
            };

            // The parameter batch runs first. If it throws, the report-config row is not saved. If
            // the row save then throws, the parameters have already been written and only the
            // error is shown.
            await Task.Run(() => DataParamDal.BatchSaveDataParams(CurrentUser.TenantId, values));
            // AreaCode and AreaName come from the constants, so this page only ever writes the
            // single report-config row that LoadSettings reads.
            await YbReportConfigDal.SaveAsync(new Models.Entites.YbReportConfigEntity
            {
                AreaCode = ReportAreaCode, AreaName = ReportAreaName, Enabled = form.YbReportConfigEnabled,
                Url = form.YbReportUrl, AppSecret = form.YbReportAppSecret, AppServiceSign = form.YbReportAppServiceSign
            });
            // Shown only after both writes have returned without throwing.
            await Message.Success("保存成功");
        }
        catch (Exception ex)
        {
            await Message.Error("保存失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Reloads only the parameters and the report row. The area list is left as it is, and any
    /// unsaved edits in the form are overwritten.
    /// </summary>
    private async Task OnResetClick()
    {
        try
        {
            // LoadSettings reports its own errors, and the EventCallback that invokes this method
            // re-renders the component once it completes, so reloaded values appear without a
            // manual StateHasChanged.
            await LoadSettings();
        }
        catch (Exception ex)
        {
            await Message.Error("重置失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Wraps the page in FrameContainer with a title. The BuildPage method group is cast to
    /// RenderFragment so it can be passed as ChildContent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "Title", "医保设置");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// The Form component receives the shared form instance as Model and renders its fields in
    /// vertical layout.
    /// </summary>
    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-6");
        builder.AddMarkupContent(2, "<h2 class=\"text-xl font-bold mb-6\">医保服务设置</h2>");
        builder.OpenComponent<Form<MedicalInsuranceForm>>(3);
        builder.AddAttribute(4, "Model", form);
        builder.AddAttribute(5, "Layout", FormLayout.Vertical);
        // The fragment ignores its context argument and reads this.form directly, which is the
        // same object passed as Model, so both refer to the same values.
        builder.AddAttribute(6, "ChildContent", (RenderFragment<MedicalInsuranceForm>)(context => BuildFormContent));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Six sections use sequences 0 to 5 and the button row uses 6 to 17. Each helper opens its own
    /// region, so the sequence numbers inside the helpers can restart at 0 without clashing with
    /// these.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // Each field gets its current value, a setter lambda and a getter expression for the same
        // property. All three must name the same property, or edits land in one field while a
        // different one is displayed.
        AddSection(builder, 0, "基础配置", "grid grid-cols-2 gap-4", fields =>
        {
            AddTextInput(fields, 0, "医疗机构代码", "请输入医疗机构代码", form.MedicalInstitutionID, v => form.MedicalInstitutionID = v, () => form.MedicalInstitutionID);
            AddCheckbox(fields, 1, "启用医保", form.IsUseCountryYb, v => form.IsUseCountryYb = v, () => form.IsUseCountryYb);
            // The area dropdown sits among the basic fields; its options come from areaOptions,
            // which BindingDataSource loads before the settings.
            AddAreaSelect(fields, 2);
            AddCheckbox(fields, 3, "启用一卡通", form.IsUseMixedSettle, v => form.IsUseMixedSettle = v, () => form.IsUseMixedSettle);
        });

        AddSection(builder, 1, "国医保配置", "grid grid-cols-2 gap-4", fields =>
        {
            AddTextInput(fields, 0, "国医保URL", "请输入国医保URL", form.CountryYbUrl, v => form.CountryYbUrl = v, () => form.CountryYbUrl);
            AddTextInput(fields, 1, "AppKey", "请输入AppKey", form.CountryYbAppKey, v => form.CountryYbAppKey = v, () => form.CountryYbAppKey);
            // isPassword swaps the plain input for a masked one; the value is still bound and
            // saved the same way.
            AddTextInput(fields, 2, "AppSecret", "请输入AppSecret", form.CountryYbAppSecret, v => form.CountryYbAppSecret = v, () => form.CountryYbAppSecret, isPassword: true);
            AddTextInput(fields, 3, "统筹区编码", "请输入统筹区编码", form.CountryMdtrtareaAdmvs, v => form.CountryMdtrtareaAdmvs = v, () => form.CountryMdtrtareaAdmvs);
            AddTextInput(fields, 4, "医疗机构名称", "请输入医疗机构名称", form.CountryYbMedicalInstitutionName, v => form.CountryYbMedicalInstitutionName = v, () => form.CountryYbMedicalInstitutionName);
            AddTextInput(fields, 5, "信息版本号", "请输入信息版本号", form.CountryInfver, v => form.CountryInfver = v, () => form.CountryInfver);
        });

        AddSection(builder, 2, "医保卡配置", "grid grid-cols-2 gap-4", fields =>
        {
            AddTextInput(fields, 0, "医保卡URL", "请输入医保卡URL", form.CountryCardUrl, v => form.CountryCardUrl = v, () => form.CountryCardUrl);
            AddTextInput(fields, 1, "医保卡用户名", "请输入医保卡用户名", form.CountryCardUser, v => form.CountryCardUser = v, () => form.CountryCardUser);
            AddTextInput(fields, 2, "二维码URL", "请输入二维码URL", form.CountryQrCodeUrl, v => form.CountryQrCodeUrl = v, () => form.CountryQrCodeUrl);
        });

        AddSection(builder, 3, "服务配置", "grid grid-cols-2 gap-4", fields =>
        {
            AddTextInput(fields, 0, "服务编号", "请输入服务编号", form.ServiceCode, v => form.ServiceCode = v, () => form.ServiceCode);
            AddTextInput(fields, 1, "服务签名", "请输入服务签名", form.ServiceSign, v => form.ServiceSign = v, () => form.ServiceSign, isPassword: true);
        });

        AddSection(builder, 4, "医疗机构类型", "grid grid-cols-3 gap-4", fields =>
        {
            AddCheckbox(fields, 0, "定点零售药店", form.IsYtMedicalInstitution, v => form.IsYtMedicalInstitution = v, () => form.IsYtMedicalInstitution);
            AddCheckbox(fields, 1, "定点医疗机构", form.IsSbMedicalInstitution, v => form.IsSbMedicalInstitution = v, () => form.IsSbMedicalInstitution);
            AddCheckbox(fields, 2, "铁路医保", form.IsTlMedicalInstitution, v => form.IsTlMedicalInstitution = v, () => form.IsTlMedicalInstitution);
            AddCheckbox(fields, 3, "门诊统筹", form.Isbcydz_2103, v => form.Isbcydz_2103 = v, () => form.Isbcydz_2103);
        });

        // The section title includes ReportAreaName, so the heading names the same area as the
        // report-config row being edited.
        AddSection(builder, 5, "进销存上报（" + ReportAreaName + "）", "grid grid-cols-3 gap-4", fields =>
        {
            // These two switches and the eight per-document switches below are tenant parameters
            // saved through DataParamDal.
            AddCheckbox(fields, 0, "上报总开关", form.YbReportEnabled, v => form.YbReportEnabled = v, () => form.YbReportEnabled);
            AddCheckbox(fields, 1, "自动上报", form.YbReportAutoEnabled, v => form.YbReportAutoEnabled = v, () => form.YbReportAutoEnabled);
            // Unlike its neighbours, this switch belongs to the report-config row and is saved
            // with the URL and the two keys below, not with the parameters.
            AddCheckbox(fields, 2, "启用上报参数", form.YbReportConfigEnabled, v => form.YbReportConfigEnabled = v, () => form.YbReportConfigEnabled);
            AddCheckbox(fields, 3, "采购入库", form.YbReportEnableBuy, v => form.YbReportEnableBuy = v, () => form.YbReportEnableBuy);
            AddCheckbox(fields, 4, "采购退出", form.YbReportEnableRBuy, v => form.YbReportEnableRBuy = v, () => form.YbReportEnableRBuy);
            AddCheckbox(fields, 5, "销售", form.YbReportEnableSale, v => form.YbReportEnableSale = v, () => form.YbReportEnableSale);
            AddCheckbox(fields, 6, "销售退入", form.YbReportEnableRSale, v => form.YbReportEnableRSale = v, () => form.YbReportEnableRSale);
            AddCheckbox(fields, 7, "库存变更", form.YbReportEnableStockChange, v => form.YbReportEnableStockChange = v, () => form.YbReportEnableStockChange);
            AddCheckbox(fields, 8, "费用明细", form.YbReportEnableFeedetail, v => form.YbReportEnableFeedetail = v, () => form.YbReportEnableFeedetail);
            AddCheckbox(fields, 9, "盘点", form.YbReportEnableCheck, v => form.YbReportEnableCheck = v, () => form.YbReportEnableCheck);
            AddTextInput(fields, 10, "上报接口地址", "请输入上报接口地址", form.YbReportUrl, v => form.YbReportUrl = v, () => form.YbReportUrl);
            AddTextInput(fields, 11, "商户秘钥", "请输入商户秘钥", form.YbReportAppSecret, v => form.YbReportAppSecret = v, () => form.YbReportAppSecret, isPassword: true);
            AddTextInput(fields, 12, "签名私钥", "SM2私钥，可不填", form.YbReportAppServiceSign, v => form.YbReportAppServiceSign = v, () => form.YbReportAppServiceSign, isPassword: true);
            // Although the hint states a minimum, the typed text is saved unchanged; any range
            // rule has to be enforced by the code that reads this parameter.
            AddTextInput(fields, 13, "定时上报间隔（秒）", "最小60秒", form.YbReportIntervalSeconds, v => form.YbReportIntervalSeconds = v, () => form.YbReportIntervalSeconds);
            AddTextInput(fields, 14, "上报起始时间", "yyyy-MM-dd HH:mm:ss，空为不限制", form.YbReportStartTime, v => form.YbReportStartTime = v, () => form.YbReportStartTime);
        });

        // The button row sits under the six sections, inside the Form's content.
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "flex justify-center gap-4");
        builder.OpenComponent<Button>(8);
        builder.AddAttribute(9, "Type", "primary");
        // Creating the callback with this as receiver makes Blazor re-render the page after the
        // async handler completes, which is how success or error state and reloaded values reach
        // the screen.
        builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(b => b.AddContent(0, "保存")));
        builder.CloseComponent();
        builder.OpenComponent<Button>(12);
        builder.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(b => b.AddContent(0, "重置")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one card: a heading with the title and a grid div whose class is passed in (two or
    /// three columns here), with the caller's field fragment inside. It is static because it uses
    /// no instance state.
    /// </summary>
    private static void AddSection(RenderTreeBuilder builder, int sequence, string title, string gridClass, RenderFragment fields)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bg-white rounded-lg border border-slate-200 p-6 mb-6");
        builder.OpenElement(2, "h3");
        builder.AddAttribute(3, "class", "text-lg font-semibold mb-4");
        builder.AddContent(4, title);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", gridClass);
        builder.AddContent(7, fields);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Value is a snapshot taken at render time. Typed input reaches the form only through
    /// setValue, and valueExpression lets the AntDesign form components identify which property the
    /// input is bound to.
    /// </summary>
    private void AddTextInput(RenderTreeBuilder builder, int sequence, string label, string placeholder, string value,
        Action<string> setValue, Expression<Func<string>> valueExpression, bool isPassword = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenComponent<FormItem>(1);
        builder.AddAttribute(2, "Label", label);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
        {
            // The two branches use different sequence numbers (0 and 1), so each component type
            // keeps its own frame position when the render tree is compared.
            if (isPassword)
            {
                b.OpenComponent<InputPassword>(0);
            }
            else
            {
                b.OpenComponent<Input<string>>(1);
            }
            b.AddAttribute(2, "Placeholder", placeholder);
            b.AddAttribute(3, "Value", value);
            b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            b.AddAttribute(5, "ValueExpression", valueExpression);
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same binding pattern as AddTextInput: the snapshot value, a setter invoked through an
    /// EventCallback on this component, and an expression naming the bound property. The text
    /// becomes the checkbox's child content.
    /// </summary>
    private void AddCheckbox(RenderTreeBuilder builder, int sequence, string text, bool value,
        Action<bool> setValue, Expression<Func<bool>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex items-center");
        builder.OpenComponent<Checkbox>(2);
        builder.AddAttribute(3, "Value", (object)value);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.AddAttribute(5, "ValueExpression", valueExpression);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders the area dropdown bound to form.YbAreaName, with one option per entry of areaOptions
    /// at the time of render.
    /// </summary>
    private void AddAreaSelect(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenComponent<FormItem>(1);
        builder.AddAttribute(2, "Label", "医保区域");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenComponent<Select<string, string>>(0);
            // Keyed on the loaded list: AntDesign's Select does not show a Value set after its first render with
            // SelectOptions (the saved area stayed blank on reload), so it is built anew once the areas are loaded.
            b.SetKey(areaOptions);
            b.AddAttribute(1, "Placeholder", "请选择");
            b.AddAttribute(2, "Style", "width: 100%;");
            // The value bound here is an option's Code, not its display text. So YbAreaName
            // stores the area code even though the property is named as a name.
            b.AddAttribute(3, "Value", form.YbAreaName);
            b.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v => form.YbAreaName = v));
            b.AddAttribute(5, "ValueExpression", (Expression<Func<string>>)(() => form.YbAreaName));
            // The option fragment runs through areaOptions on each render, using each entity's
            // Code as the bound value and its Value as the visible label.
            b.AddAttribute(6, "SelectOptions", (RenderFragment)(options =>
            {
                foreach (var area in areaOptions)
                {
                    options.OpenComponent<SelectOption<string, string>>(0);
                    options.AddAttribute(1, "Value", area.Code);
                    options.AddAttribute(2, "Label", area.Value);
                    options.CloseComponent();
                }
            }));
            b.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Holds 34 properties: 30 map one-to-one to parameter codes, and YbReportConfigEnabled,
    /// YbReportUrl, YbReportAppSecret and YbReportAppServiceSign belong to the report-config row.
    /// Text properties start as "" and flags as false, so a fresh form saves empty strings and
    /// "false" rather than nulls.
    /// </summary>
    class MedicalInsuranceForm
    {
        public bool IsUseCountryYb { get; set; }
        public string MedicalInstitutionID { get; set; } = "";
        public string CountryYbUrl { get; set; } = "";
        public string CountryYbAppKey { get; set; } = "";
        public string CountryYbAppSecret { get; set; } = "";
        public string CountryYbMedicalInstitutionName { get; set; } = "";
        public string CountryMdtrtareaAdmvs { get; set; } = "";
        public string CountryInfver { get; set; } = "";
        public string CountryCardUrl { get; set; } = "";
        public string CountryCardUser { get; set; } = "";
        public string CountryQrCodeUrl { get; set; } = "";
        public string ServiceCode { get; set; } = "";
        public string ServiceSign { get; set; } = "";
        public bool IsYtMedicalInstitution { get; set; }
        public bool IsSbMedicalInstitution { get; set; }
        public bool IsTlMedicalInstitution { get; set; }
        public bool IsUseMixedSettle { get; set; }
        public bool Isbcydz_2103 { get; set; }
        public string YbAreaName { get; set; } = "";
        public bool YbReportEnabled { get; set; }
        public bool YbReportAutoEnabled { get; set; }
        public bool YbReportEnableBuy { get; set; }
        public bool YbReportEnableRBuy { get; set; }
        public bool YbReportEnableSale { get; set; }
        public bool YbReportEnableRSale { get; set; }
        public bool YbReportEnableStockChange { get; set; }
        public bool YbReportEnableFeedetail { get; set; }
        public bool YbReportEnableCheck { get; set; }
        public string YbReportIntervalSeconds { get; set; } = "";
        public string YbReportStartTime { get; set; } = "";
        /// <summary>
        /// Kept apart from YbReportEnabled: this one is the Enabled column of the report-config
        /// row, while YbReportEnabled is a tenant parameter, and the page loads and saves each
        /// separately.
        /// </summary>
        public bool YbReportConfigEnabled { get; set; }
        public string YbReportUrl { get; set; } = "";
        public string YbReportAppSecret { get; set; } = "";
        public string YbReportAppServiceSign { get; set; } = "";
    }
}
