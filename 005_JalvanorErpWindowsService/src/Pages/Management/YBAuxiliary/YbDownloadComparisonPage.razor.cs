/*
 * Shows goods records from the local database as a filterable, paged list and manages their
 * medical-insurance catalog mapping. Every load goes through BindingDataSource, which turns
 * entities into ComparisonItem rows, and each action that changes mapping state reloads it after
 * success. Single-item actions use the first selected row and fetch the full entity again by goods
 * code. Uploads send DTOs to the insurance service with interface number 3301 and revocation uses
 * 3302. In both cases the local mapping flag changes only after the remote call leaves para.Error
 * empty. Database and service calls run through Task.Run.
 */
using Jalvanor.Erp.Medical.Abstractions.SDK;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

/// <summary>
/// 医保目录对照上传页面
/// 直接读取 GoodsBaseinfo 商品信息进行目录对照与医保上传
/// </summary>
[Route("/management/yb/comparison")]
public partial class YbDownloadComparisonPage : ComponentBase
{
    #region 字段
    /// <summary>
    /// True only while BindingDataSource runs. It is cleared in its finally block, so a failed
    /// query does not leave it set.
    /// </summary>
    private bool Loading;

    /// <summary>
    /// Set inside the try of OnUploadOneClick and cleared in finally, so every early return also
    /// resets it.
    /// </summary>
    private bool Uploading;

    /// <summary>
    /// Same pattern as Uploading, but for the batch upload in OnUploadAllClick.
    /// </summary>
    private bool UploadingAll;

    /// <summary>
    /// Set for the whole revocation flow in OnUnmatchOneClick and cleared in finally.
    /// </summary>
    private bool Unmatching;

    /// <summary>查询条件 - 关键字（商品名称/编码）</summary>
    private string vKeyword = "";

    /// <summary>查询条件 - 生产厂家</summary>
    private string vFactory = "";

    /// <summary>查询条件 - 批准文号</summary>
    private string vAprvNo = "";

    /// <summary>查询条件 - 对照状态：all/mapped/unmapped</summary>
    private string vMappedStatus = "all";

    /// <summary>分页信息</summary>
    private PagerInfo vPagerInfo = new()
    {
        PageIndex = 1,
        PageSize = PagerInfo.DefaultListPageSize,
        TotalCount = 0,
    };

    /// <summary>表格数据（对照列表视图模型）</summary>
    private List<ComparisonItem> TableData = [];

    /// <summary>表格选中行</summary>
    private List<ComparisonItem> SelectedRows = [];

    /// <summary>对照状态下拉选项</summary>
    private static readonly List<StatusOption> StatusOptions =
    [
        new() { Value = "all", Label = "全部" },
        new() { Value = "mapped", Label = "已对码" },
        new() { Value = "unmapped", Label = "未对码" },
    ];

    /// <summary>
    /// CurrentUser.SignNo becomes sign_no on every insurance call, with an empty string when it is
    /// null.
    /// </summary>
    [Inject] private ICurrentUser CurrentUser { get; set; } = default!;
    [Inject] private IMedicalSiService Si { get; set; } = default!;
    [Inject] private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; } = default!;
    [Inject] private AppMessageService Message { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    #endregion

    #region 内部类型
    /// <summary>对照列表展示用视图模型</summary>
    private class ComparisonItem
    {
        /// <summary>
        /// Row identity comes from the entity Id, while the actions look records up by GoodCode
        /// instead.
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Filled from the entity's MedicalInsuranceCode, not from a sequence number.
        /// </summary>
        public string SerialNumber { get; set; } = "";
        /// <summary>
        /// Filled from ProjectCode, the project code that the upload and revoke paths check.
        /// </summary>
        public string ApprovalCode { get; set; } = "";
        public string GoodCode { get; set; } = "";
        public string GoodName { get; set; } = "";
        public string GoodsType { get; set; } = "";
        public string Specification { get; set; } = "";
        public string Unit { get; set; } = "";
        public string Manufacturer { get; set; } = "";
        public string ApprovalNumber { get; set; } = "";
        /// <summary>
        /// Display text derived from IsMedicalInsuranceMapped: true gives 已对码 and false gives 未对码.
        /// </summary>
        public string ComparisonResult { get; set; } = "";
        public string Remark { get; set; } = "";
    }

    /// <summary>下拉选项</summary>
    public class StatusOption
    {
        public string Value { get; set; } = "";
        public string Label { get; set; } = "";
    }
    #endregion

    #region 生命周期
    /// <summary>
    /// Loads the first page with the default filters, which means the "all" status and empty
    /// keywords.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }
    #endregion

    #region 数据加载
    /// <summary>从本地数据库加载商品列表</summary>
    private async Task BindingDataSource()
    {
        Loading = true;
        // Renders before the query starts so the loading state is visible while the query runs.
        await InvokeAsync(StateHasChanged);

        try
        {
            // Turns the dropdown value into the DAL filter. For example, "mapped" gives true,
            // "unmapped" gives false, and "all" or any other value gives null, meaning no filter.
            bool? mappedFilter = vMappedStatus switch
            {
                "mapped" => true,
                "unmapped" => false,
                _ => null
            };

            // The ?? "" guards keep the DAL from receiving null text even if a bound input sets a
            // field to null.
            var (entities, total) = await Task.Run(() => GoodsBaseinfoDal.GetComparisonList(
                vKeyword ?? "",
                vFactory ?? "",
                vAprvNo ?? "",
                mappedFilter,
                vPagerInfo.PageIndex,
                vPagerInfo.PageSize
            ));

            // A null entity list gives an empty table instead of an exception.
            TableData = entities?.Select(x => new ComparisonItem
            {
                Id = x.Id,
                SerialNumber = x.MedicalInsuranceCode ?? "",
                ApprovalCode = x.ProjectCode ?? "",
                GoodCode = x.GoodCode ?? "",
                GoodName = x.GoodName ?? "",
                GoodsType = x.GoodType.ToChineseName(),
                Specification = x.Spec ?? "",
                Unit = x.Unit ?? "",
                Manufacturer = x.Factory ?? "",
                ApprovalNumber = x.Aprvno ?? "",
                ComparisonResult = x.IsMedicalInsuranceMapped ? "已对码" : "未对码",
                Remark = ""
            }).ToList() ?? [];

            // The pager total comes from the query's total count, not from the row count of the
            // current page.
            vPagerInfo.TotalCount = (int)total;
        }
        catch (Exception ex)
        {
            // On failure TableData keeps its previous rows, and only the message reports the
            // error.
            await Message.Error($"加载比对数据失败: {ex.Message}");
        }
        finally
        {
            Loading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>查询按钮</summary>
    private async Task OnSearchClick()
    {
        // Goes back to page 1 because new filters can shrink the total below the current page.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>重置按钮</summary>
    private async Task OnResetClick()
    {
        vKeyword = "";
        vFactory = "";
        vAprvNo = "";
        vMappedStatus = "all";
        // Resets paging together with the filters so the reload starts from the first page.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    /// <summary>单个匹配：对选中商品进行医保编码对照</summary>
    private async Task OnMatchOneClick()
    {
        // Only the first selected row is used, even when several rows are checked.
        var selectedItem = SelectedRows.FirstOrDefault();
        if (selectedItem == null)
        {
            await Message.Warning("请先选择一条商品记录");
            return;
        }

        try
        {
            var count = await Task.Run(() => GoodsBaseinfoDal.MatchOneMedicalCode(selectedItem.GoodCode));
            // A positive count means the DAL updated at least one row. Zero is reported as a
            // failure and the table is not reloaded.
            if (count > 0)
            {
                await Message.Success("匹配成功");
                await BindingDataSource();
            }
            else
            {
                await Message.Error("匹配失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"匹配失败: {ex.Message}");
        }
    }

    /// <summary>全部匹配：批量对所有商品进行医保编码对照</summary>
    private async Task OnMatchAllClick()
    {
        try
        {
            // Any count, including zero, is reported as success before the table is reloaded.
            var count = await Task.Run(() => GoodsBaseinfoDal.MatchAllMedicalCodes());
            await Message.Success($"匹配完成，共更新 {count} 条记录");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error($"匹配失败: {ex.Message}");
        }
    }

    /// <summary>撤销匹配：先通知医保中心删除对应目录对照，成功后再本地清除对照标记</summary>
    private async Task OnUnmatchOneClick()
    {
        var selectedItem = SelectedRows.FirstOrDefault();
        if (selectedItem == null)
        {
            await Message.Warning("请先选择一条商品记录");
            return;
        }

        try
        {
            Unmatching = true;

            // 通过商品编码获取完整商品数据
            var entity = await Task.Run(() => GoodsBaseinfoDal.GetEntityByGoodCode(selectedItem.GoodCode));
            // Looked up again by goods code, so a record deleted since the list was loaded stops
            // the flow here.
            if (entity == null)
            {
                await Message.Error($"未找到商品: {selectedItem.GoodCode}");
                return;
            }

            // Revocation needs both the mapped flag and a ProjectCode. If either is missing, no
            // remote call is made.
            if (!entity.IsMedicalInsuranceMapped || string.IsNullOrEmpty(entity.ProjectCode))
            {
                await Message.Warning("该商品尚未上传医保对照（医保项目内码为空），无需撤销");
                return;
            }

            // The entity is mapped to the DTO shape that the insurance service parameter list
            // carries.
            var dto = entity.Adapt<GoodsBaseinfoDto>();

            var para = new SiInterfaceParameter();
            // Uses 3302 here, as opposed to 3301 in the two upload handlers.
            para.Input.infno = "3302";
            para.Input.sign_no = CurrentUser.SignNo ?? string.Empty;
            para.GoodsBaseinfoList = [dto];

            try
            {
                // para is passed by ref from inside the lambda, so para.Error is read from the
                // same variable after the call returns.
                await Task.Run(() => Si.GetInformationAudit(ref para));
            }
            catch (Exception ex)
            {
                // 医保调用异常：不清除本地对照
                await Message.Error($"医保中心撤销失败，本地对照保持不变: {ex.Message}");
                return;
            }

            if (!string.IsNullOrEmpty(para.Error))
            {
                // 业务错误：医保未删除，本地保持对照
                await Message.Error($"医保中心撤销失败，本地对照保持不变: {para.Error}");
                return;
            }

            // The local flag is cleared only after the remote side accepted the request. A zero
            // count here leaves the remote and local states out of step, which the warning
            // reports.
            var count = await Task.Run(() => GoodsBaseinfoDal.UnmatchOneMedicalCode(selectedItem.GoodCode));
            if (count > 0)
            {
                await Message.Success("已通知医保中心并撤销本地对照");
                await BindingDataSource();
            }
            else
            {
                await Message.Warning("医保中心已撤销，但本地对照状态更新失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"撤销失败: {ex.Message}");
        }
        finally
        {
            // Runs on every exit path, including the early returns above.
            Unmatching = false;
        }
    }

    /// <summary>上传到医保（单个）—— 需勾选一条商品记录</summary>
    private async Task OnUploadOneClick()
    {
        var selectedItem = SelectedRows.FirstOrDefault();
        if (selectedItem == null)
        {
            await Message.Warning("请先选择一条商品记录");
            return;
        }

        try
        {
            Uploading = true;

            // 通过商品编码获取完整商品数据（含医保代码）
            var entity = await Task.Run(() => GoodsBaseinfoDal.GetEntityByGoodCode(selectedItem.GoodCode));
            if (entity == null)
            {
                await Message.Error($"未找到商品: {selectedItem.GoodCode}");
                return;
            }

            // Without a MedicalInsuranceCode there is nothing to upload and no fallback for
            // ProjectCode.
            if (string.IsNullOrEmpty(entity.MedicalInsuranceCode))
            {
                await Message.Warning("该商品未填写医保代码，无法上传");
                return;
            }

            // 医保项目内码为空时使用医保代码
            if (string.IsNullOrEmpty(entity.ProjectCode))
            {
                // The fallback only changes the in-memory entity before mapping. This method saves
                // only the mapped flag through MarkMedicalUploadSuccess.
                entity.ProjectCode = entity.MedicalInsuranceCode;
            }

            var dto = entity.Adapt<GoodsBaseinfoDto>();

            var para = new SiInterfaceParameter();
            para.Input.infno = "3301";
            para.Input.sign_no = CurrentUser.SignNo ?? string.Empty;
            para.GoodsBaseinfoList = [dto];

            // The outcome is read from para.Error, and an exception lands in the outer catch
            // without marking anything.
            await Task.Run(() => Si.UploadInformation(ref para));

            if (!string.IsNullOrEmpty(para.Error))
            {
                await Message.Error($"医保上传失败: {para.Error}");
                return;
            }

            // 上传成功后标记对照状态
            var count = await Task.Run(() => GoodsBaseinfoDal.MarkMedicalUploadSuccess(selectedItem.GoodCode));
            // Zero updated rows after a successful upload gives only a warning and no reload.
            if (count > 0)
            {
                await Message.Success("上传成功，已标记为已对码");
                await BindingDataSource();
            }
            else
            {
                await Message.Warning("上传成功但本地状态更新失败");
            }
        }
        catch (Exception ex)
        {
            await Message.Error($"上传失败: {ex.Message}");
        }
        finally
        {
            Uploading = false;
        }
    }

    /// <summary>上传到医保（全部）—— 将待上传商品（带医保代码且尚未对码）全部上传</summary>
    private async Task OnUploadAllClick()
    {
        try
        {
            UploadingAll = true;

            // Runs the DAL query off the calling thread through the method group.
            var pending = await Task.Run(GetPendingGoodsBaseinfoEntities);

            if (pending.Count == 0)
            {
                await Message.Info("没有待上传的商品（已填医保代码且未对码）");
                return;
            }

            // 医保项目内码为空时使用医保代码
            foreach (var x in pending.Where(x => string.IsNullOrEmpty(x.ProjectCode)))
            {
                x.ProjectCode = x.MedicalInsuranceCode;
            }

            var dtos = pending.Select(x => x.Adapt<GoodsBaseinfoDto>()).ToList();

            var para = new SiInterfaceParameter();
            para.Input.infno = "3301";
            para.Input.sign_no = CurrentUser.SignNo ?? string.Empty;
            para.GoodsBaseinfoList = dtos;

            // The whole batch goes in one call, so a reported error aborts it and no record is
            // marked.
            await Task.Run(() => Si.UploadInformation(ref para));

            if (!string.IsNullOrEmpty(para.Error))
            {
                await Message.Error($"医保上传失败: {para.Error}");
                return;
            }

            // Marks every pending goods code. The returned count can be lower if some rows fail to
            // update.
            var goodCodes = pending.Select(x => x.GoodCode).ToList();
            var count = await Task.Run(() => GoodsBaseinfoDal.MarkMedicalUploadSuccessBatch(goodCodes));
            await Message.Success($"上传成功，已标记 {count} 条为已对码");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await Message.Error($"上传失败: {ex.Message}");
        }
        finally
        {
            UploadingAll = false;
        }
    }

    /// <summary>获取待上传商品</summary>
    private List<GoodsBaseinfoEntity> GetPendingGoodsBaseinfoEntities()
    {
        // Wraps the DAL call so it can be passed directly to Task.Run.
        return GoodsBaseinfoDal.GetPendingUploadList();
    }
    #endregion
}
