/*
 * This Blazor page creates, views, edits, copies and audits one purchase order. It holds the order
 * header in OrdMain, the detail rows in OrdList, and the row goods codes in AddedGoodCodes. On
 * start it reads the query string, then fills these from a copied order, an existing order or a
 * fresh header. Rows come from the goods drawer, an Excel import or a copy, and each path
 * recalculates OrdMain.TotalAmt. Saving runs ValidateBeforeSave (which includes the
 * settings-driven GSP checks), then PrepareSaveData and BuildSaveParam, then the DAL save.
 * Auditing does the same save and then calls AuditPurchase.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using AntDesign;
using BootstrapBlazor.Components;
using Microsoft.Extensions.DependencyInjection;
using Jalvanor.Erp.Windows.Service.Shared.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

[Route("/management/purchase/edit")]
[Route("/management/purchase/edit/{OrderNo}")]
public partial class PurchaseEdit : ComponentBase
{
    #region 依赖注入
    [Inject]
    private ICurrentUser CurrentUser { get; set; } = default!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject]
    private ISystemContext SystemContext { get; set; } = default!;
    [Inject]
    private SupplierDal SupplierDal { get; set; } = default!;
    [Inject]
    private PurchaseAgreementDal PurchaseAgreementDal { get; set; } = default!;
    [Inject]
    private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; } = default!;

    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = default!;
    [Inject]
    private AntDesign.ModalService ModalService { get; set; } = default!;
    [Inject]
    private TradePurchaseDal TradePurchaseDal { get; set; } = default!;
    [Inject]
    private AppMessageService MessageService { get; set; } = default!;
    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;
    #endregion

    /// <summary>
    /// Header and detail rows that the page binds to. The load paths replace OrdMain wholesale, and
    /// LoadOrder also replaces OrdList.
    /// </summary>
    private PurchaseMainDto OrdMain = new();
    private List<PurchaseListDto> OrdList = new();

    /// <summary>
    /// IsReadonly is set only by the query string "readonly=1". Saving is raised and cleared around
    /// each save or audit action.
    /// </summary>
    bool IsReadonly = false;
    bool Saving = false;
    bool ShowRemark = false;

    /// <summary>
    /// Set by the second route. When it is present the page treats the order as an edit, unless a
    /// copy query is also given, because copy takes precedence in BindingDataSource.
    /// </summary>
    [Parameter] public string? OrderNo { get; set; }
    private bool IsEdit => !string.IsNullOrEmpty(OrderNo);

    /// <summary>
    /// Holds the goods codes already in OrdList. Import and copy add to it. Removal and LoadOrder
    /// keep it aligned with the list, so a removed good can be added again.
    /// </summary>
    private HashSet<string> AddedGoodCodes = new();
    /// <summary>
    /// Formats to two decimals, e.g. 12.5 becomes "12.50".
    /// </summary>
    Func<decimal, string> FormatPrice = val => val.ToString("F2");

    /// <summary>
    /// Order time edited apart from OrdMain and written back by PrepareSaveData, which falls back
    /// to DateTime.Now when it is null.
    /// </summary>
    DateTime? vOrderTime = null;

    /// <summary>
    /// Recomputed on every read from each row's stored TotalAmt, not from price times quantity, so
    /// row totals must be kept current. Rows of 10×2.5 and 5×12.5 give 25 + 62.5 = 87.5.
    /// </summary>
    private decimal TotalAmount => OrdList.Sum(d => d.TotalAmt);
    /// <summary>
    /// Rebuilt on each access: the number of detail rows and the summed purchase quantity.
    /// </summary>
    private List<OrderSummaryCard.KpiItem> SummaryKpis => new()
    {
        new OrderSummaryCard.KpiItem { Label = "商品种类", Value = OrdList.Count.ToString() },
        new OrderSummaryCard.KpiItem { Label = "采购总量", Value = OrdList.Sum(d => d.PurchaseQuantity).ToString() }
    };

    /// <summary>
    /// Readonly wins over edit and new, so an existing order opened with readonly=1 gets the
    /// details title.
    /// </summary>
    private string GetPageTitle()
    {
        if (IsReadonly) return "采购订单详情";
        if (!IsEdit) return "新增采购订单";
        return "编辑采购订单";
    }

    /// <summary>
    /// Only informs the user; it does not block selection. A default (unset) expiry date skips the
    /// check. TimeSpan.Days truncates, so an expiry of today gives 0 and a warning, while yesterday
    /// gives -1 and the error. Save-time validation covers more certificates than this.
    /// </summary>
    private void OnSupplierSelected(SupplierDto supplier)
    {
        if (supplier.LicenseExpiryDate != default)
        {
            var daysLeft = (supplier.LicenseExpiryDate - DateTime.Today).Days;
            if (daysLeft < 0)
            {
                MessageService.Error($"供货商【{supplier.SupplierName}】的经营许可证已过期（{supplier.LicenseExpiryDate:yyyy-MM-dd}），GSP规定不得向资质过期供应商采购！");
            }
            else if (daysLeft <= 30)
            {
                MessageService.Warning($"供货商【{supplier.SupplierName}】的经营许可证将于 {supplier.LicenseExpiryDate:yyyy-MM-dd} 到期（剩余{daysLeft}天），请提醒供货商及时续证。");
            }
        }
    }

    private void OnCreateReceiveOrder()
    {
        // Opens the receiving-order editor with this order number in the "from" query; no forced
        // reload, no history replace.
        NavigationManager.NavigateTo($"/management/purchase-receive/edit?from={OrdMain.OrderNo}", false, false);
    }

    private void OnCreateBuyinOrder()
    {
        // Opens the purchase-in editor the same way, seeded with this order number.
        NavigationManager.NavigateTo($"/management/purchase-in/edit?from={OrdMain.OrderNo}", false, false);
    }

    /// <summary>
    /// Row edit handler. It recomputes the row total and then the header total. For example,
    /// quantity 3 at price 4.20 gives 12.60, which then feeds TotalAmount.
    /// </summary>
    private void CalcDetailAmount(PurchaseListDto d)
    {
        d.TotalAmt = d.PurchaseQuantity * d.Price;
        OrdMain.TotalAmt = TotalAmount;
        StateHasChanged();
    }

    /// <summary>
    /// Component reference filled in at render time, so it can be null before the first render;
    /// callers guard for that.
    /// </summary>
    private GoodsDrawerSelect? UcGoodsDrawerSelect;

    private async Task OnOpenGoodsDrawerClick()
    {
        if (UcGoodsDrawerSelect != null)
        {
            await UcGoodsDrawerSelect.OpenAsync(null);
        }
    }

    /// <summary>
    /// Asks for confirmation, then drops the row from both the list and the code set and refreshes
    /// the header total.
    /// </summary>
    private async Task OnRemoveDetailClick(PurchaseListDto item)
    {
        var confirmed = await MessageService.ConfirmDeleteAsync($"确定删除「{item.GoodName ?? item.GoodCode}」？", "确认删除");
        if (!confirmed) return;

        OrdList.Remove(item);
        AddedGoodCodes.Remove(item.GoodCode);
        OrdMain.TotalAmt = TotalAmount;
        StateHasChanged();
    }

    /// <summary>
    /// Excel import. It reads the first worksheet: column A is the goods code, B the quantity and C
    /// an optional price. It skips the first used row as a header, matching the template. Each
    /// row's goods lookup and agreement-price lookup hit the DALs one row at a time.
    /// </summary>
    private async Task OnExcelImportClick(InputFileChangeEventArgs e)
    {
        try
        {
            var file = e.File;
            if (file == null || file.Size == 0) return;
            // Rejects oversize files early with a message. The same 5 MB limit is also passed to
            // OpenReadStream as its maximum.
            if (file.Size > 5 * 1024 * 1024)
            {
                await MessageService.Warning("文件大小不能超过5MB");
                return;
            }
            using var stream = file.OpenReadStream(maxAllowedSize: 5 * 1024 * 1024);
            // The upload is copied into memory and rewound to position 0, because CopyToAsync
            // leaves the stream at its end and the workbook must read from the start.
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            ms.Position = 0;

            using var wb = new XLWorkbook(ms);
            var ws = wb.Worksheet(1);
            // RowsUsed leaves out blank rows, so Skip(1) drops whichever used row comes first and
            // treats it as the header.
            var rows = ws.RowsUsed().Skip(1).ToList();

            if (rows.Count == 0)
            {
                await MessageService.Warning("Excel文件中没有数据行");
                return;
            }

            // Rows with a blank code fall into neither counter. Rows with a known duplicate or an
            // unknown code count as skipped.
            int addedCount = 0;
            int skippedCount = 0;
            string tenantId = CurrentUser.TenantId;

            foreach (var row in rows)
            {
                // Codes are trimmed before lookup and dedupe, so " YP0001 " matches "YP0001".
                var goodCode = row.Cell(1).GetString()?.Trim();
                if (string.IsNullOrWhiteSpace(goodCode)) continue;

                // 已存在的商品跳过
                if (AddedGoodCodes.Contains(goodCode))
                {
                    // Each accepted code is added to AddedGoodCodes as the loop goes. A code
                    // repeated further down the same sheet therefore lands here instead of making
                    // a second row.
                    skippedCount++;
                    continue;
                }

                // 查询商品信息
                var goodsInfo = await Task.Run(() =>
                {
                    // Runs the goods query on the thread pool with a one-row page filtered by
                    // code, and takes the first result or null.
                    var goodsParam = ModelCreator.Create<GetGoodsBaseinfoListParam>();
                    goodsParam.GoodCode = goodCode;
                    goodsParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 1 };
                    var pageList = GoodsBaseinfoDal.GetGoodsBaseinfoListNoImage(goodsParam);
                    return pageList?.Values?.FirstOrDefault();
                });

                if (goodsInfo == null)
                {
                    // A code that returns no goods record is counted as skipped, not reported as
                    // an error.
                    skippedCount++;
                    continue;
                }

                // Price precedence is: last buy-in price, then the active agreement price when a
                // supplier is chosen, then a positive Excel price. With 8.00, 7.50 and 7.00 the
                // result is 7.00. A blank or zero C cell gives 7.50.
                int qty = 1;
                decimal unitPrice = goodsInfo.LastBuyinPrice;

                // 优先使用本企业协议价
                if (!string.IsNullOrWhiteSpace(OrdMain.SupplierId))
                {
                    // Looked up by tenant, supplier and code. If the import runs before a supplier
                    // is chosen, the last buy-in price stays.
                    var agreedPrice = PurchaseAgreementDal.GetActiveAgreedPrice(tenantId, OrdMain.SupplierId, goodCode);
                    if (agreedPrice.HasValue) unitPrice = agreedPrice.Value;
                }

                // 尝试读取数量
                try
                {
                    // Quantities are floored at 1: a 0 or -3 in column B becomes 1. An unreadable
                    // cell throws, the exception is swallowed, and the default of 1 stays.
                    qty = Math.Max(1, row.Cell(2).GetValue<int>());
                }
                catch { }

                // 尝试读取单价（如果Excel带了单价则覆盖）
                try
                {
                    // Whether reading an empty or non-numeric C cell throws or yields zero, the
                    // price chosen above stands.
                    var excelPrice = row.Cell(3).GetValue<decimal>();
                    if (excelPrice > 0) unitPrice = excelPrice;
                }
                catch { }

                // Built the same way as a drawer-added row, with TradingUnit copied from Unit.
                // OrderNo and SupplierId come from the header as it is now, and PrepareSaveData
                // stamps them again at save time.
                var detail = ModelCreator.Create<PurchaseListDto>();
                detail.OrderNo = OrdMain.OrderNo;
                detail.SupplierId = OrdMain.SupplierId;
                detail.GoodCode = goodsInfo.GoodCode;
                detail.GoodName = goodsInfo.GoodName;
                detail.Spec = goodsInfo.Spec;
                detail.PackageSpec = goodsInfo.PackageSpec;
                detail.Factory = goodsInfo.Factory;
                detail.Unit = goodsInfo.Unit;
                detail.GoodType = goodsInfo.GoodType;
                detail.DrugType = goodsInfo.DrugType;
                detail.TradingUnit = goodsInfo.Unit;
                detail.IsFirstApvRegistered = goodsInfo.IsFirstApvRegistered;
                detail.BusinessScope = goodsInfo.BusinessScope;
                detail.Price = unitPrice;
                detail.PurchaseQuantity = qty;
                detail.TotalAmt = qty * unitPrice;
                OrdList.Add(detail);
                AddedGoodCodes.Add(goodsInfo.GoodCode);
                addedCount++;
            }

            // The header total is updated once after the loop. Rows added before an exception stay
            // in OrdList, and the catch below only reports the failure.
            OrdMain.TotalAmt = TotalAmount;
            await InvokeAsync(StateHasChanged);
            await MessageService.Success($"导入完成：成功 {addedCount} 条，跳过 {skippedCount} 条");
        }
        catch (Exception ex)
        {
            await MessageService.Error($"导入失败: {ex.Message}");
        }
    }

    private async Task OnDownloadTemplateClick()
    {
        try
        {
            // Builds the import template with the column order the importer reads. The header row
            // is bold with a light-blue fill, and rows 2–3 are gray sample rows.
            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add("采购导入模板");

            ws.Cell(1, 1).Value = "商品编码";
            ws.Cell(1, 2).Value = "采购数量";
            ws.Cell(1, 3).Value = "单价(可选)";
            ws.Column(1).Width = 20;
            ws.Column(2).Width = 12;
            ws.Column(3).Width = 15;
            ws.Row(1).Style.Font.Bold = true;
            ws.Row(1).Style.Fill.BackgroundColor = XLColor.LightBlue;

            ws.Cell(2, 1).Value = "YP0001";
            ws.Cell(2, 2).Value = 10;
            ws.Cell(2, 3).Value = "";
            ws.Cell(3, 1).Value = "YP0002";
            ws.Cell(3, 2).Value = 5;
            ws.Cell(3, 3).Value = 12.5;
            ws.Range("A2:C3").Style.Font.FontColor = XLColor.Gray;

            using var ms = new System.IO.MemoryStream();
            wb.SaveAs(ms);
            // The workbook goes to the browser as a base64 data URI on a temporary anchor. The
            // anchor is clicked by script run through eval, which triggers the download.
            var base64 = Convert.ToBase64String(ms.ToArray());
            await JSRuntime.InvokeVoidAsync("eval", $"(function(){{var a=document.createElement('a');a.href='data:application/vnd.openxmlformats-officedocument.spreadsheetml.sheet;base64,{base64}';a.download='采购导入模板.xlsx';a.click();}})()");
        }
        catch (Exception ex)
        {
            await MessageService.Error($"模板下载失败: {ex.Message}");
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Order matters: query parsing sets IsReadonly and vCopyFromOrderNo, and BindingDataSource
        // reads them.
        ParseQueryParams();
        await BindingDataSource();
    }

    private void ParseQueryParams()
    {
        var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
        // "readonly" counts only when it equals exactly "1". Any "copy" value is kept as given,
        // including an empty one, which the null-or-empty check later ignores.
        var queryParams = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);
        if (queryParams.TryGetValue("readonly", out var ro) && ro == "1")
        {
            IsReadonly = true;
        }
        if (queryParams.TryGetValue("copy", out var cpFrom))
        {
            vCopyFromOrderNo = cpFrom;
        }
    }

    /// <summary>
    /// Source order number from the "copy" query. When it is set, it overrides the route OrderNo
    /// during loading.
    /// </summary>
    private string? vCopyFromOrderNo;

    /// <summary>
    /// Chooses copy, then edit, then new. A new order gets a header from CreateOrderMainAsync for
    /// the PO type, with the current user as purchaser. The remark panel opens when the loaded
    /// header already has a remark. Failures are shown, not rethrown.
    /// </summary>
    private async Task BindingDataSource()
    {
        try
        {
            if (!string.IsNullOrEmpty(vCopyFromOrderNo))
            {
                await LoadOrderForCopy(vCopyFromOrderNo);
            }
            else if (IsEdit)
            {
                await LoadOrder();
            }
            else
            {
                OrdMain = await ModelCreator.CreateOrderMainAsync<PurchaseMainDto>(OrderType.PO);
                OrdMain.PurchaserId = CurrentUser.Id.ToString();
                vOrderTime = OrdMain.OrderTime;
            }
            ShowRemark = !string.IsNullOrWhiteSpace(OrdMain.Remark);
        }
        catch (Exception ex)
        {
            await MessageService.Error("加载失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Loads the header by OrderNo and takes the first match. If none is found, it uses an empty
    /// header instead of failing. It then loads the details as one page of up to 9999 rows and
    /// rebuilds AddedGoodCodes, leaving out empty codes.
    /// </summary>
    private async Task LoadOrder()
    {
        try
        {
            var mainParam = ModelCreator.Create<GetPurchaseMainParam>();
            mainParam.OrderNo = OrderNo;
            mainParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };

            var orderPageList = await Task.Run(() => TradePurchaseDal.GetPurchaseMainList(mainParam));
            OrdMain = orderPageList?.Values?.FirstOrDefault() ?? ModelCreator.Create<PurchaseMainDto>();
            vOrderTime = OrdMain.OrderTime;

            var detailParam = ModelCreator.Create<GetPurchaseListParam>();
            detailParam.OrderNo = OrderNo;
            detailParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };

            var detailPageList = await Task.Run(() => TradePurchaseDal.GetPurchaseDetailList(detailParam));
            OrdList = detailPageList?.Values ?? new List<PurchaseListDto>();

            AddedGoodCodes = new HashSet<string>(OrdList.Select(d => d.GoodCode).Where(c => !string.IsNullOrEmpty(c)));
        }
        catch (Exception ex)
        {
            await MessageService.Error("加载订单失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Builds a new order from an existing one. A missing source throws into the catch below, so
    /// only an error shows and the page state stays as it was. The new header comes from
    /// CreateOrderMainAsync and takes the source's supplier and remark; the current user becomes
    /// the purchaser.
    /// </summary>
    private async Task LoadOrderForCopy(string sourceOrderNo)
    {
        try
        {
            var mainParam = ModelCreator.Create<GetPurchaseMainParam>();
            mainParam.OrderNo = sourceOrderNo;
            mainParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };

            var orderPageList = await Task.Run(() => TradePurchaseDal.GetPurchaseMainList(mainParam));
            var sourceOrder = orderPageList?.Values?.FirstOrDefault();
            if (sourceOrder == null)
            {
                throw new Exception($"源采购单 {sourceOrderNo} 不存在");
            }

            var detailParam = ModelCreator.Create<GetPurchaseListParam>();
            detailParam.OrderNo = sourceOrderNo;
            detailParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };

            var detailPageList = await Task.Run(() => TradePurchaseDal.GetPurchaseDetailList(detailParam));
            var sourceDetails = detailPageList?.Values ?? new List<PurchaseListDto>();

            OrdMain = await ModelCreator.CreateOrderMainAsync<PurchaseMainDto>(OrderType.PO);
            OrdMain.SupplierId = sourceOrder.SupplierId;
            OrdMain.SupplierName = sourceOrder.SupplierName;
            OrdMain.PurchaserId = CurrentUser.Id.ToString();
            OrdMain.Remark = sourceOrder.Remark;
            vOrderTime = OrdMain.OrderTime;

            foreach (var srcDetail in sourceDetails)
            {
                // Copied rows take the new order number and the source's price, quantity and total
                // unchanged. No agreement price is looked up again.
                var detail = ModelCreator.Create<PurchaseListDto>();
                detail.OrderNo = OrdMain.OrderNo;
                detail.SupplierId = OrdMain.SupplierId;
                detail.GoodCode = srcDetail.GoodCode;
                detail.GoodName = srcDetail.GoodName;
                detail.Spec = srcDetail.Spec;
                detail.PackageSpec = srcDetail.PackageSpec;
                detail.Factory = srcDetail.Factory;
                detail.Unit = srcDetail.Unit;
                detail.GoodType = srcDetail.GoodType;
                detail.DrugType = srcDetail.DrugType;
                detail.TradingUnit = srcDetail.TradingUnit;
                detail.IsFirstApvRegistered = srcDetail.IsFirstApvRegistered;
                detail.BusinessScope = srcDetail.BusinessScope;
                detail.Price = srcDetail.Price;
                detail.PurchaseQuantity = srcDetail.PurchaseQuantity;
                detail.TotalAmt = srcDetail.TotalAmt;
                OrdList.Add(detail);
                // HashSet.Add ignores repeats, so duplicate source codes leave one entry here even
                // though every row is added to OrdList.
                AddedGoodCodes.Add(srcDetail.GoodCode);
            }
            OrdMain.TotalAmt = TotalAmount;
        }
        catch (Exception ex)
        {
            await MessageService.Error("加载订单失败: " + ex.Message);
        }
    }

    /// <summary>
    /// Drawer callback for one good. Duplicates are checked against OrdList itself. A new row
    /// starts at quantity 1 and the last buy-in price, so its total equals its price, with no
    /// agreement-price lookup.
    /// </summary>
    private async Task OnSingleGoodsAdded(GoodsBaseinfoDto goods)
    {
        if (OrdList.Any(d => d.GoodCode == goods.GoodCode)) return;

        var detail = ModelCreator.Create<PurchaseListDto>();
        detail.OrderNo = OrdMain.OrderNo;
        detail.SupplierId = OrdMain.SupplierId;
        detail.GoodCode = goods.GoodCode;
        detail.GoodName = goods.GoodName;
        detail.Spec = goods.Spec;
        detail.PackageSpec = goods.PackageSpec;
        detail.Factory = goods.Factory;
        detail.Unit = goods.Unit;
        detail.GoodType = goods.GoodType;
        detail.DrugType = goods.DrugType;
        detail.TradingUnit = goods.Unit;
        detail.IsFirstApvRegistered = goods.IsFirstApvRegistered;
        detail.BusinessScope = goods.BusinessScope;
        detail.Price = goods.LastBuyinPrice;
        detail.PurchaseQuantity = 1;
        detail.TotalAmt = goods.LastBuyinPrice;
        OrdList.Add(detail);
        AddedGoodCodes.Add(goods.GoodCode);
        OrdMain.TotalAmt = TotalAmount;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Returns the first error text, or null when valid. Cheap local checks (supplier, any rows,
    /// positive quantities) run before the GSP check, which queries the supplier.
    /// </summary>
    private async Task<string?> ValidateBeforeSave()
    {
        if (string.IsNullOrWhiteSpace(OrdMain.SupplierId))
            return "供货商不能为空！";
        if (OrdList.Count == 0)
            return "无效的采购列表！";

        var invalidDetail = OrdList.FirstOrDefault(d => d.PurchaseQuantity <= 0);
        if (invalidDetail != null)
            return $"商品【{invalidDetail.GoodName}】的采购数量必须大于0！";

        var gspError = await ValidateSupplierGspAsync();
        if (gspError != null)
            return gspError;

        return null;
    }

    /// <summary>
    /// When the setting is missing or reading it throws, the approval check defaults on.
    /// </summary>
    private bool GetIsCtrlApv()
    {
        try
        {
            return SystemContext?.Settings?.IsCtrlApv ?? true;
        }
        catch { return true; }
    }

    /// <summary>
    /// The scope check defaults off when the setting is unavailable.
    /// </summary>
    private bool GetIsControlScope()
    {
        try
        {
            return SystemContext?.Settings?.IsControlScope ?? false;
        }
        catch { return false; }
    }

    /// <summary>
    /// The certificate check also defaults off when the setting is unavailable.
    /// </summary>
    private bool GetControlSupplier()
    {
        try
        {
            return SystemContext?.Settings?.ControlSupplier ?? false;
        }
        catch { return false; }
    }

    /// <summary>
    /// Runs only the checks enabled in settings. It passes (returns null) when none is enabled,
    /// when SupplierId is not a GUID, or when the supplier is not found. Otherwise the first
    /// failing check returns its message.
    /// </summary>
    private async Task<string?> ValidateSupplierGspAsync()
    {
        var ctrlApv = GetIsCtrlApv();
        var ctrlScope = GetIsControlScope();
        var ctrlSupplier = GetControlSupplier();

        if (!ctrlApv && !ctrlScope && !ctrlSupplier)
            return null;

        if (!Guid.TryParse(OrdMain.SupplierId, out Guid supplierId))
            return null;

        var supplierInfo = await Task.Run(() => SupplierDal.GetSupplierById(supplierId));
        if (supplierInfo == null) return null;

        // 1. 供应商首营
        if (ctrlApv)
        {
            if (!supplierInfo.IsFirstApv)
            {
                return $"供应商【{supplierInfo.SupplierName}】未完成首营审批，不能采购！";
            }
            // Also requires each row's goods to be first-approval registered. At most three names
            // are listed; with 5 such rows the message names three and states 5.
            var unapvGoods = OrdList.Where(d => !d.IsFirstApvRegistered).ToList();
            if (unapvGoods.Count > 0)
            {
                var names = string.Join("、", unapvGoods.Take(3).Select(d => string.IsNullOrWhiteSpace(d.GoodName) ? d.GoodCode : d.GoodName));
                return unapvGoods.Count > 3
                    ? $"商品【{names}】等{unapvGoods.Count}个商品未完成首营登记，不能采购！"
                    : $"商品【{names}】未完成首营登记，不能采购！";
            }
        }

        // 2. 经营范围
        if (ctrlScope)
        {
            // Gathers the supplier's non-blank scope texts. If there are none, the scope check is
            // skipped entirely.
            var supplierScopes = new List<string>
            {
                supplierInfo.BusinessScope,
                supplierInfo.CompanyBusinessScope,
                supplierInfo.BusinessScopeOther
            }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();

            if (supplierScopes.Count > 0)
            {
                // The match is a substring test against the joined text. A goods scope passes if
                // it appears anywhere in it, and rows with a blank scope always pass.
                string scopeText = string.Join("、", supplierScopes);
                foreach (var d in OrdList)
                {
                    var gs = d.BusinessScope?.Trim();
                    if (!string.IsNullOrWhiteSpace(gs) && !scopeText.Contains(gs))
                    {
                        return $"供应商【{supplierInfo.SupplierName}】经营范围不包含商品【{(string.IsNullOrWhiteSpace(d.GoodName) ? d.GoodCode : d.GoodName)}】的经营范围【{gs}】，不能采购！";
                    }
                }
            }
        }

        // 3. 证件有效性
        if (ctrlSupplier)
        {
            // The first two dates are non-nullable and map a default value to null. The rest are
            // already nullable.
            var certChecks = new (string Name, DateTime? Date)[]
            {
                ("经营许可证", supplierInfo.PermitValidityDate != default ? supplierInfo.PermitValidityDate : null),
                ("药品经营企业许可证", supplierInfo.LicenseExpiryDate != default ? supplierInfo.LicenseExpiryDate : null),
                ("药品经营许可证", supplierInfo.DrugTradeLicenseValidity),
                ("药品生产许可证", supplierInfo.DrugProductLicenseValidity),
                ("食品经营许可证", supplierInfo.ShpTradeLicenseValidity),
                ("GSP证书", supplierInfo.GspLicenseValidity),
                ("GMP证书", supplierInfo.GmpLicenseValidity),
            };

            var expiredCerts = new List<string>();
            foreach (var (name, date) in certChecks)
            {
                // A date before today counts as expired, so a certificate expiring today still
                // passes. Every expired certificate is collected into one message.
                if (date.HasValue && date.Value != default && date.Value.Date < DateTime.Today)
                    expiredCerts.Add($"{name}已于 {date.Value:yyyy-MM-dd} 过期");
            }

            if (expiredCerts.Count > 0)
            {
                return $"供应商【{supplierInfo.SupplierName}】的{string.Join("、", expiredCerts)}，禁止采购！";
            }
        }

        return null;
    }

    /// <summary>
    /// Stamps the header's order time and total, then gives each row the order number, the tenant
    /// and the supplier. Each row's total is recomputed as quantity × price.
    /// </summary>
    private void PrepareSaveData()
    {
        OrdMain.OrderTime = vOrderTime ?? DateTime.Now;
        OrdMain.TotalAmt = TotalAmount;
        foreach (var detail in OrdList)
        {
            detail.OrderNo = OrdMain.OrderNo;
            detail.TenantId = CurrentUser.TenantId;
            detail.SupplierId = OrdMain.SupplierId;
            detail.TotalAmt = detail.PurchaseQuantity * detail.Price;
        }
    }

    /// <summary>
    /// Wraps the current header and detail list objects into the save parameter. No copies are made
    /// here.
    /// </summary>
    private CreatePurchaseParam BuildSaveParam()
    {
        var param = ModelCreator.Create<CreatePurchaseParam>();
        var info = ModelCreator.Create<PurchaseInfoDto>();
        info.Main = OrdMain;
        info.Details = OrdList;
        param.Info = info;
        return param;
    }

    /// <summary>
    /// Validation failure or a cancelled zero-price prompt returns early, and the finally block
    /// clears Saving. The prompt names only the first row with price 0. A new order is reopened on
    /// its edit route after saving, so later saves run as edits.
    /// </summary>
    private async Task OnSaveClick()
    {
        try
        {
            Saving = true;
            StateHasChanged();

            var error = await ValidateBeforeSave();
            if (error != null)
            {
                await MessageService.Warning(error);
                return;
            }

            var zeroPriceDetail = OrdList.FirstOrDefault(d => d.Price == 0);
            if (zeroPriceDetail != null)
            {
                var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions()
                {
                    Title = "价格确认",
                    Content = $"商品【{zeroPriceDetail.GoodName}】的采购价格为0，是否确定保存？",
                    OkText = "确定",
                    CancelText = "取消",
                    Centered = true
                });
                if (!confirmed) return;
            }

            PrepareSaveData();

            await Task.Run(() =>
            {
                return TradePurchaseDal.SavePurchaseOrder(BuildSaveParam());
            });
            await MessageService.Success("保存成功");

            if (!IsEdit)
            {
                NavigationManager.NavigateTo($"/management/purchase/edit/{OrdMain.OrderNo}", false, false);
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

    /// <summary>
    /// Reference to the audit confirmation dialog. Both audit actions return silently while it is
    /// null.
    /// </summary>
    AuditConfirmModal? UcAuditConfirmModal;

    /// <summary>
    /// Validates, then asks for confirmation with a remark. It saves the order first and then sends
    /// the audit with the chosen status. The auditor is filled only when empty, the audit time is
    /// set to now, and the page returns to the list.
    /// </summary>
    private async Task OnSaveAndAuditClick(AuditStatus status)
    {
        try
        {
            Saving = true;
            StateHasChanged();

            var error = await ValidateBeforeSave();
            if (error != null)
            {
                await MessageService.Warning(error);
                return;
            }

            string statusText = status == AuditStatus.Approved ? "审核通过" : "审核拒绝";
            if (UcAuditConfirmModal == null) return;
            var (showResult, auditRemark) = await UcAuditConfirmModal.ShowAsync(
                title: "审核确认",
                content: $"确定要对采购单【{OrdMain.OrderNo}】执行【{statusText}】操作吗？");

            if (!showResult) return;

            OrdMain.AuditRemark = auditRemark;
            if (string.IsNullOrWhiteSpace(OrdMain.AuditorId))
                OrdMain.AuditorId = CurrentUser.Id.ToString() ?? OrdMain.CreatorId;
            OrdMain.AuditTime = DateTime.Now;

            PrepareSaveData();

            await Task.Run(() =>
            {
                return TradePurchaseDal.SavePurchaseOrder(BuildSaveParam());
            });

            var auditParam = ModelCreator.Create<BaseAuditParam<PurchaseMainDto>>();
            auditParam.Order = OrdMain;
            auditParam.AuditStatus = status;

            await Task.Run(() =>
            {
                return TradePurchaseDal.AuditPurchase(auditParam);
            });

            await MessageService.Success(statusText);
            NavigationManager.NavigateTo("/management/purchase", false, false);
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
    /// Refuses when the order is still pending. Otherwise it sends a Pending audit carrying the new
    /// remark, without saving other edits first, and returns to the list.
    /// </summary>
    private async Task OnAuditRedoClick()
    {
        try
        {
            Saving = true;
            StateHasChanged();

            if (OrdMain.AuditStatus == AuditStatus.Pending)
            {
                await MessageService.Warning("当前单据尚未审核，无需撤销审核状态！");
                return;
            }

            if (UcAuditConfirmModal == null) return;
            var (showResult, auditRemark) = await UcAuditConfirmModal.ShowAsync(
                title: "撤销确认",
                content: "确定要对当前单据撤销审核状态吗？");

            if (!showResult) return;

            OrdMain.AuditRemark = auditRemark;

            var param = ModelCreator.Create<BaseAuditParam<PurchaseMainDto>>();
            param.Order = OrdMain;
            param.AuditStatus = AuditStatus.Pending;

            await Task.Run(() =>
            {
                return TradePurchaseDal.AuditPurchase(param);
            });

            await MessageService.Success("撤销审核成功");
            NavigationManager.NavigateTo("/management/purchase", false, false);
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

    private void OnToggleRemarkClick()
    {
        ShowRemark = !ShowRemark;
    }

    private void OnBackClick()
    {
        // Returns to the purchase order list without saving.
        NavigationManager.NavigateTo("/management/purchase", false, false);
    }
}
