/*
 * Runs the point-of-sale cart for the pharmacy sale page. Goods are added through a chain of
 * expiry, stock, prescription, special-drug and interaction checks. Quantities and prices are
 * edited through a numpad or the grid. Rows can be removed, traditional Chinese medicine formulas
 * are applied with dose scaling, special-drug and prescription records are collected before
 * checkout, and orders can be hung and resumed. All cart state lives in Session, CartService
 * supplies the rules and builds rows, and Dialogs collects confirmations. Most handlers end with
 * DataVersion++, SyncSecondScreen and StateHasChanged so the table, child components and second
 * screen redraw. Registration and prescription data travel as bracketed tags in Remark strings,
 * and the checkout step looks for those tags so it does not ask twice.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Jalvanor.Erp.Windows.Service.Pages.Pos.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using Button = AntDesign.Button;
using DateTime = System.DateTime;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos;

public partial class PosMain : ComponentBase, IDisposable
{
    #region Ant Design UI 逻辑 (购物车 Table)

    /// <summary>将商品添加到购物车（兼容 PosNumpad / PosKeyboardHelper / 扫码 / 直接点击）</summary>
    private async Task AddGoodsToCart(GoodsBaseinfoEntity goods, GoodsBatchEntity? preselectedBatch = null)
    {
        // Every check runs before Session.AddDetail. Each blocking branch returns from inside the
        // try, so a rejected item skips the DataVersion, second-screen and render refresh at the
        // end of the method. Only a successful add or a caught exception reaches that refresh.
        try
        {
            // ===== 拦截链前置：有效期/库存/处方药/特殊管理药（先于 AddDetail，避免脏数据混入）=====

            // --- 有效期拦截（近效期需用户确认；已过期需管理员锁销售） ---
            var batch = preselectedBatch ?? await CartService.GetFirstBatchAsync(goods.GoodCode);
            // A batch passed in by the caller wins over the first batch looked up by GoodCode.
            // That one batch feeds the expiry check, the stock check and BuildSaleDetail, so all
            // three work on the same batch.
            var expiry = CartService.CheckExpiry(batch);
            // Batches flagged ShouldBlockSale stop here with no dialog. Batches flagged
            // NeedsAlert, which per the cancel message can include expired ones, are only prompted
            // further down.
            if (expiry.ShouldBlockSale)
            {
                await PlayAudioAsync("scanFail");
                await Message.Warning(
                    $"已过期不可销售: {goods.GoodName} (批次{expiry.BatchNo} 有效期 {expiry.UsefulDate:yyyy-MM-dd})");
                // Focus goes back to the search box so the next scan lands there. A focus failure
                // is swallowed so a blocked item never turns into an error toast.
                try { await SearchInputRef.FocusAsync(); } catch { }
                return;
            }

            // 库存兜底：批次库存 ≤ 0 且不允许负库存销售时拦截
            if (batch is not null && batch.StockQuantity <= 0 && !CartService.IsNegativeStockSaleAllowed())
            {
                await PlayAudioAsync("scanFail");
                await Message.Warning(
                    $"库存不足，禁止销售: {goods.GoodName} (批次{batch.BatchNo} 库存 {batch.StockQuantity})");
                try { await SearchInputRef.FocusAsync(); } catch { }
                return;
            }

            // 处方药门禁（OpenSaleOfRxDrugInRs）
            if (CartService.IsRxSaleBlocked()
                && PosCategoryBadge.IsRxDrug(goods.GoodType, goods.DrugType))
            {
                await PlayAudioAsync("scanFail");
                await Message.Warning($"已开启「不允许销售处方药」，处方药 {goods.GoodName} 不能在收银端销售");
                try { await SearchInputRef.FocusAsync(); } catch { }
                return;
            }

            // The expiry prompt comes after all hard blocks, so the cashier is never asked to
            // confirm an item that would be refused anyway.
            if (expiry.NeedsAlert)
            {
                await PlayAudioAsync("expiryWarning");
                var confirmed = await Dialogs.PromptExpiryAlertAsync(goods.GoodName, expiry.BatchNo, expiry.UsefulDate);
                if (!confirmed)
                {
                    SearchService.ShowMessage(
                        expiry.IsExpired ? "已拦截过期药品: " + goods.GoodName : "已取消近效期药品: " + goods.GoodName, isError: true);
                    try { await SearchInputRef.FocusAsync(); } catch { }
                    return;
                }
            }

            // --- 销售提示（处方药 / 特殊药品开关）：拉起全局 AlertDialog 二次确认 ---
            if (CartService.IsSalePromptEnabled())
            {
                var isRx = PosCategoryBadge.IsRxDrug(goods.GoodType, goods.DrugType);
                var isSpecial = PosCartService.IsSpecialDrugName(goods.GoodName);
                if (isRx || isSpecial)
                {
                    // A prescription drug whose name also matches the special-drug list gets the
                    // combined reason; an Rx-only item gets the Rx text, and a name match alone
                    // gets the special-drug text.
                    var hintReason = isRx && isSpecial ? "处方药 / 特殊管理药品" : isRx ? "处方药" : "特殊管理药品";
                    await PlayAudioAsync("expiryWarning");
                    var confirmed = await Dialogs.PromptSpecialHintAsync(goods.GoodName, hintReason);
                    if (!confirmed)
                    {
                        await PlayAudioAsync("scanFail");
                        SearchService.ShowMessage(
                            $"已取消: {goods.GoodName} ({hintReason}销售提示)", isError: true);
                        try { await SearchInputRef.FocusAsync(); } catch { }
                        return;
                    }
                }
            }

            // --- 特殊药品登记姓名（补方药品名 + 主表记录） ---
            // IsSpecialDrugEnabled / IsSpecialDrug 判定统一委托给 PosCartService，避免趋同代码
            PosSpecialDrugRegister.SpecialDrugRegistration? specialDrugReg = null;
            // The registration dialog returns null on cancel, which aborts the add. A non-null
            // registration is kept and later written into the row's Remark as a tagged line.
            if (CartService.IsSpecialDrug(goods))
            {
                await PlayAudioAsync("expiryWarning");
                specialDrugReg = await Dialogs.PromptSpecialDrugAsync(goods.GoodName);
                if (specialDrugReg is null)
                {
                    await PlayAudioAsync("scanFail");
                    SearchService.ShowMessage("已取消特殊药品: " + goods.GoodName + " (未完成实名登记)", isError: true);
                    try { await SearchInputRef.FocusAsync(); } catch { }
                    return;
                }
            }

            // --- 拆零：根据当前模式选择单位（UnitMode）---
            var useSplitUnit = IsChaiLingMode;
            // Split-unit mode falls back to whole packs when the goods lack the split flag, a
            // positive split rate, a positive split price or a split unit name. The message is
            // informational, not an error.
            if (useSplitUnit)
            {
                if (!goods.IsAllowChaiLing || goods.ChaiLingRate <= 0 || goods.ChaiLingSalePrice <= 0 || string.IsNullOrEmpty(goods.ChaiLingUnit))
                {
                    useSplitUnit = false;
                    SearchService.ShowMessage($"{goods.GoodName} 未启用拆零，已按整包装加入", false);
                }
            }

            // --- 配伍禁忌检测 (IsDrugInteractionCheck) ---
            // 扫描当前购物车中所有药品与新添加药品的相互作用。
            // 触发时弹窗要求营业员确认（放行 / 取消）。
            if (CartService.IsDrugInteractionCheckEnabled())
            {
                // Interactions are checked against the rows already in Session.Details, before the
                // new row is added, so the new item is not compared with itself.
                var interactions = CartService.CheckDrugInteractions(goods, Session.Details);
                if (interactions.Count > 0)
                {
                    await PlayAudioAsync("expiryWarning");
                    var continueConfirmed = await Dialogs.PromptDrugInteractionAsync(interactions);
                    if (!continueConfirmed)
                    {
                        SearchService.ShowMessage("已取消: " + goods.GoodName + " (配伍禁忌)", isError: true);
                        try { await SearchInputRef.FocusAsync(); } catch { }
                        return;
                    }
                }
            }

            // 构建特殊药品登记追加信息（写入 Remark，便于后续导出 & 追溯）
            // 注意：上方 PromptSpecialDrugAsync 已校验 IsSpecialDrugEnabled 再唤起对话框，
            // 此处 specialDrugReg 非空即可推断已开启登记，无需再读开关。
            var specialLine = specialDrugReg is not null
                ? $"[特殊药品登记] 购买人:{specialDrugReg.BuyerName} 身份证:{specialDrugReg.IdCardNo} 营业员:{specialDrugReg.StaffName} 时间:{specialDrugReg.RegisterTime:yyyy-MM-dd HH:mm}"
                : null;

            // 所有校验通过，构建零售清单（批次已上方取好）
            var detail = CartService.BuildSaleDetail(goods, batch, useSplitUnit, Session.Member,
                Session.Main?.OrderNo, prescriptionRemark: null, specialDrugRemark: specialLine);

            // 若扫码获得了申报追溯码，挂到本次加入的明细上
            if (!string.IsNullOrEmpty(PendingTraceCode))
            {
                // A pending scanned trace code is attached in two places. It is appended to Remark
                // as a tagged line after any special-drug line, and it is added as one verified
                // trade-code record with quantity 1, keyed by the detail's Id, code, batch and
                // unit mode.
                var traceLine = "[追溯码] " + PendingTraceCode;
                detail.Remark = string.IsNullOrEmpty(detail.Remark) ? traceLine : detail.Remark + " " + traceLine;
                detail.MonCodeList ??= new List<TradeMoncodeEntity>();
                detail.MonCodeList.Add(new TradeMoncodeEntity
                {
                    Id = Guid.NewGuid(),
                    ListId = detail.Id.ToString(),
                    GoodCode = detail.GoodCode,
                    BatchNo = detail.BatchNo,
                    MonCode = PendingTraceCode,
                    Code = PendingTraceCode,
                    Quantity = 1,
                    IsVerify = true,
                    IsChaiLing = detail.IsChaiLing
                });
            }

            Session.AddDetail(detail);
            SelectedIndex = Session.Details.Count - 1; // 默认选中刚添加的
            // Looks up the first non-gift row with the same code, batch and unit mode, falling
            // back to the new detail. The stock warning then sees whichever matching row is first
            // in the cart.
            var merged = Session.Details.FirstOrDefault(d =>
                !PosSaleSessionService.IsGiftRow(d) && d.GoodCode == detail.GoodCode && d.BatchNo == detail.BatchNo && d.IsChaiLing == detail.IsChaiLing);
            WarnIfQuantityOverStock(merged ?? detail);
            // 即时套用已启用满减促销
            await Session.ApplyPromotionsAsync();
            await PlayAudioAsync("scanSuccess");

            // 提示反馈 + 入最近使用（已实名登记的特殊药品追加标记）
            var feedback = CartService.BuildAddFeedback(goods, Session.Details.Last(), useSplitUnit,
                hasPrescription: false, hasSpecialDrug: specialDrugReg is not null, batch: batch);
            SearchService.ShowMessage(feedback, false);
            SearchService.RecordRecentAdd(goods.GoodName);

            // Called without await, so related goods load while this method goes on to its
            // refresh.
            LoadRelatedGoodsAsync(goods);
        }
        catch (Exception ex)
        {
            // Any exception from lookups, dialogs or the session is reported as a failed add. The
            // refresh below still runs, so the table reflects whatever state the session reached.
            await PlayAudioAsync("error");
            await Message.Error("商品添加失败: " + ex.Message);
        }

        DataVersion++;
        SyncSecondScreen();
        StateHasChanged();
    }

    /// <summary>清除主搜索框事件</summary>
    private void OnCloseDropdownClick()
    {
        SearchService.CloseDropdown();
    }

    /// <summary>下拉框关闭按钮</summary>
    private async Task OnCloseSearchModalClick()
    {
        // Browse paging is reset to page 1 with no total, so a reopened dropdown starts fresh.
        // Focus then returns to the search box.
        SearchService.CloseDropdown();
        BrowseTotalCount = 0;
        BrowsePageIndex = 1;
        StateHasChanged();
        try { await SearchInputRef.FocusAsync(); } catch { }
    }

    /// <summary>分类 chip 选择：设置 ActiveCategory + 触发全库分类浏览（情况A）</summary>
    private async Task OnCategorySelected(GoodsType? category)
    {
        // Changing the category resets paging before searching page 1. autoAddIfExact is false, so
        // results are listed for browsing instead of an exact hit being added.
        SearchService.ActiveCategory = category;
        BrowseTotalCount = 0;
        BrowsePageIndex = 1;
        await RunUnifiedSearchAsync(pageIndex: 1, autoAddIfExact: false);
    }

    /// <summary>名称超 8 字截断处理（中文逐字省略号规范）</summary>
    private static string TruncateName(string name)
    {
        // Counts UTF-16 characters. A 10-character name becomes its first 8 characters plus '…', 9
        // in total; names of 8 or fewer are returned unchanged.
        if (name.Length <= 8) return name;
        return name.Substring(0, 8) + "…";
    }

    /// <summary>
    /// 数量校验反馈：明细数量 > 可用库存（分装时为拆零可用库存）时发出提示。
    /// 不阻断操作——结算时由 SaleOrderStockValidator（BP070）再次拦截关卡。
    /// </summary>
    private void WarnIfQuantityOverStock(SaleListDto? detail)
    {
        // Null input is ignored, so callers can pass a lookup result directly.
        if (detail == null) return;

        // Split-unit rows compare against split-unit stock. A split row with ChaiLingStockQuantity
        // 5 and Quantity 7 warns, while Quantity 5 does not. Stock of 0 or less never warns here.
        var avail = detail.IsChaiLing ? detail.ChaiLingStockQuantity : detail.StockQuantity;
        if (avail <= 0 || detail.Quantity <= avail) return;

        var unit = detail.IsChaiLing ? "拆零" : "";
        // The tail text tells the cashier, based on the negative-stock setting, whether checkout
        // will refuse the sale. The toast shows for 4000 ms.
        var tail = CartService.IsNegativeStockSaleAllowed()
            ? "（已允许负库存销售）"
            : "，结算时将被拦截";
        UcToast?.Warning(
            $"{detail.GoodName} 销售数量 {detail.Quantity}{detail.GoodsUnit} 已超{unit}可用库存 {avail}{detail.GoodsUnit}{tail}",
            4000);
    }

    /// <summary>+ 按钮：数量 +1</summary>
    private async Task OnIncrementQtyClick(int index)
    {
        // Out-of-range indexes, for example from a click on a row that was just removed, are
        // ignored.
        if (index < 0 || index >= Session.Details.Count) return;
        var detail = Session.Details[index];
        await Session.IncrementQuantityAsync(detail);
        WarnIfQuantityOverStock(detail);
        DataVersion++;
        SyncSecondScreen();
        StateHasChanged();
    }

    /// <summary>- 按钮：数量 -1，扣到 0 验证删除</summary>
    private async Task OnDecrementQtyClick(int index)
    {
        if (index < 0 || index >= Session.Details.Count) return;
        // The decrement may remove the row at zero, so SelectedIndex is clamped afterwards; an
        // emptied cart leaves SelectedIndex at -1.
        await Session.DecrementQuantityAsync(Session.Details[index]);
        DataVersion++;
        if (SelectedIndex >= Session.Details.Count) SelectedIndex = Session.Details.Count - 1;
        SyncSecondScreen();
        StateHasChanged();
    }

    /// <summary>点击单元格数量 → 弹出 PosNumpad 数量模式</summary>
    private void OnStartEditQtyClick(int index)
    {
        if (index < 0 || index >= Session.Details.Count) return;
        // Closes any grid edit first so only one edit is active, then points EditingIndex at this
        // row. OnNumpadConfirmClick reads EditingIndex and NumpadMode to route the entered value.
        CancelInlineEdits();
        SelectedIndex = index;
        EditingIndex = index;
        NumpadMode = PosNumpad.NumpadMode.Quantity;
        NumpadLabel = Session.Details[index].GoodName;
        NumpadInitialValue = Session.Details[index].Quantity.ToString();
        ShowNumpad = true;
    }

    /// <summary>点击单元格售价 → 弹出 PosNumpad 价格模式</summary>
    private void OnStartEditPriceClick(int index)
    {
        if (index < 0 || index >= Session.Details.Count) return;
        CancelInlineEdits();
        SelectedIndex = index;
        EditingIndex = index;
        NumpadMode = PosNumpad.NumpadMode.Price;
        NumpadLabel = Session.Details[index].GoodName;
        // The price is pre-filled with two decimals, so 12.5 shows as 12.50, while quantity above
        // uses its plain ToString.
        NumpadInitialValue = Session.Details[index].Price.ToString("F2");
        ShowNumpad = true;
    }

    /// <summary>表内编辑提交（数量列的下拉选项选择后触发，兼容旧的行内下拉交互）</summary>
    private async Task OnQtyCommitFromGridClick(string qtyStr)
    {
        // Acts only while a quantity grid edit is open on a valid row; otherwise the edit state is
        // reset and nothing changes.
        if (!IsEditingQty || EditingIndex < 0 || EditingIndex >= Session.Details.Count)
        {
            CancelInlineEdits(); return;
        }
        // Only positive integers are applied. '0', '-1', '1.5' or text leave the quantity
        // untouched but still close the edit below.
        if (int.TryParse(qtyStr, out var qty) && qty > 0)
        {
            var detail = Session.Details[EditingIndex];
            await Session.SetQuantityAsync(detail, qty);
            WarnIfQuantityOverStock(detail);
            DataVersion++;
        }
        CancelInlineEdits();
        SyncSecondScreen();
        StateHasChanged();
        try { await SearchInputRef.FocusAsync(); } catch { }
    }

    /// <summary>表内编辑提交（价格列的下拉选项选择后触发，兼容旧的行内下拉交互）</summary>
    private async Task OnPriceCommitFromGridClick(string priceStr)
    {
        if (!IsEditingPrice || EditingIndex < 0 || EditingIndex >= Session.Details.Count)
        {
            CancelInlineEdits(); return;
        }
        // Zero is an accepted price, and parsing follows the current culture's decimal format. A
        // price below cost is refused only when ValidateFavorablePrice rejects it.
        if (decimal.TryParse(priceStr, out var price) && price >= 0)
        {
            var detail = Session.Details[EditingIndex];
            // 优惠价不低于进价校验（IsFavorablePriceNoLowerThanCost）
            if (!CartService.ValidateFavorablePrice(price, detail.CostPrice))
            {
                await PlayAudioAsync("scanFail");
                await Message.Warning($"已开启「优惠价不低于进价」，{detail.GoodName} 售价不能低于进价 ¥{detail.CostPrice:N2}");
            }
            else
            {
                await Session.SetPriceAsync(detail, price);
                DataVersion++;
            }
        }
        // The edit state is cleared on every path, whether the value was accepted, refused or
        // unparsable.
        CancelInlineEdits();
        SyncSecondScreen();
        StateHasChanged();
        try { await SearchInputRef.FocusAsync(); } catch { }
    }

    /// <summary>取消所有行内编辑态（保持按钮显示，浮窗隐藏）</summary>
    private void CancelInlineEdits()
    {
        IsEditingQty = false;
        IsEditingPrice = false;
        EditingIndex = -1;
    }

    /// <summary>数字键盘确认：根据 NumpadMode 分发到数量或价格</summary>
    private async Task OnNumpadConfirmClick(string value)
    {
        // The numpad is hidden before validating, so it closes even when its target row has since
        // been removed. Unlike the grid commits, IsEditingQty and IsEditingPrice are not checked;
        // NumpadMode alone picks the branch.
        ShowNumpad = false;
        if (EditingIndex < 0 || EditingIndex >= Session.Details.Count)
        {
            CancelInlineEdits(); return;
        }
        if (NumpadMode == PosNumpad.NumpadMode.Quantity)
        {
            // Same rule as the grid commit: only positive integers are applied.
            if (int.TryParse(value, out var qty) && qty > 0)
            {
                var qtyDetail = Session.Details[EditingIndex];
                await Session.SetQuantityAsync(qtyDetail, qty);
                WarnIfQuantityOverStock(qtyDetail);
            }
        }
        else
        {
            // Any mode other than Quantity is treated as a price edit, with the same non-negative
            // and below-cost checks as the grid commit.
            if (decimal.TryParse(value, out var price) && price >= 0)
            {
                var priceDetail = Session.Details[EditingIndex];
                // 优惠价不低于进价校验（IsFavorablePriceNoLowerThanCost）
                if (!CartService.ValidateFavorablePrice(price, priceDetail.CostPrice))
                {
                    await PlayAudioAsync("scanFail");
                    await Message.Warning($"已开启「优惠价不低于进价」，{priceDetail.GoodName} 售价不能低于进价 ¥{priceDetail.CostPrice:N2}");
                }
                else
                {
                    await Session.SetPriceAsync(priceDetail, price);
                }
            }
        }
        DataVersion++;
        CancelInlineEdits();
        SyncSecondScreen();
        StateHasChanged();
        try { await SearchInputRef.FocusAsync(); } catch { }
    }

    /// <summary>数字键盘取消</summary>
    private async Task OnNumpadCancelClick()
    {
        ShowNumpad = false;
        CancelInlineEdits();
        StateHasChanged();
        try { await SearchInputRef.FocusAsync(); } catch { }
    }

    /// <summary>移除指定行</summary>
    private async Task OnRemoveDetailClick(int index)
    {
        if (index >= 0 && index < Session.Details.Count)
        {
            // SelectedIndex is clamped to the new row count right after removal; an emptied cart
            // gives -1. Promotions are then recomputed.
            Session.RemoveDetail(Session.Details[index]);
            DataVersion++;
            if (SelectedIndex >= Session.Details.Count) SelectedIndex = Session.Details.Count - 1;
            // 移除明细后重算满减促销，促销赠品随之回滚
            await Session.ApplyPromotionsAsync();
            await PlayAudioAsync("itemRemoved");
            SyncSecondScreen();
            StateHasChanged();
        }
    }

    /// <summary>结算 → 跳转结算页</summary>
    private async Task OnSettleClick()
    {
        // An empty cart never reaches checkout. The prescription step can also stop navigation,
        // leaving the cashier on the cart.
        if (Session.Details.Count == 0) return;
        if (!await EnsurePrescriptionForCheckoutAsync()) return; // 特殊药品处方采集（取消则终止结算）
        Navigation.NavigateTo("/pos/checkout", forceLoad: false);
    }

    /// <summary>支付宝 / 微信 扫码收款 → 跳转结算页并自动发起扫码收款</summary>
    private async Task OnSettleScanClick()
    {
        if (Session.Details.Count == 0) return;
        if (!await EnsurePrescriptionForCheckoutAsync()) return;
        // The method query value tells the checkout page which payment flow to start. forceLoad
        // false keeps in-app navigation, so the page is not reloaded from the server.
        Navigation.NavigateTo("/pos/checkout?method=scan", forceLoad: false);
    }

    /// <summary>医保结算 → 跳转结算页并自动发起医保扫码支付</summary>
    private async Task OnSettleMedicalClick()
    {
        if (Session.Details.Count == 0) return;
        if (!await EnsurePrescriptionForCheckoutAsync()) return;
        Navigation.NavigateTo("/pos/checkout?method=medical", forceLoad: false);
    }

    #endregion Ant Design UI 逻辑 (购物车 Table)

    #region 中药比例/剂数

    /// <summary>是否启用中药比例/剂数（IsRatioSale）。未启用时中药行按常规药品处理、不出现剂数联动。</summary>
    private bool IsRatioSaleEnabled
    {
        get
        {
            // Any failure while reading settings counts as disabled, so a missing context does not
            // break rendering.
            try { return SystemContext?.Settings?.IsRatioSale ?? false; }
            catch { return false; }
        }
    }

    /// <summary>剂数变化 → 联动按比例调整中药行零售量（同倍率缩放，手改行保持不受影响）。</summary>
    private async Task OnChineseMedicineRatioChanged(int dose)
    {
        // Scaling is done inside the session; this handler only refreshes the views.
        await Session.ApplyChineseMedicineRatioAsync(dose);
        DataVersion++;
        SyncSecondScreen();
        StateHasChanged();
    }

    #endregion

    #region 方剂（处方抓药配方）

    /// <summary>当前购物车中所有中药行（GoodType == 中药 或 DrugType == 中药 等）。</summary>
    private List<SaleListDto> TcmCartItems
        => Session.Details.Where(PosSaleSessionService.IsChineseMedicineRow).ToList();

    /// <summary>工具栏"方剂"按钮或快捷键触发：打开 PosTcmFormulaDrawer。</summary>
    private void OnOpenFormulaClick()
    {
        ShowTcmFormulaDrawer = true;
        DataVersion++;   // 强制子组件重取 TcmCartItems（跨组件同引用列表的引用相等性不可靠）
        StateHasChanged();
    }

    /// <summary>PosTcmFormulaDrawer Close 回调：关闭抽屉并恢复搜索框焦点。</summary>
    private async Task OnTcmFormulaCloseClick()
    {
        ShowTcmFormulaDrawer = false;
        DataVersion++;
        StateHasChanged();
        await RestoreFocusToSearch();
    }

    /// <summary>
    /// PosTcmFormulaDrawer Apply 回调：把处方小项克数按"每剂"应用到购物车。
    /// 策略：先清空现有中药行，再按 GoodCode 逐项加入并按剂数缩放。
    /// </summary>
    private async Task OnTcmFormulaApply(PosTcmFormulaDrawer.TcmFormulaApplyArgs args)
    {
        // A null argument from the drawer is ignored.
        if (args == null) return;
        // Cart lines are replaced first, so the prescription record built below describes the
        // formula now in the cart.
        await ApplyTcmFormulaToCartAsync(args.Items, args.DoseCount);

        // 可选登记处方主表（经 Session.PendingRcpInfo，下一单结算后随单落库）
        if (args.RegisterRcp && args.Formula is { } f && Session.Main != null)
        {
            // 处方摘要也附加到 Remark 上（打印小票可见）
            var rcpLine = $"[处方] 方剂:{f.FormulaName} 购药人:{f.BuyerName} 性别:{(f.BuyerGender ? "男" : "女")} 身份证:{f.BuyerIdNo} 医师:{f.DoctorName} 诊断:{f.Diagnosis} 审方:{f.ReviewPharmacist} 调配:{f.DispensePharmacist}";
            // The '[处方]' tag in the main Remark also lets EnsurePrescriptionForCheckoutAsync treat
            // the order as already having a prescription and skip its own prompt.
            Session.Main.Remark = string.IsNullOrEmpty(Session.Main.Remark) ? rcpLine : Session.Main.Remark + " " + rcpLine;

            // Each apply with registration replaces any earlier pending record, and an unset
            // OrderTime falls back to the current time. For Remark, a diagnosis of 'cold' with no
            // extra remark yields '诊断:cold' after the trailing space is trimmed.
            Session.PendingRcpInfo = new RcpforsaleDto
            {
                SaleOrderNo = Session.Main.OrderNo,
                OrderTime = Session.Main.OrderTime == default ? DateTime.Now : Session.Main.OrderTime,
                IsInnerRcp = false,
                ClientName = f.BuyerName ?? string.Empty,
                Sex = f.BuyerGender,
                Age = f.BuyerAge,
                IDNum = f.BuyerIdNo ?? string.Empty,
                Contact = f.BuyerPhone ?? string.Empty,
                HospitalName = f.HospitalName ?? string.Empty,
                DoctName = f.DoctorName ?? string.Empty,
                DeployName = f.DispensePharmacist ?? string.Empty,
                PartyMemberName = f.ReviewPharmacist ?? string.Empty,
                RcpContent = f.DecoctMethod ?? string.Empty,
                CfNo = f.FormulaName ?? string.Empty,
                Remark = !string.IsNullOrWhiteSpace(f.Diagnosis)
                    ? ("诊断:" + f.Diagnosis + " " + (f.Remark ?? "")).Trim()
                    : (f.Remark ?? string.Empty),
                OperatorId = CurrentUser?.UserCode ?? string.Empty,
                OperatorName = CurrentUser?.UserName ?? string.Empty
            };
        }

        // Closing and focus restore happen only when the drawer asks to close; otherwise it stays
        // open for further changes.
        if (args.CloseAfter)
        {
            ShowTcmFormulaDrawer = false;
        }
        DataVersion++;
        SyncSecondScreen();
        StateHasChanged();
        if (args.CloseAfter)
        {
            try { await SearchInputRef.FocusAsync(); } catch { }
        }
    }

    /// <summary>
    /// 将处方小项按每剂用量加入购物车：先清空现有中药行，
    /// 再按 GoodCode 逐项加入并按剂数缩放。
    /// </summary>
    private async Task ApplyTcmFormulaToCartAsync(List<TcmFormulaItemDto> items, int doseCount)
    {
        // A null item list does nothing, and a dose count of 0 or below is treated as 1.
        if (items == null) return;
        if (doseCount < 1) doseCount = 1;

        // 缩放沿用"重新基于 .bak 整体缩放"基线：先清空购物车中现有中药行（含可能处于缩放置的旧行），
        // 再按当前剂数把处方小项整体加入并统一缩放，最终购物车中只留 1 份 × doseCount 的处方。
        Session.ClearChineseMedicineLines();

        // Items with an empty code, or a code not found by GoodsDal, are skipped without a
        // message. These rows do not go through the expiry, stock, Rx and interaction checks of
        // AddGoodsToCart, and they always use whole-pack units.
        foreach (var it in items)
        {
            if (string.IsNullOrEmpty(it.GoodCode)) continue;
            var goods = GoodsDal.GetByGoodCode(it.GoodCode);
            if (goods == null) continue;
            // The batch may be null and is passed to BuildSaleDetail as it is.
            var batch = await CartService.GetFirstBatchAsync(it.GoodCode);
            var detail = CartService.BuildSaleDetail(goods, batch, false, Session.Member,
                Session.Main?.OrderNo, null, null);
            // 直接设定基准量为"每剂"，随后统一按剂数缩放
            var perDose = it.PerDoseQuantity < 1 ? 1 : it.PerDoseQuantity;
            // Per-dose amounts below 1 become 1. Both RatioBaseQuantity and Quantity start at one
            // dose, so the ratio call that follows scales each row from its single-dose base.
            detail.RatioBaseQuantity = perDose;
            detail.Quantity = perDose;
            Session.AddDetail(detail);
        }

        // 中药整方按剂数等比缩放（不改价）
        await Session.ApplyChineseMedicineRatioAsync(doseCount);
    }

    #endregion 方剂（处方抓药配方）

    #region 特殊药品 / 处方药 结算前置采集

    /// <summary>
    /// 结算前特殊管理药品与处方药补全信息。
    /// — 特殊药品：按品名匹配（IsSpecialDrugName）。登记开关 SpecialDrugMustRegId
    ///   开启且尚无【特殊药品登记】信息时弹实名登记表补摘要；取消则终止结算。
    /// — 处方：CanRegSaleRcpDrg 开启且存在处方药行，或 SpecialDrugMustRegRcp 开启且存在特殊药品行时，
    ///   强制登记处方（取消则终止结算）。
    /// 已存在对应标识/处方信息时直接放行，避免重复采集。
    /// </summary>
    private async Task<bool> EnsurePrescriptionForCheckoutAsync()
    {
        // With no main order record there is nothing to attach Remarks or a prescription record
        // to, so checkout proceeds.
        if (Session.Main == null) return true;

        // ---------------- 特殊药品登记 ----------------
        var mustRegId = false;
        var mustRegRcp = false;
        // A setting read that throws counts as off.
        try { mustRegId = SystemContext?.Settings?.SpecialDrugMustRegId ?? false; } catch { }
        try { mustRegRcp = SystemContext?.Settings?.SpecialDrugMustRegRcp ?? false; } catch { }
        // Special drugs are found by name match, and gift rows are excluded.
        var specialLines = Session.Details
            .Where(d => !PosSaleSessionService.IsGiftRow(d) && PosCartService.IsSpecialDrugName(d.GoodName))
            .ToList();
        var hasSpecial = specialLines.Count > 0;

        if (mustRegId && hasSpecial)
        {
            // Rows already tagged at add time are not asked again. The rest share one dialog and
            // all receive the same registration line; two untagged rows show '含 2 种特殊药品' and both
            // get the tag.
            var unregistered = specialLines
                .Where(d => string.IsNullOrEmpty(d.Remark) || !d.Remark.Contains("[特殊药品登记]"))
                .ToList();
            if (unregistered.Count > 0)
            {
                var dispName = unregistered.Count == 1
                    ? unregistered[0].GoodName
                    : $"含 {unregistered.Count} 种特殊药品";
                var reg = await Dialogs.PromptSpecialDrugAsync(dispName);
                if (reg == null) return false; // 用户取消 → 终止结算
                var line = $"[特殊药品登记] 购买人:{reg.BuyerName} 身份证:{reg.IdCardNo} 营业员:{reg.StaffName} 时间:{reg.RegisterTime:yyyy-MM-dd HH:mm}";
                foreach (var d in unregistered)
                    d.Remark = string.IsNullOrEmpty(d.Remark) ? line : d.Remark + " " + line;
            }
        }

        // ---------------- 代开传处方补摘要 ----------------
        var mustRegRx = false;
        try { mustRegRx = SystemContext?.Settings?.CanRegSaleRcpDrg ?? false; } catch { }

        // 统计处方药行数
        var rxCount = Session.Details.Count(d =>
            PosCategoryBadge.IsRxDrug(d.GoodType, d.DrugType));
        var mustReg = mustRegRx && rxCount > 0;
        // Proceeds without any prompt unless Rx registration applies to Rx rows, or prescription
        // registration applies to special-drug rows.
        if (!mustReg && !(mustRegRcp && hasSpecial)) return true;

        // 已有处方信息时直接放行
        if (Session.PendingRcpInfo != null) return true;
        // A '[处方]' tag already in the main Remark, written by the formula drawer or by an earlier
        // run of this method, also counts as done.
        if (!string.IsNullOrEmpty(Session.Main.Remark) && Session.Main.Remark.Contains("[处方]")) return true;

        string drugDisp;
        // When both rules apply, the Rx rows name the dialog. A single row shows its own name, and
        // several rows show a count.
        if (mustReg)
            drugDisp = rxCount == 1
                ? Session.Details.First(d => PosCategoryBadge.IsRxDrug(d.GoodType, d.DrugType)).GoodName
                : $"含 {rxCount} 种处方药";
        else
            drugDisp = specialLines.Count == 1
                ? specialLines[0].GoodName
                : $"含 {specialLines.Count} 种特殊药品";

        var rcpMandatory = mustReg || (mustRegRcp && hasSpecial);
        var rx = await Dialogs.PromptPrescriptionAsync(drugDisp, mandatory: rcpMandatory);
        if (rx == null)
        {
            if (rcpMandatory) return false;                 // 强制模式取消 → 终止结算
            return !Dialogs.PrescriptionPromptCancelled;    // 可选模式：用户取消则终止，否则放行
        }

        // Appends a '[处方]' summary to the main Remark, so a repeated checkout passes the checks
        // above without asking again.
        var line_ = $"[处方] 编号:{rx.PrescriptionNo} 患者:{rx.PatientName} 性别:{(rx.IsMale ? "男" : "女")} 年龄:{rx.Age} 身份证:{rx.PatientIdCard} 医院:{rx.HospitalName} 医师:{rx.DoctorName} 药师:{rx.PharmacistName} 用法:{rx.Dosage}";
        Session.Main.Remark = string.IsNullOrEmpty(Session.Main.Remark) ? line_ : Session.Main.Remark + " " + line_;

        // 登记处方单（随单落库）
        Session.PendingRcpInfo = new RcpforsaleDto
        {
            SaleOrderNo = Session.Main.OrderNo,
            OrderTime = Session.Main.OrderTime == default ? DateTime.Now : Session.Main.OrderTime,
            IsInnerRcp = false,
            ClientName = rx.PatientName ?? string.Empty,
            Sex = rx.IsMale,
            Age = rx.Age,
            IDNum = rx.PatientIdCard ?? string.Empty,
            HospitalName = rx.HospitalName ?? string.Empty,
            DoctName = rx.DoctorName ?? string.Empty,
            DeployName = rx.PharmacistName ?? string.Empty,
            RcpContent = rx.Dosage ?? string.Empty,
            CfNo = rx.PrescriptionNo ?? string.Empty,
            OperatorId = CurrentUser?.UserCode ?? string.Empty,
            OperatorName = CurrentUser?.UserName ?? string.Empty
        };
        return true;
    }

    #endregion 特殊药品 / 处方药结算前置采集

    #region 挂单功能

    /// <summary>挂单：将当前订单挂起，清空购物车</summary>
    private async Task OnHangOrderClick()
    {
        // An empty cart cannot be hung. After hanging, the toast reports the current number of
        // hung orders.
        if (Session.Details.Count == 0) return;
        await Session.HangCurrentOrderAsync();
        await PlayAudioAsync("hangOrder");
        SyncSecondScreen();
        SearchService.ShowMessage("已挂单", false);
        UcToast?.Warning($"已挂单 (共{Session.HangOrders.Count}笔)", 2000);
    }

    /// <summary>显示挂单列表</summary>
    private void OnShowHangListClick()
    {
        // The list opens only when at least one order is hung.
        if (Session.HangOrders.Count == 0) return;
        ShowHangOrderList = true;
    }

    /// <summary>取回挂单</summary>
    private async Task OnHangOrderResumeClick(HangOrderSnapshot order)
    {
        ShowHangOrderList = false;
        Session.ResumeOrder(order);
        // 挂单快照已含赠品行，补一次 Apply 校准促销状态
        await Session.ApplyPromotionsAsync();
        DataVersion++;
        SyncSecondScreen();
        // The snapshot's Summary is echoed so the cashier can confirm the right order came back.
        SearchService.ShowMessage($"已取回挂单 ({order.Summary})", false);
        StateHasChanged();
    }

    #endregion 挂单功能
}
