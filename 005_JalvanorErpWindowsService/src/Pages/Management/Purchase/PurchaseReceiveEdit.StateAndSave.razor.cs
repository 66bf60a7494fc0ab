/*
 * Code-behind for a purchase-receipt edit page that loads a receipt header (OrdMain) and its goods
 * lines (OrdList), then saves, audits or reverts the audit through TradeTakeoverDal. Save and
 * save-and-audit follow the same order: validate, confirm with the user, prepare the data, then
 * persist. Save-and-audit then submits an audit on the saved order, while revert-audit only
 * submits an audit back to pending. Trace-code import merges supplier and goods lines into the
 * same in-memory state, and every action toggles Saving around its work so the page can reflect
 * busy state.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

public partial class PurchaseReceiveEdit : ComponentBase
{
    [Inject]
    private ICurrentUser CurrentUser { get; set; } = null!;

    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = null!;

    [Inject]
    private ModalService ModalService { get; set; } = null!;

    [Inject]
    private AppMessageService MessageService { get; set; } = null!;

    [Inject]
    private DatalibDal DatalibDal { get; set; } = null!;

    [Inject]
    private TradePurchaseDal TradePurchaseDal { get; set; } = null!;

    [Inject]
    private TradeTakeoverDal TradeTakeoverDal { get; set; } = null!;

    [Inject]
    private TradeMoncodeDal TradeMoncodeDal { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    // ==================== 数据模型 ====================

    private TakeoverMainDto OrdMain = new();
    /// <summary>
    /// Holds the goods lines shown in the grid. Saving, auditing and import all read or write this
    /// list directly.
    /// </summary>
    private List<TakeoverListDto> OrdList = [];

    /// <summary>
    /// 已添加商品编码集合（用于扫码模式重复校验）
    /// </summary>
    private HashSet<string> AddedGoodCodes = [];

    /// <summary>
    /// Fixed two-decimal formatting, so 12.5 is shown as "12.50".
    /// </summary>
    private Func<decimal, string> FormatPrice = val => val.ToString("F2");

    // ==================== 数据字典 ====================

    private List<DatalibEntity> DictPackCase = [];
    private List<DatalibEntity> DictFaceCase = [];
    private List<DatalibEntity> DictQltyCase = [];
    private List<DatalibEntity> DictVerifyRst = [];

    /// <summary>
    /// 一键提取商品清单搜索关键词
    /// </summary>
    private string vExtractKeyword = "";

    /// <summary>
    /// 搜索结果列表
    /// </summary>
    private List<PurchaseSearchInfoDto> ExtractOrderList = [];

    // ==================== 保存 ====================

    private async Task OnSaveClick()
    {
        // An early return inside try still reaches finally, so Saving is always reset and the page
        // re-rendered, even when validation or a confirmation stops the save.
        try
        {
            Saving = true;
            StateHasChanged();

            // 保存前校验
            var vMsg = ValidateBeforeSave();
            if (vMsg != null) { await MessageService.Warning(vMsg); return; }

            // 过期商品拦截
            var vExpired = OrdList.Where(d => d.UsefulDate < DateTime.Now.Date).ToList();
            var vNearExpiry = OrdList.Where(d => d.UsefulDate >= DateTime.Now.Date
                && (d.UsefulDate - DateTime.Now.Date).TotalDays < 90).ToList();
            // The expired prompt takes precedence. When any line is expired, the near-expiry
            // prompt is not shown, even if other lines qualify.
            if (vExpired.Count > 0)
            {
                // Only the first three names are listed, and "等" is appended when there are more.
                var vExpiredNames = string.Join("、", vExpired.Take(3).Select(d => d.GoodName));
                if (!await ModalService.ConfirmAsync(new ConfirmOptions
                {
                    Title = "⚠️ 过期商品警告",
                    Content = $"以下 {vExpired.Count} 个商品已过期: {vExpiredNames}{(vExpired.Count > 3 ? "等" : "")}。确定继续收货？",
                    OkText = "强制收货",
                    CancelText = "返回修改",
                    Centered = true,
                })) return;
            }
            else if (vNearExpiry.Count > 0)
            {
                var vNearExpiryNames = string.Join("、", vNearExpiry.Take(3)
                    .Select(d => $"{d.GoodName}(剩{(int)(d.UsefulDate - DateTime.Now.Date).TotalDays}天)"));
                if (!await ModalService.ConfirmAsync(new ConfirmOptions
                {
                    Title = "近效期提醒",
                    Content = $"以下 {vNearExpiry.Count} 个商品临近有效期(<90天): {vNearExpiryNames}{(vNearExpiry.Count > 3 ? "等" : "")}。确定继续收货？",
                    OkText = "确定收货",
                    CancelText = "返回修改",
                    Centered = true,
                })) return;
            }

            // 监管码重复确认
            if (!await ConfirmDuplicateMonCodesAsync()) return;

            // PrepareSaveDataAsync runs only after every confirmation has passed, so a cancelled
            // dialog leaves the data unprepared and unsaved.
            await PrepareSaveDataAsync();
            // The synchronous DAL call is moved off the UI thread so the page stays responsive
            // while saving.
            await Task.Run(() => TradeTakeoverDal.SaveTakeoverOrder(BuildSaveParam()));
            await MessageService.Success("保存成功");
            if (!IsEdit)
            {
                // After the first save of a new receipt, the page is reopened at the edit route
                // for the generated order number.
                NavigationManager.NavigateTo($"/management/purchase-receive/edit/{OrdMain.OrderNo}", false);
            }
        }
        catch (Exception ex)
        {
            await MessageService.Error("保存失败: " + ex.Message);
        }
        finally
        {
            Saving = false;
            StateHasChanged();
        }
    }

    private async Task OnSaveAndAuditClick(AuditStatus status)
    {
        try
        {
            Saving = true;
            StateHasChanged();

            // 保存前校验
            var vMsg = ValidateBeforeSave();
            if (vMsg != null) { await MessageService.Warning(vMsg); return; }

            // 审核确认：弹出模态框让用户填写审核备注
            var vStatusText = status == AuditStatus.通过 ? "审核通过" : "审核拒绝";
            // Without the modal reference the method returns silently, and finally still clears
            // Saving.
            if (UcAuditConfirmModal == null) return;
            var (vConfirmed, vAuditRemark) = await UcAuditConfirmModal.ShowAsync(
                "审核确认", $"确定要对收货单【{OrdMain.OrderNo}】执行【{vStatusText}】操作吗？");
            if (!vConfirmed) return;

            // 监管码重复确认
            if (!await ConfirmDuplicateMonCodesAsync()) return;

            await PrepareSaveDataAsync();

            // 设置审核信息
            OrdMain.AuditRemark = vAuditRemark;
            // An existing auditor is kept. The current user is filled in only when the field is
            // blank.
            if (string.IsNullOrWhiteSpace(OrdMain.AuditorId))
            {
                OrdMain.AuditorId = CurrentUser.Id.ToString() ?? OrdMain.CreatorId;
            }
            OrdMain.AuditTime = DateTime.Now;

            // The order is persisted with the audit remark, auditor and time before AuditTakeover
            // runs on the same OrdMain and OrdList objects.
            await Task.Run(() => TradeTakeoverDal.SaveTakeoverOrder(BuildSaveParam()));

            var auditParam = ModelCreator.Create<AuditTakeoverParam>();
            auditParam.Order = OrdMain;
            auditParam.AuditStatus = status;
            auditParam.OrderList = OrdList;
            // Approval moves the receipt to 待上架 and rejection sends it back to 待验收.
            auditParam.TakeoverStatus = status == AuditStatus.通过
                ? TakeoverStatus.待上架
                : TakeoverStatus.待验收;
            auditParam.AutoReject = false;

            await Task.Run(() => TradeTakeoverDal.AuditTakeover(auditParam));
            await MessageService.Success(vStatusText);
            // Unlike a plain save, a successful audit returns to the receipt list.
            NavigationManager.NavigateTo("/management/purchase-receive", false);
        }
        catch (Exception ex)
        {
            await MessageService.Error("操作失败: " + ex.Message);
        }
        finally
        {
            Saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// 批量填充
    /// </summary>
    private async Task OnOpenTraceImportClick()
    {
        // Does nothing if the drawer reference has not been captured.
        if (UcTraceImportDrawer != null) await UcTraceImportDrawer.OpenAsync();
    }

    /// <summary>
    /// 追溯码导入确认回调 - 写入子表
    /// </summary>
    private async Task OnTraceImportConfirmed(Jalvanor.Erp.Windows.Service.Services.AliHealth.Models.TraceCodeImportResult result)
    {
        if (result == null) return;

        // The supplier is replaced before the loop, so each newly added line takes the imported
        // supplier.
        if (!string.IsNullOrEmpty(result.SupplierId))
        {
            OrdMain.SupplierId = result.SupplierId;
        }

        // 写入商品明细子表
        if (result.TakeoverDetails != null)
        {
            foreach (var detail in result.TakeoverDetails)
            {
                // 批次去重
                var vExists = OrdList.Any(d => d.GoodCode == detail.GoodCode && d.BatchNo == detail.BatchNo);
                if (!vExists)
                {
                    detail.OrderNo = OrdMain.OrderNo;
                    detail.SupplierId = OrdMain.SupplierId;
                    ApplyDictDefaults(detail);
                    OrdList.Add(detail);
                    // Imported codes are also recorded here, so the scan-mode duplicate check sees
                    // them.
                    AddedGoodCodes.Add(detail.GoodCode);
                }
            }
        }

        // 重新计算总金额
        OrdMain.TotalAmt = TotalAmount;
        // InvokeAsync marshals the re-render onto the component's dispatcher, because this
        // callback comes from the drawer rather than a UI event.
        await InvokeAsync(StateHasChanged);
    }

    private void OnToggleRemarkClick()
    {
        ShowRemark = !ShowRemark;
    }

    private async Task OnAuditRedoClick()
    {
        try
        {
            Saving = true;
            StateHasChanged();

            // 检查是否已审核
            if (OrdMain.AuditStatus == AuditStatus.待审)
            {
                await MessageService.Warning("当前单据尚未审核，无需撤销！");
                return;
            }

            // 弹出审核确认模态框（让用户填写撤销原因）
            if (UcAuditConfirmModal == null) return;
            var (vConfirmed, vAuditRemark) = await UcAuditConfirmModal.ShowAsync(
                "撤销确认", "确定要撤销当前收货单的审核状态吗？");
            if (!vConfirmed) return;

            // The revert reason is stored in the same AuditRemark field that approval and
            // rejection use.
            OrdMain.AuditRemark = vAuditRemark;

            var auditParam = ModelCreator.Create<AuditTakeoverParam>();
            auditParam.Order = OrdMain;
            // The order is not saved first and no TakeoverStatus is set. Only an audit to pending
            // is submitted.
            auditParam.AuditStatus = AuditStatus.待审;
            auditParam.OrderList = OrdList;

            await Task.Run(() => TradeTakeoverDal.AuditTakeover(auditParam));
            await MessageService.Success("撤销审核成功");
            NavigationManager.NavigateTo("/management/purchase-receive", false);
        }
        catch (Exception ex)
        {
            await MessageService.Error("撤销审核失败: " + ex.Message);
        }
        finally
        {
            Saving = false;
            StateHasChanged();
        }
    }

    private async Task OnViewCodesClick(TakeoverListDto pItem)
    {
        if (UcTraceCodeDetailDrawer == null) return;

        // Falls back to the goods code when the line has no name.
        var vTitle = pItem.GoodName ?? pItem.GoodCode;

        // Codes already held in memory on the line are preferred. The database is queried only for
        // an edited order whose line carries an order number.
        if (pItem.MonCodeList != null && pItem.MonCodeList.Count > 0)
        {
            await UcTraceCodeDetailDrawer.OpenFromMonCodeList(pItem.MonCodeList, vTitle);
        }
        else if (IsEdit && !string.IsNullOrEmpty(pItem.OrderNo))
        {
            await UcTraceCodeDetailDrawer.OpenFromDatabaseAsync(pItem.OrderNo, pItem.Id.ToString(), vTitle);
        }
        else
        {
            await MessageService.Info("该商品暂无追溯码数据");
        }
    }

    private void OnBackClick()
    {
        // Leaves the page without saving. Any unsaved edits in OrdMain and OrdList are dropped.
        NavigationManager.NavigateTo("/management/purchase-receive", false);
    }
}
