/*
 * Code-behind for a Blazor drawer that reports one supplier to the AliHealth saveent API and
 * stores the id it returns. When the drawer is shown for a supplier it has not loaded yet,
 * OnParametersSet resets all state and prefills the form from that supplier. The user then adjusts
 * the region and picks a licence image, which is read into memory and previewed as a data URL.
 * OnSubmitClick validates the form, builds the request from Form and the image bytes, and calls
 * ApiService.ExecuteAsync. On success it writes ParRefEntId back through SupplierDal and notifies
 * the parent through OnSaved. Form, the licence fields and the v-prefixed flags are shared by all
 * of these steps.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Top.Api.Request;
using Top.Api.Response;
using Top.Api.Util;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

/// <summary>
/// 上报往来单位（供货商）抽屉
/// 完整实现 alibaba.alihealth.drug.lsyd.saveent.json 接口
/// 
/// 布局：
/// - 上方：供货商名称 + RefEntId 同步状态（让用户知道上报的是哪家供货商）
/// - 基本信息：企业名称 / 信用代码 / 联系人 / 联系人手机 / 邮箱 / 固定电话
/// - 类型分类：企业类型（UserRoleType）/ 细分类型（EntOrgType，级联） / 资质类型
/// - 注册地址：省市区 SelectRegion + 详细地址
/// - 营业执照：图片上传（仅支持图片）
/// - 上报成功后：自动写回 RefEntId 到 t_supplier
/// </summary>
public partial class TraceEntReportDrawer
{
    /// <summary>
    /// Cleared whenever the drawer is hidden, so closing and reopening the same supplier prefills
    /// the form again.
    /// </summary>
    private string LastSupplierId;//避免反复编辑的时候反复刷新
    /// <summary>
    /// Runs each time the parent passes parameters, which can happen many times while the drawer
    /// stays open. Only a change of supplier id reloads the form.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Visible && Supplier != null)
        {
            //避免反复编辑的时候反复刷新
            if (Supplier.Id.ToString() != LastSupplierId)
            {
                LastSupplierId = Supplier.Id.ToString();
                // ResetState has to come first because it replaces Form with a new empty instance;
                // in the other order the prefilled values would be thrown away.
                ResetState();
                PrefillFromSupplier();
            }
        }

        // Example: open supplier 5, close, open supplier 5 again; the id was cleared, so the form
        // is reset and prefilled from scratch.
        if (!Visible)
        {
            //抽屉关闭的时候，重置Id
            LastSupplierId = null;
        }
    }

    // ================================================================
    // 自动回填
    // 让用户打开抽屉时表单已经填好供货商现有信息，只需补资质即可
    // ================================================================

    /// <summary>根据传入的供货商预填上报表单</summary>
    private void PrefillFromSupplier()
    {
        if (Supplier == null) return;

        // Each pair takes the first supplier value and uses the second only when the first is
        // null, empty or whitespace; the fallback may itself be empty.
        Form.EntName = !string.IsNullOrWhiteSpace(Supplier.CompanyName) ? Supplier.CompanyName : Supplier.SupplierName;
        Form.OrgCode = !string.IsNullOrWhiteSpace(Supplier.CocialCreditCode) ? Supplier.CocialCreditCode : Supplier.BusinessLicenseNumber;

        Form.ContactPsnNm = !string.IsNullOrWhiteSpace(Supplier.ContactSalesperson) ? Supplier.ContactSalesperson : Supplier.ContactPerson;
        Form.MobilePhone = !string.IsNullOrWhiteSpace(Supplier.SalespersonContactMethod) ? Supplier.SalespersonContactMethod : Supplier.ContactPersonPhone;
        // Tel always takes ContactPersonPhone, so when SalespersonContactMethod is blank the same
        // number fills both MobilePhone and Tel.
        Form.Tel = Supplier.ContactPersonPhone; // 供货商通常只一个电话，落到 Tel

        // The region names are copied unchanged and then joined into vRegionValue, skipping empty
        // parts. For example, a province and a city with no area give "Prov-City", the same dash
        // format OnRegionChanged splits.
        Form.ProvName = Supplier.CompanyRegisterAddressProvince;
        Form.CityName = Supplier.CompanyRegisterAddressCity;
        Form.AreaName = Supplier.CompanyRegisterAddressArea;
        Form.DictRegionDetail = Supplier.CompanyRegisterAddress;

        // 同步省市区选择框绑定值
        vRegionValue = string.Join("-", new[] { Form.ProvName, Form.CityName, Form.AreaName }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    /// <summary>企业大类决定后可选的细分类型快速判断</summary>
    private bool RoleHasOrgType
    {
        get
        {
            // With no role chosen this is false, which also makes ValidateForm skip the subtype
            // check and makes the request send 0. Roles 1, 3, 4 and 7 have entries in AllOrgTypes;
            // any other role, such as 2, also gives false.
            if (!Form.UserRoleType.HasValue) return false;
            return AllOrgTypes.Any(o => o.RoleType == Form.UserRoleType.Value);
        }
    }

    /// <summary>当前企业类型下可用的细分类型</summary>
    private IEnumerable<OrgTypeOption> CurrentOrgTypeOptions
    {
        get
        {
            // The filter is lazy, so it is evaluated again against the current UserRoleType each
            // time the select enumerates it.
            if (!Form.UserRoleType.HasValue)
                return Enumerable.Empty<OrgTypeOption>();
            return AllOrgTypes.Where(o => o.RoleType == Form.UserRoleType.Value);
        }
    }

    /// <summary>企业大类切换时清空细分类型防止越界</summary>
    private void OnUserRoleTypeChanged(long? value)
    {
        Form.UserRoleType = value;
        // Subtype codes belong to one role. For example, 13 chosen under role 1 would be invalid
        // after switching to role 3, so the choice is cleared.
        Form.EntOrgType = null;
    }
    /// <summary>
    /// Code is the value sent as EntOrgType; RoleType links the option to a UserRoleType value.
    /// </summary>
    private record OrgTypeOption(long Code, string Name, long RoleType);

    // ================================================================
    // 图片选择 (BridgeFileSelect)
    // ================================================================

    /// <summary>营业执照文件名</summary>
    private string vLicenseFileName;
    /// <summary>营业执照文件大小</summary>
    private long vLicenseFileSize;
    /// <summary>营业执照图片字节（null 表示未选择）</summary>
    private byte[] vLicenseFileBytes;
    /// <summary>营业执照预览 URL（data:image/...;base64,... 形式）</summary>
    private string vLicensePreviewUrl;

    /// <summary>省市区选择框绑定值（格式：省-市-区）</summary>
    private string vRegionValue;

    /// <summary>接收 List&lt;SelectedFileInfo&gt;，读流到 byte[]</summary>
    private async Task OnLicenseFilesSelected(List<SelectedFileInfo> files)
    {
        // 单文件读取
        var selected = files?.FirstOrDefault();
        // A null or empty list changes nothing, so any previously chosen image stays in place.
        if (selected == null) return;

        try
        {
            // Name and size are stored before the size check so the drawer can still show them for
            // a file that is rejected.
            vLicenseFileName = selected.FileName;
            vLicenseFileSize = selected.FileSize;

            // 平台 2M 限制
            if (selected.FileSize > MaxLicenseFileBytes)
            {
                // Both fields are cleared so that ValidateForm reports the missing image, and an
                // earlier accepted image is not submitted under the new file's name.
                vLicenseFileBytes = null;
                vLicensePreviewUrl = null;
                await Message.Warning($"图片大小 {FormatSize(selected.FileSize)} 超过 2M 上限");
                return;
            }

            // 读流 → byte[]
            byte[] bytes;
            // The same 2 MB cap is passed to OpenReadStream. The stream is copied fully into
            // memory because the bytes are needed for both the preview and the upload.
            using (var stream = selected.OpenReadStream(MaxLicenseFileBytes))
            using (var ms = new MemoryStream())
            {
                await stream.CopyToAsync(ms);
                bytes = ms.ToArray();
            }

            vLicenseFileBytes = bytes;

            // 预览：按扩展名猜 contentType，经典 base64 data URL
            var contentType = GuessImageContentType(selected.FileName);
            // Base64 grows the data by about four thirds. A 2,097,152-byte image becomes a
            // 2,796,204-character string in the preview URL.
            var base64 = Convert.ToBase64String(bytes);
            vLicensePreviewUrl = $"data:{contentType};base64,{base64}";
        }
        catch (Exception ex)
        {
            // Read errors are only shown to the user, not rethrown, so the drawer stays usable.
            await Message.Error($"读取图片失败: {ex.Message}");
        }
    }

    /// <summary>根据扩展名猜 image/* contentType</summary>
    private static string GuessImageContentType(string fileName)
    {
        // The extension is lowercased, so ".PNG" maps to image/png. A missing extension, or any
        // other one such as .jpg or .tif, falls through to image/jpeg. The result is used only for
        // the preview.
        var ext = Path.GetExtension(fileName)?.ToLowerInvariant();
        return ext switch
        {
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".bmp" => "image/bmp",
            ".webp" => "image/webp",
            _ => "image/jpeg"// 默认按 jpeg
        };
    }

    // ================================================================
    // 上报提交
    // ================================================================

    /// <summary>点击提交按钮（先校验后发起）</summary>
    private async Task OnSubmitClick()
    {
        // Local checks run first so no API call is made with an incomplete form; only the first
        // failing rule is reported.
        var error = ValidateForm();
        if (error != null)
        {
            await Message.Warning(error);
            return;
        }

        // This RefEntId belongs to the configured enterprise making the call, not to the supplier
        // being reported.
        if (string.IsNullOrWhiteSpace(ApiService.RefEntId))
        {
            await Message.Error("请先在「码上放心设置」中配置 AppKey/AppSecret/RefEntId");
            return;
        }

        // The spinner is rendered before the first await. The finally block clears it on every
        // exit, including the early returns inside try.
        vLoading = true;
        StateHasChanged();

        // Blank Tel and DictRegionDetail are sent as null rather than empty strings. The file name
        // falls back to "license.jpg" when none was recorded.
        try
        {
            // 组装请求
            var req = new AlibabaAlihealthDrugLsydSaveentRequest
            {
                RefEntId = ApiService.RefEntId, // 登录企业（API 持有人）
                AddEntReq_ = new AlibabaAlihealthDrugLsydSaveentRequest.AddEntReqDtoDomain
                {
                    EntName = Form.EntName,
                    OrgCode = Form.OrgCode,
                    ContactPsnNm = Form.ContactPsnNm,
                    MobilePhone = Form.MobilePhone,
                    Email = Form.Email,
                    Tel = string.IsNullOrWhiteSpace(Form.Tel) ? null : Form.Tel,
                    UserRoleType = Form.UserRoleType,
                    // RoleHasOrgType 为 false 时给 0
                    EntOrgType = RoleHasOrgType ? Form.EntOrgType : 0L,
                    LicenseType = Form.LicenseType,
                    DictRegionDetail = string.IsNullOrWhiteSpace(Form.DictRegionDetail) ? null : Form.DictRegionDetail,
                    RegAddr = new AlibabaAlihealthDrugLsydSaveentRequest.AddressDomain
                    {
                        ProvName = Form.ProvName,
                        CityName = Form.CityName,
                        AreaName = Form.AreaName
                    }
                },
                LicPictureByte = new FileItem(vLicenseFileName ?? "license.jpg", vLicenseFileBytes)
            };

            // 发起请求
            var (response, body, errMsg) = await ApiService.ExecuteAsync(req);

            // 失败
            if (errMsg != null)
            {
                // Failure is checked at three levels in turn: an error message from ExecuteAsync,
                // then Result.Success, then Model.AddSucess.
                await Message.Error(errMsg);
                return;
            }

            // 业务错误
            if (response?.Result == null || !response.Result.Success)
            {
                // Also covers a missing response or Result, in which case the code and text in the
                // message are blank.
                await Message.Error($"{response?.Result?.MsgCode}：{response?.Result?.MsgInfo}");
                return;
            }

            // 取 model（Result.Model.AddSucess / ParRefEntId / CheckMsg）
            var model = response.Result.Model;

            // A missing model counts as a failed add. vParRefEntId is stored before that check, so
            // it keeps whatever the platform returned even on failure.
            var addSucess = model?.AddSucess ?? false;
            vParRefEntId = model?.ParRefEntId;

            if (!addSucess)
            {
                await Message.Error($"上报失败：{model?.CheckMsg}");
                return;
            }

            // 抽屉内部显示绿色成功结果卡片
            vAddSuccess = true;

            // 自动写回 RefEntId 到供货商
            if (Supplier != null && !string.IsNullOrWhiteSpace(vParRefEntId))
            {
                // The write-back has its own try block, so a local database error after a
                // successful remote report gives a warning, not the outer failure message, and
                // vAddSuccess stays true.
                try
                {
                    // Wrapped in Task.Run so the data-access call runs on a pool thread instead of
                    // the component's render thread.
                    await Task.Run(() => SupplierDal.UpdateSupplierRefEntId(new UpdateSupplierEntIdParam
                    {
                        Id = Supplier.Id.ToString(),
                        RefEntId = vParRefEntId
                    }));
                    await Message.Success($"上报成功，RefEntId {vParRefEntId} 已写回供货商「{Supplier.SupplierName}」");
                }
                catch (Exception ex)
                {
                    await Message.Warning($"上报成功 RefEntId: {vParRefEntId}，但写回本地供货商失败: {ex.Message}");
                }
            }
            else
            {
                // Reached when there is no supplier or no returned id; success is reported but
                // nothing is written locally.
                await Message.Success($"上报成功，往来单位 RefEntId: {vParRefEntId}");
            }

            // 通知父级（刷新供货商列表）
            if (OnSaved.HasDelegate)
            {
                // Called after both branches, including a failed write-back, so the parent list
                // refreshes whenever the remote add succeeded.
                await OnSaved.InvokeAsync();
            }
        }
        catch (Exception ex)
        {
            // Catches anything else thrown in the try, such as an exception from ExecuteAsync or
            // from the OnSaved handler.
            await Message.Error($"上报失败: {ex.Message}");
        }
        finally
        {
            vLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>校验表单必填字段</summary>
    private string ValidateForm()
    {
        // Rules run in this order, so the user sees the first missing field first.
        if (string.IsNullOrWhiteSpace(Form.EntName)) return "企业名称必填";
        if (string.IsNullOrWhiteSpace(Form.OrgCode)) return "统一社会信用代码必填";
        if (string.IsNullOrWhiteSpace(Form.ContactPsnNm)) return "负责人姓名必填";
        if (string.IsNullOrWhiteSpace(Form.MobilePhone)) return "负责人手机必填";
        if (string.IsNullOrWhiteSpace(Form.Email)) return "负责人邮箱必填";
        if (!Form.UserRoleType.HasValue) return "企业类型必选";
        // A subtype is required only when the chosen role has subtypes at all.
        if (RoleHasOrgType && !Form.EntOrgType.HasValue) return "请选择与企业类型匹配的细分类型";
        if (!Form.LicenseType.HasValue) return "资质证照类型必选";
        if (string.IsNullOrWhiteSpace(Form.ProvName)) return "省份必填";
        if (string.IsNullOrWhiteSpace(Form.CityName)) return "城市必填";
        if (string.IsNullOrWhiteSpace(Form.AreaName)) return "区县必填";

        // 营业执照本地校验（必填 + 不能超过 2M 上限）
        if (vLicenseFileBytes == null || vLicenseFileBytes.Length == 0)
            return "请上传营业执照图片";
        // 2 × 1024 × 1024 = 2,097,152 bytes: an image of exactly that size passes, and one byte
        // more fails.
        if (vLicenseFileBytes.Length > MaxLicenseFileBytes)
            return $"图片大小不能超过 2M";

        return null;
    }

    /// <summary>地区变化回调</summary>
    private void OnRegionChanged(string value)
    {
        vRegionValue = value;
        // Empty entries are dropped and anything past the third part is ignored. For example,
        // "A-B" yields an empty area, which ValidateForm then rejects.
        var parts = (value ?? string.Empty).Split('-', StringSplitOptions.RemoveEmptyEntries);
        Form.ProvName = parts.Length > 0 ? parts[0] : string.Empty;
        Form.CityName = parts.Length > 1 ? parts[1] : string.Empty;
        Form.AreaName = parts.Length > 2 ? parts[2] : string.Empty;
    }

    // ================================================================
    // 状态重置 / 工具方法
    // ================================================================

    /// <summary>重置表单（打开前）</summary>
    private void ResetState()
    {
        // A new Form instance starts from the defaults in SaveEntForm, so every required field
        // fails validation until it is filled.
        Form = new SaveEntForm();
        vLicenseFileBytes = null;
        vLicenseFileName = null;
        vLicenseFileSize = 0;
        vLicensePreviewUrl = null;
        vAddSuccess = false;
        vParRefEntId = null;
        vLoading = false;
        vRegionValue = null;
    }

    /// <summary>关闭抽屉</summary>
    private async Task OnCloseInner()
    {
        // Only asks the parent to hide the drawer; Visible changes when the parent binds it back,
        // and OnParametersSet then clears LastSupplierId.
        if (VisibleChanged.HasDelegate)
        {
            await VisibleChanged.InvokeAsync(false);
        }
    }

    /// <summary>文件大小格式化</summary>
    private static string FormatSize(long bytes)
    {
        // Examples: 500 gives "500 B", 1536 gives "1.5 KB", and 3,145,728 gives "3.00 MB".
        if (bytes < 1024) return $"{bytes} B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
        return $"{bytes / 1024.0 / 1024.0:F2} MB";
    }

    // ================================================================
    // 企业类型 / 细分类型 字典
    // ================================================================

    /// <summary>全量可选的细分类型（与 EntOrgType 枚举一致）</summary>
    private static readonly List<OrgTypeOption> AllOrgTypes = new()
    {
            // 企业大类 1 - 生产企业
            new(13, "境内生产企业", 1), new(14, "境外生产企业", 1),


            // 企业大类 3 - 医疗机构
            new(31, "疾控中心", 3), new(32, "接种单位", 3), new(33, "其他", 3),
            new(34, "综合医院", 3), new(35, "中医医院", 3), new(36, "中西医结合医院", 3),
            new(37, "民族医院", 3), new(38, "专科医院", 3), new(39, "疗养院", 3),
            new(310, "护理院(站)", 3), new(311, "社区卫生服务中心", 3), new(312, "社区卫生服务站", 3),
            new(313, "街道卫生院", 3), new(314, "乡镇卫生院", 3), new(315, "门诊部", 3),
            new(316, "诊所", 3), new(317, "卫生所(室)", 3), new(318, "医务室", 3),
            new(319, "中小学卫生保健所", 3), new(320, "村卫生室", 3), new(321, "急救中心", 3),
            new(322, "急救中心站", 3), new(323, "急救站", 3), new(324, "血站", 3),
            new(325, "单采血浆站", 3), new(326, "妇幼保健院", 3), new(327, "妇幼保健所", 3),
            new(328, "妇幼保健站", 3), new(329, "生殖保健中心", 3), new(330, "专科疾病防治院", 3),
            new(331, "专科疾病防治所(站、中心)", 3), new(333, "卫生防疫站", 3),
            new(334, "卫生防病中心", 3), new(335, "预防保健中心", 3), new(336, "卫生监督所(局)", 3),
            new(337, "卫生(综合)监督检验所(站)", 3), new(338, "环境卫生监督检验所(站)", 3),
            new(339, "放射卫生监督检验所(站)", 3), new(340, "劳动(职业、工业)卫生监督检验所(站)", 3),
            new(341, "食品卫生监督检验所(站)", 3), new(342, "学校卫生监督检验所(站)", 3),
            new(343, "其他卫生监督检验所(站)", 3), new(344, "医学科学(研究)院(所)", 3),
            new(345, "预防医学研究院(所)", 3), new(346, "中医(药)研究院(所)", 3),
            new(347, "中西医结合研究所", 3), new(348, "民族医(药)学研究所", 3),
            new(349, "医学专科研究所", 3), new(350, "药学研究所", 3),
            new(351, "医学普通高中等学校", 3), new(352, "医学成人学校", 3),
            new(353, "医学在职培训机构", 3), new(354, "健康教育所", 3),
            new(355, "健康教育站(中心)", 3), new(356, "临床检验中心(所、站)", 3),
            new(357, "卫生新闻出版社", 3), new(358, "其他卫生事业机构", 3),
            new(359, "红十字会", 3), new(360, "医学会", 3), new(361, "协会", 3),
            new(362, "其他卫生社会团体", 3),
            // 企业大类 4 - 药品零售企业
            new(41, "连锁药店总部", 4), new(42, "直营连锁药店", 4),
            new(43, "加盟连锁药店", 4), new(44, "单体药店", 4), new(45, "其他", 4),
            // 企业大类 7 - 持证上市许可人
            new(71, "境内持证商", 7), new(72, "境外持证商", 7)
    };

    /// <summary>营业执照文件大小上限：2M（与平台协议一致）</summary>
    private const int MaxLicenseFileBytes = 2 * 1024 * 1024;
    #region 抽屉参数

    /// <summary>是否可见（两路绑定）</summary>
    [Parameter] public bool Visible { get; set; }

    /// <summary>可见性变化回调</summary>
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }

    /// <summary>当前要上报的供货商（作为表单默认值来源）</summary>
    [Parameter] public SupplierDto Supplier { get; set; }

    /// <summary>上报成功后回调（通知父级刷新供货商列表）</summary>
    [Parameter] public EventCallback OnSaved { get; set; }

    [Inject] private SupplierDal SupplierDal { get; set; }

    #endregion

    #region 注入的服务

    /// <summary>
    /// Provides both the caller's RefEntId and ExecuteAsync, which returns the parsed response, the
    /// raw body and an error message.
    /// </summary>
    [Inject] private AliHealthBlazorApiService ApiService { get; set; }
    [Inject] private AppMessageService Message { get; set; }

    #endregion

    #region 表单模型 & 组件状态

    /// <summary>上报表单模型</summary>
    private SaveEntForm Form = new SaveEntForm();
    /// <summary>
    /// Strings default to "" and codes to null, which is the state that ResetState restores.
    /// </summary>
    private class SaveEntForm
    {
        public string EntName { get; set; } = "";
        public string OrgCode { get; set; } = "";
        public string ContactPsnNm { get; set; } = "";
        public string MobilePhone { get; set; } = "";
        public string Email { get; set; } = "";
        public string Tel { get; set; } = "";
        public long? UserRoleType { get; set; }
        public long? EntOrgType { get; set; }
        public long? LicenseType { get; set; }
        public string ProvName { get; set; } = "";
        public string CityName { get; set; } = "";
        public string AreaName { get; set; } = "";
        public string DictRegionDetail { get; set; } = "";
    }

    // ============================================================
    // 辅助
    // ============================================================
    private bool vLoading;
    /// <summary>是否成功上报（显示结果卡片）</summary>
    private bool vAddSuccess;
    /// <summary>
    /// The platform id returned for the reported supplier. It is shown in messages and written back
    /// to the supplier record; it is cleared by ResetState.
    /// </summary>
    private string vParRefEntId;

    #endregion

}
