/*
 * Backs the stock-entry edit page with per-row switching between whole and loose purchase units,
 * two save paths (plain save, and save with approve or reject), and viewing, verifying and
 * importing trace codes. OrdMain and OrdList are shared by every handler and changed in place, and
 * StateHasChanged refreshes the page afterwards. Both save paths run the same sequence: validate,
 * show warnings and confirmations, check for duplicate codes, stamp data in PrepareSaveDataAsync,
 * ask about reverse generation, then save through the DAL and save batch-shelf relations.
 * Trace-code views read each row's MonCodeList first and load from the database only when editing
 * an existing order.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Common.Enums;
using Mapster;
using Microsoft.AspNetCore.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.AliHealth;
using Jalvanor.Erp.Windows.Service.Services.AliHealth.Models;
using Jalvanor.Erp.Windows.Service.Shared.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

public partial class PurchaseInEdit : ComponentBase
{
    [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
    [Inject] private TradeMoncodeDal TradeMoncodeDal { get; set; } = null!;
    [Inject] private SysUserAccountDal SysUserAccountDal { get; set; } = null!;
    [Inject] private ISystemContext SystemContext { get; set; } = null!;
    [Inject] private WarehouseShelfDal WarehouseShelfDal { get; set; } = null!;
    [Inject] private BatchShelfRelationDal BatchShelfRelationDal { get; set; } = null!;

    /// <summary>
    /// 安全获取供应商管控开关（SystemContext.Settings可能在某些场景下为null）
    /// </summary>
    private bool GetControlSupplier()
    {
        // Any exception while reading the settings yields false, so supplier control is treated as
        // off instead of breaking the page.
        try
        {
            return SystemContext?.Settings?.ControlSupplier ?? false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 是否允许差零采购（复用系统设置中的 IsAllowChaiLingBuyin）
    /// </summary>
    private bool GetIsAllowChaiLingBuyin()
    {
        // Works like GetControlSupplier: a missing context, missing settings or any exception
        // means loose-unit purchasing is off.
        try
        {
            return SystemContext?.Settings?.IsAllowChaiLingBuyin ?? false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 商品是否可以在【整件/零单位】之间切换采购单位
    /// 需同时满足：系统开启差零采购 + 该商品允许拆零 + 拆零单位不为空
    /// </summary>
    private bool CanSwitchChaiLingUnit(BuyinListDto row)
        => GetIsAllowChaiLingBuyin() && row.IsAllowChaiLing && !string.IsNullOrWhiteSpace(row.ChaiLingUnit);

    /// <summary>
    /// 采购单位列的多态显示：
    /// 拆零行（IsChaiLing=true）→ 优先展示采购单位 TradingUnit，否则拆零单位 ChaiLingUnit；
    /// 整件行 → 优先商品资料上的大单位来源 GoodsUnit；兜底用采购详情自带的 Unit。
    /// </summary>
    private string GetRowUnitText(BuyinListDto row)
    {
        // Loose rows show TradingUnit, which OnRowUnitModeChanged sets to ChaiLingUnit, so both
        // usually agree; whole rows prefer GoodsUnit over the detail's own Unit.
        if (row.IsChaiLing)
        {
            if (!string.IsNullOrWhiteSpace(row.TradingUnit)) return row.TradingUnit;
            return row.ChaiLingUnit!;
        }
        if (!string.IsNullOrWhiteSpace(row.GoodsUnit)) return row.GoodsUnit;
        return row.Unit!;
    }

    /// <summary>
    /// 行内「整件/零」采购单位切换（仅 CanSwitchChaiLingUnit 为真的行会调用）。
    /// 勾选「零」时：
    ///   - 单价优先取 LastChaiLingBuyinPrice（上次零采购价）；
    ///   - 没有则按比例逆算：当前单价 ÷ 拆零比例 → 零单价。
    /// 取消「零」时：单价 = LastBuyinPrice（上次整件采购价）。
    /// </summary>
    private void OnRowUnitModeChanged(BuyinListDto row, string? mode)
    {
        // Only the string "1" selects the loose unit; any other value, including null, means the
        // whole unit.
        bool toLooseMode = mode == "1";
        // Returning early when the mode is unchanged stops the price from being divided by the
        // rate a second time.
        if (row.IsChaiLing == toLooseMode) return; // 值没变化，跳过
        row.IsChaiLing = toLooseMode;

        if (toLooseMode)
        {
            // 采购单位固定等于拆零单位名
            row.TradingUnit = row.ChaiLingUnit;
            // A previous loose purchase price is used only when it is greater than zero; null or
            // zero falls through to the ratio calculation.
            decimal loosePx = row.LastChaiLingBuyinPrice ?? 0m;
            if (loosePx > 0)
            {
                row.Price = loosePx;
            }
            else
            {
                // 没有上次零采购价 → 整件进价 ÷ 换算率 逆算零单价，保留2位小数
                int rate = (row.ChaiLingRate ?? 0) > 0 ? row.ChaiLingRate!.Value : 1;
                // Example: price 120 with rate 10 gives 12.00, and 100 with rate 3 gives 33.33; a
                // missing or non-positive rate divides by 1, so the price is unchanged.
                row.Price = Math.Round(row.Price / rate, 2);
            }
        }
        else
        {
            // Going back to the whole unit does not multiply the loose price back up; the price
            // becomes LastBuyinPrice, or 0 when there is none.
            row.TradingUnit = string.IsNullOrWhiteSpace(row.Unit) ? row.GoodsUnit : row.Unit;
            row.Price = row.LastBuyinPrice ?? 0m;
        }

        // The line amount is recomputed because the price changed; the quantity is left as it was.
        CalcDetailAmount(row);
    }

    #region PrepareData

    private async Task PrepareSaveDataAsync()
    {
        // A number is generated only when the order has none, so re-saving keeps the existing
        // number; this must come before the loop, which stamps the number onto every detail and
        // trace code.
        if (string.IsNullOrWhiteSpace(OrdMain.OrderNo))
            OrdMain.OrderNo = await ModelCreator.CreateOrderNoAsync(OrderType.PurchaseEntry);

        // An empty order-time picker falls back to the current time.
        OrdMain.OrderTime = vOrderTime ?? DateTime.Now;
        OrdMain.TotalAmt = TotalAmount;

        foreach (var item in OrdList)
        {
            item.OrderNo = OrdMain.OrderNo;
            item.TenantId = CurrentUser.TenantId!;
            item.SupplierId = OrdMain.SupplierId;
            // The line total is recomputed at save time from Quantity (cast to decimal) times
            // Price, e.g. 2.5 × 12.00 = 30.00.
            item.TotalAmt = (decimal)item.Quantity * item.Price;

            // A blank trading unit falls back to Unit, or to an empty string.
            if (string.IsNullOrWhiteSpace(item.TradingUnit))
                item.TradingUnit = item.Unit ?? "";

            if (item.MonCodeList != null)
            {
                foreach (var mc in item.MonCodeList)
                {
                    // Every call gives each trace code a new Id; ListId links the code to its
                    // detail through the detail's Id string.
                    mc.Id = Guid.NewGuid();
                    mc.OrderNo = OrdMain.OrderNo;
                    mc.ListId = item.Id.ToString();
                    mc.TenantId = CurrentUser.TenantId!;
                }
            }
        }
    }

    private CreateBuyinParam BuildSaveParam()
    {
        // The parameter holds the same OrdMain and OrdList objects, so it must be built after
        // PrepareSaveDataAsync to carry the stamped values.
        var param = ModelCreator.Create<CreateBuyinParam>();
        var info = ModelCreator.Create<BuyinInfoDto>();
        info.Main = OrdMain;
        info.Details = OrdList;
        param.Info = info;
        return param;
    }

    #endregion

    #region Event Handlers

    private async Task OnSaveClick()
    {
        // The Saving flag blocks re-entry from repeated clicks; it is cleared in finally on every
        // exit path, including early returns.
        if (Saving) return;
        try
        {
            Saving = true;
            StateHasChanged();

            var validationError = await ValidateBeforeSave();
            if (validationError != null) { await MessageService.Warning(validationError); return; }

            // === 价格验证确认 ===
            if (GetIsVerifyPrice())
            {
                // Only the first zero-price row is named in the confirmation, even when several
                // have a zero price.
                var emptyPriceRow = OrdList.FirstOrDefault(d => d.Price == 0);
                if (emptyPriceRow != null)
                {
                    var confirm = await ModalService.ConfirmAsync(new ConfirmOptions
                    {
                        Title = "价格确认",
                        Content = $"商品【{emptyPriceRow.GoodName}】的单价为0，是否确定保存？",
                        OkText = "确定",
                        CancelText = "取消",
                        Centered = true
                    });
                    if (!confirm) return;
                }
            }

            // === 零售价单警告 ===
            await WarnAutoRetailPriceOutOfRangeAsync();

            // === 近效期/过期预警 ===
            var expiredRows = OrdList.Where(d => d.UsefulDate < DateTime.Now.Date).ToList();
            // Near expiry means today ≤ UsefulDate < today + 90 days: a date 89 days away counts,
            // 90 does not.
            var nearExpiryRows = OrdList.Where(d =>
                d.UsefulDate >= DateTime.Now.Date && (d.UsefulDate - DateTime.Now.Date).TotalDays < 90).ToList();

            // The two warnings are exclusive: if any row has expired, near-expiry rows are not
            // prompted separately.
            if (expiredRows.Count > 0)
            {
                // Up to three names are listed, with "等" appended when more rows match.
                var names = string.Join("、", expiredRows.Take(3).Select(d => d.GoodName));
                var confirm = await ModalService.ConfirmAsync(new ConfirmOptions
                {
                    Title = "⚠️ 过期商品警告",
                    Content = $"以下 {expiredRows.Count} 个商品已过期: {names}{(expiredRows.Count > 3 ? "等" : "")}。确定继续入库？",
                    OkText = "强制入库",
                    CancelText = "返回修改",
                    Centered = true
                });
                if (!confirm) return;
            }
            else if (nearExpiryRows.Count > 0)
            {
                var names = string.Join("、", nearExpiryRows.Take(3).Select(d =>
                    $"{d.GoodName}(剩{(int)(d.UsefulDate - DateTime.Now.Date).TotalDays}天)"));
                var confirm = await ModalService.ConfirmAsync(new ConfirmOptions
                {
                    Title = "近效期提醒",
                    Content = $"以下 {nearExpiryRows.Count} 个商品临近有效期(<90天): {names}{(nearExpiryRows.Count > 3 ? "等" : "")}。确定继续入库？",
                    OkText = "确定入库",
                    CancelText = "返回修改",
                    Centered = true
                });
                if (!confirm) return;
            }

            // The duplicate check runs before PrepareSaveDataAsync, so cancelling there leaves the
            // rows unstamped.
            if (!await ConfirmDuplicateMonCodesAsync()) return;
            await PrepareSaveDataAsync();

            // === 询问是否反向生成 ===
            var (reverse, chain) = await AskReverseGenAsync();
            // A null choice means the user cancelled. True together with a chain uses the
            // reverse-chain save; true with a null chain falls back to the plain save.
            if (reverse == null) return;

            if (reverse == true && chain != null)
            {
                await TradeBuyinDal.SaveBuyinWithReverseChainAsync(BuildSaveParam(), chain);
            }
            else
            {
                await TradeBuyinDal.SaveBuyinOrderAsync(BuildSaveParam());
            }
            // Batch-shelf relations are saved only after the order save succeeds; an exception
            // there skips them and goes to the error message.
            await SaveBatchShelfRelations();

            await MessageService.Success(reverse == true ? "保存成功（已反向生成采购单+验收单）" : "保存成功");
            // A new order then opens its own edit route using the number just generated; an order
            // already being edited stays on the page.
            if (!IsEdit) NavigationManager.NavigateTo($"/management/purchase-in/edit/{OrdMain.OrderNo}", false, false);
        }
        catch (Exception ex) { await MessageService.Error($"保存失败: {ex.Message}"); }
        finally { Saving = false; StateHasChanged(); }
    }

    /// <summary>
    /// Approve or reject: the audit confirmation supplies the remark, and the order is prepared
    /// only after the user confirms and the duplicate check passes.
    /// </summary>
    private async Task OnSaveAndAuditClick(AuditStatus status)
    {
        if (Saving) return;
        try
        {
            Saving = true;
            StateHasChanged();

            var validationError = await ValidateBeforeSave();
            if (validationError != null) { await MessageService.Warning(validationError); return; }

            // === 零售价单警告 ===
            await WarnAutoRetailPriceOutOfRangeAsync();

            string statusText = status == AuditStatus.Approved ? "审核通过" : "审核拒绝";
            // Without the modal reference the method returns without a message; finally still
            // clears Saving.
            if (UcAuditConfirmModal == null) return;
            var (confirmed, remark) = await UcAuditConfirmModal.ShowAsync("审核确认", $"确定要对入库单【{OrdMain.OrderNo}】执行【{statusText}】操作吗？");
            if (!confirmed) return;

            if (!await ConfirmDuplicateMonCodesAsync()) return;
            await PrepareSaveDataAsync();

            OrdMain.AuditRemark = remark;

            // 未指定审核人时设置审核人
            if (string.IsNullOrWhiteSpace(OrdMain.AuditorId))
            {
                // The auditor is filled in only when none is set, so an already assigned auditor
                // is kept.
                OrdMain.AuditorId = CurrentUser.Id.ToString() ?? OrdMain.CreatorId ?? CurrentUser.TenantId!;
                OrdMain.AuditorName = CurrentUser.UserName ?? OrdMain.CreatorName ?? "系统管理员";
            }
            OrdMain.AuditTime = DateTime.Now;

            // === 询问是否反向生成 ===
            var (reverse, chain) = await AskReverseGenAsync();
            if (reverse == null) return;

            if (reverse == true && chain != null)
            {
                // On the reverse path, the status is written to the main record and also passed to
                // the DAL in one call. On the plain path, the order is saved first and then
                // audited through a separate call built from the same main record and details.
                OrdMain.AuditStatus = status;
                await TradeBuyinDal.SaveBuyinWithReverseChainAsync(BuildSaveParam(), chain, status);
                await SaveBatchShelfRelations();
            }
            else
            {
                await TradeBuyinDal.SaveBuyinOrderAsync(BuildSaveParam());
                await SaveBatchShelfRelations();
                var auditParam = ModelCreator.Create<AuditBuyinParam>();
                var info = ModelCreator.Create<BuyinInfoDto>();
                info.Main = OrdMain;
                info.Details = OrdList;
                auditParam.Info = info;
                auditParam.AuditStatus = status;
                await TradeBuyinDal.AuditBuyinOrderAsync(auditParam);
            }

            await MessageService.Success(reverse == true ? $"{statusText}（已反向生成采购单+验收单）" : statusText);
            // Both approve and reject go back to the list page, unlike a plain save, which stays
            // on the edit page.
            NavigationManager.NavigateTo("/management/purchase-in", false, false);
        }
        catch (Exception ex) { await MessageService.Error($"操作失败: {ex.Message}"); }
        finally { Saving = false; StateHasChanged(); }
    }
    #endregion

    #region UI Event Handlers

    /// <summary>
    /// 查看单个商品的追溯码明细 - 内部只读（使用共享组件 TraceCodeDetailDrawer）
    /// </summary>
    private async Task OnViewCodesClick(BuyinListDto item)
    {
        if (UcTraceCodeDetailDrawer == null) return;

        var displayName = item.GoodName ?? item.GoodCode;

        // Codes held in memory, including unsaved ones, take priority. The database is used only
        // when editing and the row has an OrderNo; the final true is the read-only flag.
        if (item.MonCodeList != null && item.MonCodeList.Count > 0)
        {
            await UcTraceCodeDetailDrawer.OpenFromMonCodeList(item.MonCodeList, displayName, true);
        }
        else if (IsEdit && !string.IsNullOrEmpty(item.OrderNo))
        {
            await UcTraceCodeDetailDrawer.OpenFromDatabaseAsync(item.OrderNo, item.Id.ToString(), displayName, true);
        }
        else
        {
            await MessageService.Info("该商品暂无追溯码数据");
        }
    }

    /// <summary>
    /// 查看当前入库单下所有商品的追溯码明细 - 只读（使用共享组件 TraceCodeDetailDrawer）
    /// </summary>
    private async Task OnViewAllTraceCodesClick()
    {
        if (UcTraceCodeDetailDrawer == null) return;

        // Maps GoodCode to the first row's name so codes loaded from the database, which carry
        // only GoodCode, can be labelled. Rows with blank codes are left out.
        var goodNameMap = (OrdList ?? new List<BuyinListDto>())
            .Where(item => !string.IsNullOrWhiteSpace(item.GoodCode))
            .GroupBy(item => item.GoodCode!)
            .ToDictionary(
                group => group.Key,
                group => group.First().GoodName ?? string.Empty);

        var items = new List<TraceCodeDetailItem>();
        foreach (var row in OrdList ?? new List<BuyinListDto>())
        {
            if (row.MonCodeList == null)
                continue;

            foreach (var monCode in row.MonCodeList)
            {
                items.Add(BuildTraceCodeItem(monCode, row.GoodName ?? string.Empty));
            }
        }

        // The database fallback runs only when no row has any codes in memory; if some rows do,
        // codes for the other rows are not fetched.
        if (items.Count == 0 && IsEdit)
        {
            if (!string.IsNullOrEmpty(OrdMain?.OrderNo))
            {
                try
                {
                    var orderNo = OrdMain.OrderNo;
                    var tenantId = CurrentUser.TenantId;
                    // The DAL call runs through Task.Run, and a null result is treated as an empty
                    // list.
                    var moncodes = await Task.Run(() => TradeMoncodeDal.GetMonCodesByOrderNo(tenantId, orderNo))
                        ?? new List<TradeMoncodeEntity>();
                    foreach (var m in moncodes)
                    {
                        // A code whose GoodCode matches no row gets an empty name.
                        goodNameMap.TryGetValue(m.GoodCode ?? string.Empty, out var goodName);
                        items.Add(BuildTraceCodeItem(m, goodName ?? string.Empty));
                    }
                }
                catch (Exception ex)
                {
                    await MessageService.Error($"加载追溯码失败: {ex.Message}");
                    return;
                }
            }
        }

        if (items.Count == 0)
        {
            await MessageService.Info("当前单据暂无追溯码数据");
            return;
        }

        // The order number is passed to the drawer only when editing an order that already exists.
        var traceOrderNo = IsEdit ? (OrdMain?.OrderNo ?? "") : "";
        await UcTraceCodeDetailDrawer.Open(items, $"追溯码明细({items.Count})", false, traceOrderNo);
    }

    private static TraceCodeDetailItem BuildTraceCodeItem(TradeMoncodeEntity m, string goodName)
    {
        // Code takes priority over MonCode when both are present.
        return new TraceCodeDetailItem
        {
            Code = m.Code ?? m.MonCode ?? string.Empty,
            GoodName = goodName,
            BatchNo = m.BatchNo ?? string.Empty,
            CodeLevelText = TraceCodeDetailItem.GetCodeLevelText(m.CodeLevel),
            IsVerified = m.IsVerify
        };
    }

    /// <summary>
    /// 追溯码核验状态保存回调（使用共享组件）
    /// </summary>
    private async Task OnTraceCodesApplied(List<TraceCodeDetailItem> snapshot)
    {
        if (snapshot == null || snapshot.Count == 0)
            return;

        // If a code appears more than once in the snapshot, its first entry wins; only trace codes
        // whose state differs are changed.
        var snapshotDict = snapshot.GroupBy(s => s.Code).ToDictionary(g => g.Key, g => g.First().IsVerified);
        int updateCount = 0;
        foreach (var row in OrdList ?? new List<BuyinListDto>())
        {
            if (row.MonCodeList == null)
                continue;

            foreach (var monCode in row.MonCodeList)
            {
                var code = monCode.Code ?? monCode.MonCode ?? string.Empty;
                if (snapshotDict.TryGetValue(code, out var verified) && monCode.IsVerify != verified)
                {
                    monCode.IsVerify = verified;
                    updateCount++;
                }
            }
        }

        // Only codes marked as verified are sent to SetVerifyStatusAsync with true; codes
        // unchecked in the drawer are not part of that call.
        var verifiedCodes = snapshot.Where(s => s.IsVerified).Select(s => s.Code).ToList();

        if (IsEdit)
        {
            if (!string.IsNullOrEmpty(OrdMain?.OrderNo))
            {
                try
                {
                    var tenantId = CurrentUser.TenantId;
                    var orderNo = OrdMain.OrderNo;
                    var verifiedCnt = await Task.Run(() => TradeMoncodeDal.SetVerifyStatusAsync(tenantId, orderNo, verifiedCodes, true));
                    await MessageService.Success($"核验状态已保存 ({verifiedCnt} 条)");
                }
                catch (Exception ex)
                {
                    await MessageService.Error($"保存核验失败: {ex.Message}");
                }
            }
        }
        else
        {
            // For a new order the changes exist only in each row's MonCodeList and are persisted
            // when the order is saved.
            await MessageService.Success($"核验状态已应用 ({verifiedCodes.Count} 条)，单据保存后生效");
        }

        StateHasChanged();
    }

    /// <summary>
    /// 打开阿里医药数据导入抽屉
    /// </summary>
    private async Task OnOpenTraceImportClick()
    {
        if (UcTraceImportDrawer != null)
        {
            await UcTraceImportDrawer.OpenAsync();
        }
    }

    /// <summary>
    /// 接收导入结果并合并到现有采购单。
    /// 规则：①导入结果带有供应商时写入主表供应商；②已存在商品(GoodCode+BatchNo重复)跳过，
    /// 其余由导入生成的明细并入列表。
    /// </summary>
    private async Task OnTraceImportConfirmed(TraceCodeImportResult result)
    {
        if (result == null)
            return;

        // ① 供应商：导入结果带有供应商时写入主表
        if (!string.IsNullOrEmpty(result.SupplierId))
        {
            // A supplier from the import replaces the current supplier; an empty one leaves it
            // unchanged.
            OrdMain.SupplierId = result.SupplierId;
        }

        // ② 合并明细：GoodCode + BatchNo 已存在的跳过；其余由导入产生的全部并入
        if (result.BuyinDetails != null)
        {
            foreach (var detail in result.BuyinDetails)
            {
                // The match is on exact GoodCode and BatchNo. Because each accepted detail is
                // added to OrdList before the next iteration, duplicates within the same import
                // are also skipped.
                var exists = OrdList.Any(d =>
                    d.GoodCode == detail.GoodCode && d.BatchNo == detail.BatchNo);
                if (exists)
                    continue;

                // OrderNo may still be empty for a new order; PrepareSaveDataAsync stamps it again
                // at save time.
                detail.OrderNo = OrdMain.OrderNo;
                detail.SupplierId = OrdMain.SupplierId;
                ApplyDictDefaults(detail);
                OrdList.Add(detail);
                AddedGoodCodes.Add(detail.GoodCode);
            }
        }

        // The total is refreshed after merging, and InvokeAsync schedules the re-render on the
        // component's dispatcher.
        OrdMain.TotalAmt = TotalAmount;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Toggles whether the remark area is shown.
    /// </summary>
    private void OnToggleRemarkClick() => ShowRemark = !ShowRemark;
    /// <summary>
    /// Goes back to the list page without saving.
    /// </summary>
    private void OnBackClick() => NavigationManager.NavigateTo("/management/purchase-in", false, false);
    #endregion
}
