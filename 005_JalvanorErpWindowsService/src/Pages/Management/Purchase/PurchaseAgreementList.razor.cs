/*
 * Backs a Blazor page that lists a tenant's purchase price agreements. It loads one page of
 * agreements filtered by keyword and status, loads tenant-wide counts, and drives an add/edit
 * modal. Save, activate, terminate and delete each run their data-access call through Task.Run,
 * report the outcome with a message, and on success call LoadData again so the table and counts
 * refresh. EditForm is the one object the modal and the supplier and goods pickers write into;
 * opening add or edit replaces it. Exceptions are caught and shown as error messages rather than
 * rethrown.
 */
using System.Text.Json;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

[Route("/management/purchase/agreements")]
public partial class PurchaseAgreementList
{
    [Inject] private ICurrentUser CurrentUser { get; set; }
    [Inject] private ModelCreatorService ModelCreator { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private ConfirmService ConfirmService { get; set; }
    [Inject] private AppMessageService MessageService { get; set; }
    [Inject] private PurchaseAgreementDal AgreementDal { get; set; }

    // 查询
    private string vKeyword = "";
    /// <summary>
    /// A value of -1 means no status filter, and LoadData maps it to 0 when calling GetList.
    /// </summary>
    private int vStatusFilter = -1;
    private int vPageIndex = 1;
    private int vPageSize = PagerInfo.DefaultListPageSize;
    /// <summary>
    /// Filled from the total returned by GetList, so it counts all matching rows, not just the
    /// current page.
    /// </summary>
    private long vTotalCount = 0;

    // 列表
    private List<PurchaseAgreementEntity> TableData = new();

    // 统计（实时）
    private int StatTotal = 0;
    /// <summary>
    /// Filled from GetSummary's tuple in order: total, active, expired, draft.
    /// </summary>
    private int StatActive = 0;
    private int StatExpired = 0;
    private int StatDraft = 0;

    // 弹窗
    private bool ModalVisible = false;
    private bool IsEditMode = false;
    /// <summary>
    /// True only while OnSaveClick is saving; the finally block resets it even when Save throws.
    /// </summary>
    private bool Saving = false;
    private PurchaseAgreementEntity EditForm = new();

    protected override async Task OnInitializedAsync() => await LoadData();

    private async Task LoadData()
    {
        try
        {
            // The data-access call returns its result directly, so Task.Run keeps that work off
            // the calling thread while the page awaits it.
            var (list, totalCount) = await Task.Run(() =>
                AgreementDal.GetList(CurrentUser.TenantId, vKeyword, null,
                    vStatusFilter == -1 ? 0 : vStatusFilter, vPageIndex, vPageSize));
            TableData = list;
            vTotalCount = totalCount;

            // 全量统计（不依赖当前筛选）
            var summary = await Task.Run(() => AgreementDal.GetSummary(CurrentUser.TenantId));
            StatTotal = summary.Item1;
            StatActive = summary.Item2;
            StatExpired = summary.Item3;
            StatDraft = summary.Item4;
        }
        catch (Exception ex)
        {
            // If GetList throws, GetSummary is skipped and the earlier counts stay on screen.
            await MessageService.Error("加载失败: " + ex.Message);
        }
    }

    private void OnAddClick()
    {
        // The defaults give a one-year window from today's midnight to the same date next year,
        // which already passes the end-after-start check in OnSaveClick.
        EditForm = ModelCreator.Create<PurchaseAgreementEntity>();
        EditForm.StartDate = DateTime.Now.Date;
        EditForm.EndDate = DateTime.Now.Date.AddYears(1);
        IsEditMode = false;
        ModalVisible = true;
    }

    private void OnEditClick(PurchaseAgreementEntity item)
    {
        // A field-by-field copy, so modal edits do not touch the row object shown in the table;
        // closing without saving leaves the row unchanged.
        EditForm = new PurchaseAgreementEntity
        {
            Id = item.Id,
            TenantId = item.TenantId,
            SupplierId = item.SupplierId,
            SupplierName = item.SupplierName,
            GoodCode = item.GoodCode,
            GoodName = item.GoodName,
            Spec = item.Spec,
            Manufacturer = item.Manufacturer,
            Unit = item.Unit,
            AgreedPrice = item.AgreedPrice,
            MinQuantity = item.MinQuantity,
            StartDate = item.StartDate,
            EndDate = item.EndDate,
            Status = item.Status,
            Remark = item.Remark,
            ContractNo = item.ContractNo,
            CreatorId = item.CreatorId,
            CreatorName = item.CreatorName,
            CreationTime = item.CreationTime
        };
        IsEditMode = true;
        ModalVisible = true;
    }

    private async Task OnSaveClick()
    {
        // The checks run in order and stop at the first failure, so nothing is saved and Saving is
        // never set.
        if (string.IsNullOrWhiteSpace(EditForm.SupplierId)) { await MessageService.Warning("请选择供货商"); return; }
        if (string.IsNullOrWhiteSpace(EditForm.GoodCode)) { await MessageService.Warning("请选择商品"); return; }
        if (EditForm.AgreedPrice <= 0) { await MessageService.Warning("请输入有效的协议单价"); return; }
        // The comparison is strict, so an end date equal to the start date is rejected.
        if (EditForm.EndDate <= EditForm.StartDate) { await MessageService.Warning("结束日期必须晚于开始日期"); return; }

        Saving = true;
        try
        {
            // The same Save call serves both add and edit; here IsEditMode only chooses the
            // success text.
            await Task.Run(() => AgreementDal.Save(EditForm));
            await MessageService.Success(IsEditMode ? "协议价已更新" : "协议价已创建");
            // The modal closes only after a successful save, so on failure it stays open with the
            // entered values.
            ModalVisible = false;
            await LoadData();
        }
        catch (Exception ex)
        {
            await MessageService.Error("保存失败: " + ex.Message);
        }
        finally
        {
            Saving = false;
        }
    }

    private async Task OnActivateClick(PurchaseAgreementEntity item)
    {
        try
        {
            await Task.Run(() => AgreementDal.Activate(CurrentUser.TenantId, new List<Guid> { item.Id }));
            await MessageService.Success("协议已激活");
            await LoadData();
        }
        catch (Exception ex)
        {
            await MessageService.Error("激活失败: " + ex.Message);
        }
    }

    private async Task OnTerminateClick(PurchaseAgreementEntity item)
    {
        // Any result other than OK, including Cancel, returns without calling Terminate.
        if (await ConfirmService.Show("确认终止此协议价？终止后将不再在采购下单时比对。", "终止确认",
            AntDesign.ConfirmButtons.OKCancel, AntDesign.ConfirmIcon.Warning) != AntDesign.ConfirmResult.OK)
            return;
        try
        {
            await Task.Run(() => AgreementDal.Terminate(CurrentUser.TenantId, new List<Guid> { item.Id }));
            await MessageService.Success("协议已终止");
            await LoadData();
        }
        catch (Exception ex)
        {
            await MessageService.Error("终止失败: " + ex.Message);
        }
    }

    private async Task OnDeleteClick(PurchaseAgreementEntity item)
    {
        var label = string.IsNullOrWhiteSpace(item.ContractNo) ? "此协议价" : $"协议价「{item.ContractNo}」";
        if (!await MessageService.ConfirmDeleteAsync($"确认删除{label}？", "确认删除"))
            return;

        try
        {
            // Delete returns a row count, and zero is reported with the draft-only warning instead
            // of an error.
            int rows = await Task.Run(() => AgreementDal.Delete(CurrentUser.TenantId, item.Id));
            if (rows > 0)
            {
                await MessageService.Success("协议已删除");
                await LoadData();
            }
            else
                await MessageService.Warning("仅草稿状态的协议可删除");
        }
        catch (Exception ex)
        {
            await MessageService.Error("删除失败: " + ex.Message);
        }
    }

    // ===== 弹窗内选择回调 =====
    private void OnEditSupplierSelected(SupplierDto supplier)
    {
        // A null selection leaves the form unchanged.
        if (supplier != null)
        {
            // The id is stored as a string, and that string is what the SupplierId check in
            // OnSaveClick tests.
            EditForm.SupplierId = supplier.Id.ToString();
            EditForm.SupplierName = supplier.SupplierName;
        }
    }

    private void OnEditGoodsSelected(GoodsBaseinfoDto goods)
    {
        if (goods != null)
        {
            EditForm.GoodCode = goods.GoodCode;
            EditForm.GoodName = goods.GoodName;
            // Missing spec, factory or unit values become empty strings, not null.
            EditForm.Spec = goods.Spec ?? "";
            EditForm.Manufacturer = goods.Factory ?? "";
            EditForm.Unit = goods.Unit ?? "";
        }
    }
}
