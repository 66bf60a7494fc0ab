/*
 * Runs the create, edit and read-only view page for a goods-receipt acceptance document. On start
 * it reads the `readonly` and `from` query values, loads four tenant dictionaries, and then either
 * loads the existing order or builds a new main record stamped with the current user. Detail rows
 * come from the goods drawer one good at a time, or from extracting a chosen purchase order, which
 * replaces existing rows after confirmation. `OrdList` and `AddedGoodCodes` are changed together,
 * and `OrdMain.TotalAmt` is recomputed after each change. `BuildSaveParam` wraps `OrdMain` and
 * `OrdList` as they stand, so the row fields stamped by `PrepareSaveDataAsync` only reach it if
 * that method runs first.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>
/// 收货验收单详情/编辑页面
/// </summary>
public partial class PurchaseReceiveEdit
{
    [Parameter]
    public string? OrderNo { get; set; }

    /// <summary>
    /// A non-empty route order number chooses loading over creating, and it also excludes this
    /// order from the trace-code duplicate check.
    /// </summary>
    private bool IsEdit => !string.IsNullOrEmpty(OrderNo);

    /// <summary>
    /// Sums each row's stored `TotalAmt`, so rows of 10 and 5.5 give 15.5. The result is only
    /// current if row amounts were recalculated first.
    /// </summary>
    private decimal TotalAmount => OrdList.Sum(d => d.TotalAmt);

    /// <summary>
    /// The list is rebuilt on each read. Arrived total sums `RecvQuantity`, while the qualified
    /// total sums the accepted `Quantity`.
    /// </summary>
    private List<OrderSummaryCard.KpiItem> SummaryKpis =>
    [
        new() { Label = "商品种类", Value = OrdList.Count.ToString() },
        new() { Label = "到货总量", Value = OrdList.Sum(d => d.RecvQuantity).ToString() },
        new() { Label = "合格总量", Value = OrdList.Sum(d => d.Quantity).ToString() },
    ];

    private string GetPageTitle()
    {
        // Read-only mode wins over both edit and new titles.
        if (IsReadonly) return "收货验收单详情";
        if (!IsEdit) return "新增收货验收单";
        return "编辑收货验收单";
    }

    private void OnSupplierSelected(SupplierDto supplier)
    {

        // A default `DateTime` means no expiry was recorded, so no check is made.
        if (supplier.LicenseExpiryDate != default)
        {
            // Whole days from today to expiry: expiry today gives 0 and a warning, yesterday gives
            // -1 and an error. Both are only messages, and the supplier still stays selected.
            int remainDays = (supplier.LicenseExpiryDate - DateTime.Today).Days;
            if (remainDays < 0)
            {
                MessageService.Error($"供货商【{supplier.SupplierName}】的经营许可证已过期（{supplier.LicenseExpiryDate:yyyy-MM-dd}），GSP规定不得向资质过期供应商采购！");
            }
            else if (remainDays <= 30)
            {
                MessageService.Warning($"供货商【{supplier.SupplierName}】的经营许可证将于 {supplier.LicenseExpiryDate:yyyy-MM-dd} 到期（剩余{remainDays}天），请提醒供货商及时续证。");
            }
        }
    }

    private void CalcDetailAmount(TakeoverListDto d)
    {
        // The row amount uses the accepted `Quantity`, not the arrived quantity: 3 × 12.5 = 37.5.
        // The header total then follows.
        d.TotalAmt = d.Quantity * d.Price;
        OrdMain.TotalAmt = TotalAmount;
        StateHasChanged();
    }

    private async Task OnOpenGoodsDrawerClick()
    {
        if (UcGoodsDrawerSelect != null)
            await UcGoodsDrawerSelect.OpenAsync(null);
    }

    private async Task OnRemoveDetailClick(TakeoverListDto item)
    {
        // The prompt falls back to the good code when the name is null. Cancelling leaves every
        // list untouched.
        if (!await MessageService.ConfirmDeleteAsync($"确定删除「{item.GoodName ?? item.GoodCode}」？", "确认删除")) return;
        OrdList.Remove(item);
        // Dropping the code keeps the tracking set in step with the rows, so the same good can be
        // added again later.
        AddedGoodCodes.Remove(item.GoodCode);
        OrdMain.TotalAmt = TotalAmount;
        StateHasChanged();
    }

    protected override async Task OnInitializedAsync()
    {
        // Query values are parsed before binding so the read-only flag and source purchase order
        // are known when the data loads.
        ParseQueryParams();
        await BindingDataSource();
    }

    private void ParseQueryParams()
    {
        var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        var queryParams = QueryHelpers.ParseQuery(uri.Query);

        // Only the exact value "1" turns read-only on. Any other value leaves the flag as it was.
        if (queryParams.TryGetValue("readonly", out var readonlyVal) && readonlyVal == "1")
        {
            IsReadonly = true;
        }

        if (queryParams.TryGetValue("from", out var fromVal))
        {
            // The source order number is only acted on when a new document is being created.
            vFromPurchaseOrderNo = fromVal;
        }
    }

    private async Task BindingDataSource()
    {
        try
        {

            // Dictionaries load first so `ApplyDictDefaults` has values during an automatic
            // extraction.
            await LoadDictionaries();

            if (IsEdit)
            {
                await LoadOrder();
            }
            else
            {

                // Purchaser, receiver and auditor all default to the current user, and
                // `vOrderTime` mirrors the order time for the picker.
                OrdMain = await ModelCreator.CreateOrderMainAsync<TakeoverMainDto>(OrderType.TakeoverOrder);
                OrdMain.OrderTime = DateTime.Now;
                OrdMain.PurchaserId = CurrentUser.Id.ToString();
                OrdMain.TakeoverId = CurrentUser.Id.ToString();
                OrdMain.AuditorId = CurrentUser.Id.ToString();
                vOrderTime = OrdMain.OrderTime;

                // 若从采购订单跳转过来，自动提取商品明细
                if (!string.IsNullOrEmpty(vFromPurchaseOrderNo))
                {
                    await AutoExtractFromPurchase(vFromPurchaseOrderNo);
                }
            }
            // The remark field is shown only when the loaded or new record already has text.
            ShowRemark = !string.IsNullOrWhiteSpace(OrdMain.Remark);
        }
        catch (Exception ex)
        {
            // Any failure in dictionaries, loading or extraction ends here as a message, and the
            // page keeps whatever was already set.
            await MessageService.Error("加载失败: " + ex.Message);
        }
    }

    private async Task OnSingleGoodsAdded(GoodsBaseinfoDto goods)
    {
        // A good already among the rows is ignored without any message.
        if (!OrdList.Any(d => d.GoodCode == goods.GoodCode))
        {
            var takeoverDetail = ModelCreator.Create<TakeoverListDto>();
            takeoverDetail.OrderNo = OrdMain.OrderNo;
            takeoverDetail.SupplierId = OrdMain.SupplierId;
            takeoverDetail.GoodCode = goods.GoodCode;
            // Mapster copies same-named properties first, then the lines below override them. Both
            // units come from the good's unit, and the price is the last purchase price. With both
            // quantities at 1, the amount equals that price.
            goods.Adapt(takeoverDetail);
            takeoverDetail.GoodsUnit = goods.Unit;
            takeoverDetail.TradingUnit = goods.Unit;
            takeoverDetail.Price = goods.LastBuyinPrice;
            takeoverDetail.RecvQuantity = 1;
            takeoverDetail.Quantity = 1;
            takeoverDetail.TotalAmt = goods.LastBuyinPrice;

            // Fills only the inspection fields that are still blank.
            ApplyDictDefaults(takeoverDetail);

            OrdList.Add(takeoverDetail);
            AddedGoodCodes.Add(goods.GoodCode);
            OrdMain.TotalAmt = TotalAmount;
            // `InvokeAsync` routes the re-render through the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task OnExtractFromPurchaseClick()
    {
        // The default 30-day range is set only on the first open, when no filter or result exists
        // yet. Later opens keep the previous filters.
        if (!ExtractModalVisible && vExtractStartTime == null && vExtractEndTime == null && ExtractOrderList.Count == 0)
        {
            vExtractEndTime = DateTime.Today;
            vExtractStartTime = DateTime.Today.AddDays(-30);
        }

        ExtractModalVisible = true;
        await LoadExtractOrders();
    }

    private async Task LoadExtractOrders()
    {
        try
        {
            ExtractLoading = true;
            var param = ModelCreator.Create<GetPurchaseMainParam>();
            // A blank keyword becomes null so no order-number filter is applied.
            param.OrderNo = string.IsNullOrWhiteSpace(vExtractKeyword) ? null : vExtractKeyword;
            param.StartTime = vExtractStartTime;
            // Moves the end bound to the last tick of the chosen day, so orders made at any time
            // that day are included.
            param.EndTime = vExtractEndTime?.Date.AddDays(1).AddTicks(-1);
            param.PagerInfo = new PagerInfo
            {
                PageIndex = 1,
                PageSize = 100
            };

            // The synchronous data call runs off the render thread, and only the first 100
            // matching orders are fetched.
            var data = await Task.Run(() => TradePurchaseDal.GetPurchaseInfoList(param));
            ExtractOrderList = data?.Values ?? [];
        }
        catch (Exception ex)
        {
            await MessageService.Error("加载采购订单失败: " + ex.Message);
        }
        finally
        {
            // The loading flag is cleared even when the query fails.
            ExtractLoading = false;
        }
    }

    private async Task OnResetExtractFilterClick()
    {
        vExtractKeyword = "";
        vExtractEndTime = DateTime.Today;
        vExtractStartTime = DateTime.Today.AddDays(-30);
        await LoadExtractOrders();
    }

    private async Task OnExtractOrderClick(PurchaseMainDto purchase)
    {
        try
        {
            var detailParam = ModelCreator.Create<GetPurchaseListParam>();
            detailParam.OrderNo = purchase.OrderNo;
            // A page size of 9999 fetches the order's lines in one page.
            detailParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };

            var data = await Task.Run(() => TradePurchaseDal.GetPurchaseDetailList(detailParam));
            var purchaseDetails = data?.Values ?? [];

            if (purchaseDetails.Count == 0)
            {
                await MessageService.Warning("该采购订单无商品明细");
                return;
            }

            // Asks for confirmation when rows exist or a purchase order is already linked.
            // Cancelling leaves the document unchanged.
            if (OrdList.Count > 0 || !string.IsNullOrEmpty(OrdMain.PurchaseOrderNo))
            {
                var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions
                {
                    Title = "提取确认",
                    Content = $"当前单据已有 {OrdList.Count} 条商品明细，提取新的采购订单将清空现有明细并替换为新数据。是否继续？",
                    OkText = "确定替换",
                    CancelText = "取消",
                    Centered = true
                });

                if (!confirmed) return;

                OrdList.Clear();
                AddedGoodCodes.Clear();
            }

            OrdMain.SupplierId = purchase.SupplierId;

            OrdMain.PurchaseOrderNo = purchase.OrderNo;

            // The code set also skips a good code that repeats within the purchase order, so the
            // first line for each good wins.
            foreach (var pd in purchaseDetails)
            {
                if (!AddedGoodCodes.Contains(pd.GoodCode))
                {
                    var takeoverDetail = ModelCreator.Create<TakeoverListDto>();

                    takeoverDetail.OrderNo = OrdMain.OrderNo;
                    takeoverDetail.SupplierId = purchase.SupplierId;
                    takeoverDetail.GoodCode = pd.GoodCode;

                    // Explicit assignments after the mapping take precedence. Both quantities take
                    // the purchased quantity, and the amount is copied rather than recomputed.
                    pd.Adapt(takeoverDetail); // 自动映射所有同名属性
                    takeoverDetail.TradingUnit = pd.TradingUnit;
                    takeoverDetail.Price = pd.Price;
                    takeoverDetail.RecvQuantity = pd.PurchaseQuantity;
                    takeoverDetail.Quantity = pd.PurchaseQuantity; // 收货数量与采购数量一致
                    takeoverDetail.TotalAmt = pd.TotalAmt;

                    takeoverDetail.BatchNo = pd.BatchNo;
                    takeoverDetail.MftDate = pd.MftDate;
                    takeoverDetail.UsefulDate = pd.UsefulDate;

                    // 新产品字段：补充默认字典值
                    ApplyDictDefaults(takeoverDetail);

                    OrdList.Add(takeoverDetail);
                    AddedGoodCodes.Add(pd.GoodCode);
                }
            }

            // The header total is refreshed from the new rows before the modal closes.
            OrdMain.TotalAmt = TotalAmount;
            ExtractModalVisible = false;
            await MessageService.Success($"已从采购单【{purchase.OrderNo}】提取 {purchaseDetails.Count} 条商品");
            StateHasChanged();
        }
        catch (Exception ex)
        {
            await MessageService.Error("提取失败: " + ex.Message);
        }
    }

    private void OnCreateBuyinOrderClick()
    {
        // Passes the current receipt number so the purchase-in page can start from this document.
        NavigationManager.NavigateTo("/management/purchase-in/edit?fromTakeover=" + OrdMain.OrderNo);
    }

    private async Task LoadDictionaries()
    {
        var tid = CurrentUser.TenantId;
        // A null result becomes an empty list, so the `FirstOrDefault` calls in
        // `ApplyDictDefaults` never see null.
        DictPackCase = await Task.Run(() => DatalibDal.GetDatalibByType(tid, ConstDefinition.DatalibPackCase)) ?? [];
        DictFaceCase = await Task.Run(() => DatalibDal.GetDatalibByType(tid, ConstDefinition.DatalibFaceCase)) ?? [];
        DictQltyCase = await Task.Run(() => DatalibDal.GetDatalibByType(tid, ConstDefinition.DatalibQltyCase)) ?? [];
        DictVerifyRst = await Task.Run(() => DatalibDal.GetDatalibByType(tid, ConstDefinition.DatalibVerifyRst)) ?? [];
    }

    /// <summary>
    /// For each blank field, prefers the entry flagged `IsDefault`, else the first entry. If the
    /// dictionary is empty, the field stays null.
    /// </summary>
    private void ApplyDictDefaults(TakeoverListDto detail)
    {
        if (string.IsNullOrEmpty(detail.PackCase))
            detail.PackCase = DictPackCase.FirstOrDefault(d => d.IsDefault)?.Value ?? DictPackCase.FirstOrDefault()?.Value;
        if (string.IsNullOrEmpty(detail.FaceCase))
            detail.FaceCase = DictFaceCase.FirstOrDefault(d => d.IsDefault)?.Value ?? DictFaceCase.FirstOrDefault()?.Value;
        if (string.IsNullOrEmpty(detail.QltyCase))
            detail.QltyCase = DictQltyCase.FirstOrDefault(d => d.IsDefault)?.Value ?? DictQltyCase.FirstOrDefault()?.Value;
        if (string.IsNullOrEmpty(detail.VerifyRst))
            detail.VerifyRst = DictVerifyRst.FirstOrDefault(d => d.IsDefault)?.Value ?? DictVerifyRst.FirstOrDefault()?.Value;
    }

    /// <summary>
    /// 保存前数据校验，返回错误信息（null 表示通过）
    /// </summary>
    private string? ValidateBeforeSave()
    {
        // Checks run in order — supplier, then rows, then the first row with quantity ≤ 0 — and
        // the first failure is returned.
        if (string.IsNullOrWhiteSpace(OrdMain.SupplierId))
            return "供货商不能为空！";
        if (OrdList.Count == 0)
            return "请添加收货商品明细！";
        var invalid = OrdList.FirstOrDefault(d => d.Quantity <= 0);
        if (invalid != null)
            return $"商品【{invalid.GoodName}】的收货数量必须大于0！";
        return null;
    }

    private async Task<bool> ConfirmDuplicateMonCodesAsync()
    {
        // Gathers the non-blank trace codes from every row, each code once.
        var allCodes = OrdList
            .Where(d => d?.MonCodeList != null)
            .SelectMany(d => d.MonCodeList!)
            .Where(m => m != null && !string.IsNullOrWhiteSpace(m.MonCode))
            .Select(m => m!.MonCode)
            .Distinct()
            .ToList();

        // With no codes to check, saving may proceed.
        if (allCodes.Count == 0) return true;

        List<DuplicateMonCodeDto> duplicates;
        try
        {
            var tenantId = CurrentUser.TenantId;
            // When editing, this order's own codes are excluded so they are not reported against
            // itself.
            var excludeOrderNo = IsEdit ? OrdMain.OrderNo : null;
            duplicates = await Task.Run(() => TradeMoncodeDal.GetExistingMonCodeInfos(tenantId, allCodes, excludeOrderNo))
                         ?? [];
        }
        catch (Exception ex)
        {
            await MessageService.Error("追溯码查重失败: " + ex.Message);
            // A failed lookup returns false, so the caller gets a negative answer instead of a
            // pass.
            return false;
        }

        if (duplicates.Count == 0) return true;
        // Without the modal component, duplicates are let through. Otherwise the user's choice in
        // the modal is returned.
        if (UcTraceDuplicateModal == null) return true;

        return await UcTraceDuplicateModal.OpenAsync(duplicates);
    }

    private async Task PrepareSaveDataAsync()
    {
        if (string.IsNullOrWhiteSpace(OrdMain.OrderNo))
        {
            // An order number is generated only while it is still blank, so repeated saves keep
            // the same number.
            OrdMain.OrderNo = await ModelCreator.CreateOrderNoAsync(OrderType.TakeoverOrder);
        }

        // Uses the picker's time, or now when the picker is empty.
        OrdMain.OrderTime = vOrderTime ?? DateTime.Now;
        OrdMain.TotalAmt = TotalAmount;

        foreach (var d in OrdList)
        {
            d.OrderNo = OrdMain.OrderNo;
            d.TenantId = CurrentUser.TenantId;
            d.SupplierId = OrdMain.SupplierId;
            // Each row's amount is recomputed at save in case quantity or price changed without a
            // recalculation.
            d.TotalAmt = d.Quantity * d.Price;

            if (d.MonCodeList != null)
            {
                foreach (var m in d.MonCodeList)
                {
                    // Every trace code gets a new id on each call and is tied to its row through
                    // the row id as a string.
                    m.Id = Guid.NewGuid();
                    m.OrderNo = OrdMain.OrderNo;
                    m.ListId = d.Id.ToString();
                    m.TenantId = CurrentUser.TenantId;
                }
            }
        }
    }

    private CreateTakeoverParam BuildSaveParam()
    {
        // The DTOs hold references to the live `OrdMain` and `OrdList`, so later edits to them are
        // visible through the parameter.
        var param = ModelCreator.Create<CreateTakeoverParam>();

        var takeoverInfo = ModelCreator.Create<TakeoverInfoDto>();
        takeoverInfo.Main = OrdMain;
        takeoverInfo.Details = OrdList;

        param.Info = takeoverInfo;
        return param;
    }
}
