/*
 * Code-behind for a Blazor page that lists batch-to-shelf relations and lets the user add, edit,
 * delete them or mark one as primary. BindingDataSource is the single reload path: it builds a
 * list query from the keyword, the shelf filter and the shared pager, runs the data-access call
 * off the UI thread, and replaces the table rows. Add and edit both open one modal backed by
 * EditForm, which the batch and shelf pickers fill in. Saving, deleting and setting primary each
 * call the data layer and then reload the list.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Warehouse;

public partial class BatchShelfManage
{
    [Inject] private ConfirmService ConfirmSvc { get; set; } = null!;
    [Inject] private AppMessageService MessageSvc { get; set; } = null!;
    [Inject] private ModalService ModalService { get; set; } = null!;
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private WarehouseShelfDal WarehouseShelfDal { get; set; } = null!;
    [Inject] private BatchShelfRelationDal BatchShelfDal { get; set; } = null!;
    private List<BatchShelfRelationDto> TableData = new List<BatchShelfRelationDto>();
    private List<BatchShelfRelationDto> SelectedRows = new List<BatchShelfRelationDto>();
    /// <summary>
    /// The same pager object is handed to each query and receives TotalCount back, so page index
    /// and total survive between reloads.
    /// </summary>
    private PagerInfo vPagerInfo = new PagerInfo();
    private string vKeyword = "";
    private string vFilterShelfId = "";
    private string vFilterWarehouseId = "";
    private string vFilterZoneId = "";
    private bool Loading;
    private bool Saving;
    private bool ModalVisible;
    private bool IsEditingExisting;
    private BatchShelfRelationEntity EditForm = null!;
    private string vPickedBatchId = null!;
    private string EditShelfId = "";

    /// <summary>
    /// Copies only code, name and batch number into the modal's form and leaves shelf fields alone.
    /// A null pick is ignored. EditForm must already exist, which OnAddClick or OnEditClick
    /// guarantees.
    /// </summary>
    private void OnBatchPicked(GoodsBatchDto batch)
    {
        if (batch == null) return;
        EditForm.GoodCode = batch.GoodCode;
        EditForm.GoodName = batch.GoodName;
        EditForm.BatchNo = batch.BatchNo;
    }


    protected override async Task OnInitializedAsync()
    {
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        // There is no catch here, so a failing query still propagates. The finally block only
        // makes sure the loading flag is cleared.
        Loading = true;
        try
        {
            var param = ModelCreator.Create<GetBatchShelfListParam>();
            param.Keyword     = vKeyword;
            param.ShelfId     = vFilterShelfId;
            param.PagerInfo   = vPagerInfo;

            // The synchronous data-access call runs on a pool thread, which keeps the UI
            // responsive while it works.
            var pageList = await Task.Run(() => BatchShelfDal.GetBatchShelfList(param));
            TableData              = pageList.Values;
            vPagerInfo.TotalCount  = pageList.TotalCount;
        }
        finally
        {
            Loading = false;
        }
    }

    private async Task OnSearchClick()
    {
        // Jumps back to page 1 because new criteria may produce fewer pages than the current
        // index.
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private async Task OnResetClick()
    {
        vKeyword            = "";
        vFilterShelfId      = "";
        vFilterWarehouseId  = "";
        vFilterZoneId       = "";
        vPagerInfo.PageIndex = 1;
        await BindingDataSource();
    }

    private void OnAddClick()
    {
        IsEditingExisting = false;
        // A fresh entity on every open, so values from a cancelled earlier edit do not carry over.
        EditForm     = ModelCreator.Create<BatchShelfRelationEntity>();
        EditShelfId     = "";
        vPickedBatchId  = null;
        ModalVisible    = true;
    }

    private void OnEditClick(BatchShelfRelationDto row)
    {
        IsEditingExisting = true;
        // Fields are copied into a new entity instead of binding the row, so typing in the modal
        // leaves the table row unchanged until a successful save reloads it. The row's Id travels
        // with the entity passed to SaveOrUpdate.
        EditForm = ModelCreator.Create<BatchShelfRelationEntity>();
        EditForm.Id           = row.Id;
        EditForm.GoodCode     = row.GoodCode;
        EditForm.GoodName     = row.GoodName;
        EditForm.BatchNo      = row.BatchNo;
        EditForm.ShelfId      = row.ShelfId;
        EditForm.ShelfCode    = row.ShelfCode;
        EditForm.ShelfName    = row.ShelfName;
        EditForm.ZoneId       = row.ZoneId;
        EditForm.ZoneName     = row.ZoneName;
        EditForm.WarehouseId  = row.WarehouseId;
        EditForm.WarehouseName = row.WarehouseName;
        EditForm.Quantity     = row.Quantity;
        EditForm.IsPrimary    = row.IsPrimary;
        EditShelfId           = row.ShelfId;
        ModalVisible          = true;
    }

    private void OnEditShelfSelected(WarehouseShelfDto shelf)
    {
        if (shelf != null)
        {
            // The shelf Id is turned into a string because the form stores ShelfId as text.
            // Choosing a shelf overwrites zone and warehouse too, so all location fields match
            // that shelf.
            EditForm.ShelfId      = shelf.Id.ToString();
            EditForm.ShelfCode    = shelf.ShelfCode;
            EditForm.ShelfName    = shelf.ShelfName;
            EditForm.ZoneId       = shelf.ZoneId;
            EditForm.ZoneName     = shelf.ZoneName;
            EditForm.WarehouseId  = shelf.WarehouseId;
            EditForm.WarehouseName = shelf.WarehouseName;
        }
    }

    private async Task OnSaveRelationClick()
    {
        // The checks run in order, and the first failure shows its message and stops the save.
        if (string.IsNullOrWhiteSpace(EditForm.GoodCode))
        {
            await MessageSvc.Error("请输入商品编码");
            return;
        }
        if (string.IsNullOrWhiteSpace(EditForm.BatchNo))
        {
            await MessageSvc.Error("请输入批号");
            return;
        }
        if (string.IsNullOrEmpty(EditForm.ShelfId))
        {
            await MessageSvc.Error("请选择货位");
            return;
        }

        Saving = true;
        try
        {
            await Task.Run(() => BatchShelfDal.SaveOrUpdate(EditForm));
            await MessageSvc.Success("保存成功");
            // The modal closes only after a successful save. On an exception it stays open with
            // the user's input intact.
            ModalVisible = false;
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await MessageSvc.Error("保存失败: " + ex.Message);
        }
        finally
        {
            Saving = false;
        }
    }

    private async Task OnDeleteClick(BatchShelfRelationDto row)
    {
        // If the user cancels the confirmation, nothing is sent.
        if (!await MessageSvc.ConfirmDeleteAsync($"确定删除「{row.GoodName}（批号 {row.BatchNo}）」的货位关系？", "确认删除"))
            return;

        try
        {
            var param = ModelCreator.Create<BaseGetParam>();
            await Task.Run(() => BatchShelfDal.Delete(param, row.Id));
            await MessageSvc.Success("删除成功");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await MessageSvc.Error("删除失败: " + ex.Message);
        }
    }

    private async Task OnSetPrimaryClick(BatchShelfRelationDto row)
    {
        try
        {
            var param = ModelCreator.Create<BaseGetParam>();
            // Passes the row's good code and batch number together with its Id, then reloads so
            // the table shows the new primary flag.
            await Task.Run(() => BatchShelfDal.SetPrimary(param, row.GoodCode, row.BatchNo, row.Id));
            await MessageSvc.Success("已设为主货位");
            await BindingDataSource();
        }
        catch (Exception ex)
        {
            await MessageSvc.Error("操作失败: " + ex.Message);
        }
    }
}
