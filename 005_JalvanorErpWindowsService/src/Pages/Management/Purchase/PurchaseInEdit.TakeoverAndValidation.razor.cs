/*
 * Supports the purchase stock-in edit page: it fills the order's detail list from a receiving
 * (takeover) note, loads inspection dictionaries and shelves, tracks the shelf chosen for each
 * row, and runs the checks done before saving. All of these read and change the page's shared
 * state: OrdMain, OrdList, AddedGoodCodes and DetailShelfMapping. Extraction calls
 * ApplyDictDefaults, which reads the Dict lists, so LoadDictionaries should have run first.
 * ValidateBeforeSave returns the first failure message or null, ValidateSupplierGspAsync handles
 * the supplier checks for it, and ConfirmDuplicateMonCodesAsync returns whether saving may go on.
 * Each settings getter returns a fixed fallback when a setting is missing or reading it throws.
 */
using System.Linq;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Licensing;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>
/// 入库修改页面
/// </summary>
public partial class PurchaseInEdit : ComponentBase
{
    /// <summary>
    /// Clears the keyword, sets the range to the last 30 days up to today and reloads the list.
    /// </summary>
    private async Task OnResetExtractTakeoverFilterClick()
    {
        vExtractTakeoverKeyword = "";
        vExtractTakeoverEndTime = DateTime.Today;
        vExtractTakeoverStartTime = DateTime.Today.AddDays(-30);
        await LoadExtractTakeoverOrders();
    }

    /// <summary>
    /// Loads every row of the note, stopping with a warning if there are none, and asks before
    /// replacing a list that already has rows or a linked order. Cancelling leaves everything as it
    /// was. Any exception is shown as an error message, and changes made before the throw stay in
    /// place.
    /// </summary>
    private async Task OnExtractTakeoverClick(TakeoverMainDto takeover)
    {
        try
        {
            var detailParam = ModelCreator.Create<GetTakeoverDetailListParam>();
            detailParam.OrderNo = takeover.OrderNo;
            // Page size 9999 with page 1 fetches the note's rows in a single call.
            detailParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };

            // Task.Run moves the synchronous DAL call off the calling thread.
            var res = await Task.Run(() => TradeTakeoverDal.GetTakeoverDetailList(detailParam));
            // A null response is treated as an empty list, so it ends in the warning below.
            var takeoverDetails = res?.Values ?? new List<TakeoverListDto>();

            if (takeoverDetails.Count == 0)
            {
                await MessageService.Warning("该收货单无商品明细");
                return;
            }

            // 如果已有明细列表不为空，先询问是否要清空替换
            if (OrdList.Count > 0 || !string.IsNullOrEmpty(OrdMain.PurchaseOrderNo) || !string.IsNullOrEmpty(OrdMain.TakeoverOrderNo))
            {
                var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions
                {
                    Title = "提取确认",
                    Content = $"当前单据已有 {OrdList.Count} 条商品明细，提取新的收货单将清空现有明细和关联单据信息并替换为新数据。是否继续？",
                    OkText = "确定替换",
                    CancelText = "取消",
                    Centered = true,
                }); 

                if (!confirmed)
                {
                    return;
                }

                // 清空现有数据
                OrdList.Clear();
                // Shelf mappings are keyed by row Id, so they go with the removed rows. Clearing
                // AddedGoodCodes empties the skip set used below.
                AddedGoodCodes.Clear();
                DetailShelfMapping.Clear();
            }

            OrdMain.SupplierId = takeover.SupplierId;
            OrdMain.TakeoverOrderNo = takeover.OrderNo;

            // 始终从收货单回填采购单号
            OrdMain.PurchaseOrderNo = string.IsNullOrWhiteSpace(takeover.PurchaseOrderNo)
                ? null
                : takeover.PurchaseOrderNo;

            // A copy is taken before the loop, so codes added to AddedGoodCodes inside the loop
            // are not in this set.
            var existingGoodCodes = new HashSet<string>(AddedGoodCodes);

            foreach (var takeoverDetail in takeoverDetails)
            {
                // A goods code already present in the list before extraction is skipped; several
                // batches of the same code on this note are all copied.
                if (existingGoodCodes.Contains(takeoverDetail.GoodCode))
                {
                    continue;
                }

                var buyinDetail = ModelCreator.Create<BuyinListDto>();
                // Each new row takes the number of the order being edited, not the note's number.
                buyinDetail.OrderNo = OrdMain.OrderNo;
                buyinDetail.SupplierId = takeover.SupplierId;
                buyinDetail.GoodCode = takeoverDetail.GoodCode;
                buyinDetail.GoodName = takeoverDetail.GoodName;
                buyinDetail.Spec = takeoverDetail.Spec;
                buyinDetail.PackageSpec = takeoverDetail.PackageSpec;
                buyinDetail.Factory = takeoverDetail.Factory;
                buyinDetail.Unit = takeoverDetail.Unit;
                buyinDetail.GoodsUnit = takeoverDetail.GoodsUnit;
                buyinDetail.GoodType = takeoverDetail.GoodType;
                buyinDetail.DrugType = takeoverDetail.DrugType;
                buyinDetail.TradingUnit = takeoverDetail.TradingUnit;
                buyinDetail.IsFirstApvRegistered = takeoverDetail.IsFirstApvRegistered;
                buyinDetail.BusinessScope = takeoverDetail.BusinessScope;
                buyinDetail.LastBuyinPrice = takeoverDetail.LastBuyinPrice;
                buyinDetail.ChaiLingUnit = takeoverDetail.ChaiLingUnit;
                buyinDetail.IsAllowChaiLing = takeoverDetail.IsAllowChaiLing;
                buyinDetail.ChaiLingRate = takeoverDetail.ChaiLingRate;
                buyinDetail.LastChaiLingBuyinPrice = takeoverDetail.LastChaiLingBuyinPrice;
                buyinDetail.Price = takeoverDetail.Price;
                buyinDetail.RecvQuantity = takeoverDetail.RecvQuantity;
                buyinDetail.Quantity = takeoverDetail.Quantity;
                buyinDetail.UnQualifiedQuantity = takeoverDetail.UnQualifiedQuantity;
                buyinDetail.TotalAmt = takeoverDetail.TotalAmt;
                buyinDetail.BatchNo = takeoverDetail.BatchNo;
                buyinDetail.MftDate = takeoverDetail.MftDate;
                buyinDetail.UsefulDate = takeoverDetail.UsefulDate;
                buyinDetail.PackCase = takeoverDetail.PackCase;
                buyinDetail.FaceCase = takeoverDetail.FaceCase;
                buyinDetail.QltyCase = takeoverDetail.QltyCase;
                buyinDetail.VerifyRst = takeoverDetail.VerifyRst;
                // Runs after the note's values are copied, so it only fills inspection fields the
                // note left empty.
                ApplyDictDefaults(buyinDetail);

                OrdList.Add(buyinDetail);
                AddedGoodCodes.Add(takeoverDetail.GoodCode);
            }

            // The total is refreshed only after all rows are added.
            OrdMain.TotalAmt = TotalAmount;

            ExtractTakeoverModalVisible = false;
            // The count shown is the number of rows on the note, including any that were skipped.
            await MessageService.Success($"已从收货单【{takeover.OrderNo}】提取 {takeoverDetails.Count} 条商品");
            StateHasChanged();
        }
        catch (Exception ex)
        {
            await MessageService.Error($"提取失败: {ex.Message}");
        }
    }

    /// <summary>
    /// 加载数据字典（包装/表面/质量/检验结果），默认值预填
    /// </summary>
    private async Task LoadDictionaries()
    {
        // A null result from any lookup becomes an empty list, so ApplyDictDefaults then finds no
        // value and leaves the field empty.
        var tenantId = CurrentUser.TenantId;

        DictPackCase = await Task.Run(() => DatalibDal.GetDatalibByType(tenantId, ConstDefinition.DatalibPackCase)) ?? new List<DatalibEntity>();
        DictFaceCase = await Task.Run(() => DatalibDal.GetDatalibByType(tenantId, ConstDefinition.DatalibFaceCase)) ?? new List<DatalibEntity>();
        DictQltyCase = await Task.Run(() => DatalibDal.GetDatalibByType(tenantId, ConstDefinition.DatalibQltyCase)) ?? new List<DatalibEntity>();
        DictVerifyRst = await Task.Run(() => DatalibDal.GetDatalibByType(tenantId, ConstDefinition.DatalibVerifyRst)) ?? new List<DatalibEntity>();

        await LoadAvailableShelves();
    }

    /// <summary>
    /// 加载可用货架列表
    /// </summary>
    private async Task LoadAvailableShelves()
    {
        // On any failure the shelf list becomes empty and the exception is not shown.
        try
        {
            var param = ModelCreator.Create<GetWarehouseShelfListParam>();
            param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };

            var res = await Task.Run(() => WarehouseShelfDal.GetShelfList(param));
            AvailableShelves = res?.Values ?? new List<WarehouseShelfDto>();
        }
        catch (Exception)
        {
            AvailableShelves = new List<WarehouseShelfDto>();
        }
    }

    /// <summary>
    /// 获取指定明细行的货架Id
    /// </summary>
    private string GetShelfIdForRow(BuyinListDto detail)
    {
        // An empty string is returned for rows with no mapping, the same value OnShelfSelected
        // treats as clearing the choice.
        return DetailShelfMapping.TryGetValue(detail.Id, out var shelfId) ? shelfId : string.Empty;
    }

    /// <summary>
    /// 处理货架选择变更
    /// </summary>
    private void OnShelfSelected(BuyinListDto detail, string shelfId)
    {
        // An empty id removes the row's mapping and name. Otherwise the id is stored and the name
        // is looked up by comparing it with each shelf Id in string form. An id not in
        // AvailableShelves is still stored but leaves ShelfName null.
        if (string.IsNullOrEmpty(shelfId))
        {
            DetailShelfMapping.Remove(detail.Id);
            detail.ShelfName = null;
        }
        else
        {
            DetailShelfMapping[detail.Id] = shelfId;
            var selectedShelf = AvailableShelves?.FirstOrDefault(s => s.Id.ToString() == shelfId);
            detail.ShelfName = selectedShelf?.ShelfName;
        }

        StateHasChanged();
    }

    /// <summary>
    /// 将默认字典值应用到商品明细
    /// </summary>
    private void ApplyDictDefaults(BuyinListDto detail)
    {
        // The value used is the first IsDefault entry, then the first entry, then null. Example:
        // [A, B(default)] gives B, [A, B] with no default gives A, and an empty list leaves the
        // field empty.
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
    /// 保存前入库相关校验
    /// </summary>
    /// <returns>校验失败返回提示信息，通过返回 null</returns>
    private async Task<string> ValidateBeforeSave()
    {
        // Checks run in a fixed order and the first failure is returned: supplier, rows,
        // quantities, source order, then the GSP rules.
        if (string.IsNullOrWhiteSpace(OrdMain.SupplierId))
            return "供货商不能为空！";

        if (OrdList.Count == 0)
            return "请添加入库商品明细！";

        // Only the first row with a quantity of 0 or less is named.
        var invalidDetail = OrdList.FirstOrDefault(d => d.Quantity <= 0);
        if (invalidDetail is not null)
            return $"商品【{invalidDetail.GoodName}】的合格数量必须大于0！";

        // 验证采购单/收货单必填
        if (GetNoPurNoBuyIn() 
            && string.IsNullOrEmpty(OrdMain.PurchaseOrderNo) 
            && string.IsNullOrEmpty(OrdMain.TakeoverOrderNo) 
            && string.IsNullOrEmpty(OrdMain.ExtractSourceOrder))
        {
            // Reached only when the setting is on. A purchase order number, a takeover number or
            // an extract source is each enough to pass.
            return "系统已启用「无采购单不可入库」，请先从采购单/收货单提取明细后再入库！";
        }
        
        // GSP：供应商首营 / 经营范围绑定
        var gspError = await ValidateSupplierGspAsync();

        if (gspError is not null)
            return gspError;

        return null;
    }

    /// <summary>
    /// 按「禁止采购管理」开关校验供应商首营状态与经营范围
    /// </summary>
    private async Task<string> ValidateSupplierGspAsync()
    {
        // When all three switches are off, or the supplier id is not a GUID, or no supplier is
        // found, null is returned and the save is not blocked.
        var ctrlApv = GetIsCtrlApv();
        var ctrlScope = GetIsControlScope();
        var ctrlSupplier = GetControlSupplier();

        if (!ctrlApv && !ctrlScope && !ctrlSupplier)
            return null;

        if (!Guid.TryParse(OrdMain.SupplierId, out var supplierId))
            return null;

        var supplier = await Task.Run(() => SupplierDal.GetSupplierById(supplierId));

        if (supplier is null)
            return null;

        if (ctrlApv)
        {
            // The supplier's approval is checked before the items. For unregistered items, up to
            // three names are listed, using the code when a name is blank. Example: with 5
            // unregistered the message lists three names and reports 5.
            if (!supplier.IsFirstApv)
                return $"供应商【{supplier.SupplierName}】未完成首营审批，不能采购！";

            var unregistered = OrdList.Where(d => !d.IsFirstApvRegistered).ToList();

            if (unregistered.Count > 0)
            {
                var names = string.Join(
                    "、",
                    unregistered.Take(3)
                        .Select(d => string.IsNullOrWhiteSpace(d.GoodName) ? d.GoodCode : d.GoodName));

                return unregistered.Count > 3
                    ? $"商品【{names}】等{unregistered.Count}个商品未完成首营登记，不能采购！"
                    : $"商品【{names}】未完成首营登记，不能采购！";
            }
        }

        if (ctrlScope)
        {
            // The supplier's non-blank scope fields are joined with "、". Each row's trimmed scope
            // must appear as a substring of that text, so "中成药" passes against "中成药、化学药制剂". Rows
            // with a blank scope are skipped, and the check is skipped entirely when the supplier
            // has no scope text.
            var scopes = new[] { supplier.BusinessScope, supplier.CompanyBusinessScope, supplier.BusinessScopeOther }
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .ToList();

            if (scopes.Count > 0)
            {
                var joined = string.Join("、", scopes);

                foreach (var detail in OrdList)
                {
                    var scope = detail.BusinessScope?.Trim();

                    if (string.IsNullOrWhiteSpace(scope))
                        continue;

                    if (!joined.Contains(scope))
                    {
                        return
                            $"供应商【{supplier.SupplierName}】经营范围不包含商品【{(string.IsNullOrWhiteSpace(detail.GoodName) ? detail.GoodCode : detail.GoodName)}】的经营范围【{scope}】，不能采购！";
                    }
                }
            }
        }

        if (ctrlSupplier)
        {
            // For the first two fields, a default date is turned into null, so an unset date is
            // not read as expired.
            var checks = new (string Name, DateTime? Value)[]
            {
                ("经营许可证", supplier.PermitValidityDate == default ? null : supplier.PermitValidityDate),
                ("药品经营企业许可证", supplier.LicenseExpiryDate == default ? null : supplier.LicenseExpiryDate),
                ("药品经营许可证", supplier.DrugTradeLicenseValidity),
                ("药品生产许可证", supplier.DrugProductLicenseValidity),
                ("食品经营许可证", supplier.ShpTradeLicenseValidity),
                ("GSP证书", supplier.GspLicenseValidity),
                ("GMP证书", supplier.GmpLicenseValidity)
            };

            var expired = new List<string>();

            foreach (var (name, value) in checks)
            {
                // Unset dates are skipped. A date strictly before today is expired, so a licence
                // ending today still passes. All expired licences are reported together.
                if (!value.HasValue || value.Value == default)
                    continue;

                if (value.Value.Date < DateTime.Today)
                {
                    expired.Add($"{name}已于 {value.Value:yyyy-MM-dd} 过期");
                }
            }

            if (expired.Count > 0)
            {
                return $"供应商【{supplier.SupplierName}】的{string.Join("、", expired)}，禁止采购！";
            }
        }

        return null;
    }
    
    /// <summary>
    /// 保存前的追溯码查重校验
    /// </summary>
    /// <returns>true 可以继续保存；false 用户取消</returns>
    private async Task<bool> ConfirmDuplicateMonCodesAsync()
    {
        // 收集当前所有子项的追溯码（去重）
        var allCodes = OrdList
            .Where(d => d?.MonCodeList != null)
            .SelectMany(d => d.MonCodeList)
            .Where(m => m != null && !string.IsNullOrWhiteSpace(m.MonCode))
            .Select(m => m.MonCode)
            .Distinct()
            .ToList();

        // With no trace codes on any row, saving goes on without a query.
        if (allCodes.Count == 0)
            return true;

        List<DuplicateMonCodeDto> duplicates;
        try
        {
            var tenantId = CurrentUser.TenantId;
            // When editing, this order's own number is excluded, so codes it saved earlier are not
            // reported as duplicates.
            var excludeOrderNo = IsEdit ? OrdMain.OrderNo : null;
            duplicates = await Task.Run(() => TradeMoncodeDal.GetExistingMonCodeInfos(tenantId, allCodes, excludeOrderNo));
        }
        catch (Exception ex)
        {
            await MessageService.Error($"追溯码查重失败: {ex.Message}");
            // A failed query returns false, which stops the save in the same way as a user cancel.
            return false;
        }

        if (duplicates == null || duplicates.Count == 0)
            return true;

        // Without the modal, duplicates found do not stop the save.
        if (UcTraceDuplicateModal is null)
            return true; // 弹窗未挂载，降级直接保存
        
        // The user's choice in the modal decides whether saving goes on.
        return await UcTraceDuplicateModal.OpenAsync(duplicates);
    }

    #region GSP 配置读取

    private bool GetIsVerifyPrice()
    {
        // Falls back to true when the setting is missing or reading it throws.
        try { return SystemContext?.Settings?.IsVerifyPrice ?? true; } catch { return true; }
    }

    private bool GetNoPurNoBuyIn()
    {
        // Falls back to false, so the source-order rule is off unless it is set.
        try { return SystemContext?.Settings?.NoPurNoBuyIn ?? false; } catch { return false; }
    }

    private bool GetIsAutoRetailPrice()
    {
        try { return SystemContext?.Settings?.IsAutoRetailPrice ?? false; } catch { return false; }
    }

    private int GetPriceRate()
    {
        // The rate is a percentage. A missing, zero or negative value becomes 100, which keeps the
        // price unchanged.
        try { var v = SystemContext?.Settings?.PriceRate; return (v.HasValue && v.Value > 0) ? v.Value : 100; }
        catch { return 100; }
    }

    /// <summary>
    /// 按入库价与倍率计算零售价
    /// </summary>
    private decimal? CalcAutoRetailPrice(decimal buyinPrice)
    {
        // Returns null when auto pricing is off or the price is not positive. Example: 8.25 at
        // rate 125 gives 10.3125, rounded to 10.31. Decimal Math.Round rounds midpoints to even.
        if (!GetIsAutoRetailPrice() || buyinPrice <= 0)
            return null;
        var rate = GetPriceRate();
        return Math.Round(buyinPrice * rate / 100m, 2);
    }

    /// <summary>
    /// 检测当前明细中自动调价后零售价是否超出价格合理区间，超出则提示（仅提示，不阻断保存）
    /// </summary>
    private async Task WarnAutoRetailPriceOutOfRangeAsync()
    {
        // Every failure is swallowed, because the warning is informational and must not block the
        // save.
        try
        {
            bool isPriceWarn;
            decimal min; decimal max;
            try
            {
                isPriceWarn = SystemContext?.Settings?.IsPriceWarn ?? false;
                min = SystemContext?.Settings?.MinPrice ?? 0m;
                max = SystemContext?.Settings?.MaxPrice ?? 0m;
            }
            catch { return; }
            if (!isPriceWarn || !GetIsAutoRetailPrice())
                return;
            // A bound of 0 or less counts as no limit, so with both unset there is nothing to
            // check.
            if (min <= 0 && max <= 0)
                return;

            var outOfRange = OrdList.Where(d =>
            {
                // Rows with no positive sale price are ignored. Example: with min 1 and max 500,
                // prices 0.5 and 600 are flagged and 20 is not.
                if (d.SalePrice <= 0) return false;
                return (min > 0 && d.SalePrice < min) || (max > 0 && d.SalePrice > max);
            }).ToList();
            if (outOfRange.Count == 0) return;

            // An unset bound is shown as "不限", and at most three items are named.
            var rangeStr = $"[{(min > 0 ? min.ToString("0.##") : "不限")}~{(max > 0 ? max.ToString("0.##") : "不限")}]";
            var names = string.Join("、", outOfRange.Take(3).Select(d => $"{d.GoodName}(¥{d.SalePrice:0.##})"));
            await MessageService.Warning($"{outOfRange.Count} 个商品自动调价后的零售价超出合理区间 {rangeStr}：{names}{(outOfRange.Count > 3 ? " 等" : "")}，请留意核对（不影响保存）");
        }
        catch { /* 提示失败不影响保存 */ }
    }

    private bool GetIsCtrlApv()
    {
        // Falls back to true, so approval checks stay on when the setting cannot be read.
        try { return SystemContext?.Settings?.IsCtrlApv ?? true; } catch { return true; }
    }

    private bool GetIsControlScope()
    {
        // Falls back to false, so scope checks are off unless the setting is on.
        try { return SystemContext?.Settings?.IsControlScope ?? false; } catch { return false; }
    }

    #endregion
}
