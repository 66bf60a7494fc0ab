/*
 * Event handlers for the POS checkout page cover held orders, recent-sales return and reorder,
 * clearing the cart with confirmation, a layered Escape key, member pick-up and pricing, member
 * toasts, the second screen, trace-code entry by scan, quick void and the search modal title. They
 * all work on the shared Session, which holds the cart rows, the member, the held orders and the
 * last completed order. Which overlay is visible is driven by the Show* flags, ActiveSlidePanel
 * and TraceScanTargetIndex. Each member change must reprice through CartService first and then
 * call Session.ApplyPromotionsAsync. Most overlay-closing paths end with RestoreFocusToSearch so
 * barcode scanner input keeps landing in the search box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Service.Pages.Pos.Components;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos;

/// <summary>
/// POS 收银主界面.
/// </summary>
public partial class PosMain : ComponentBase, IDisposable
{
    #region 内部方法

    #region 挂单 / 最近销售

    /// <summary>删除一条挂单；删完后关闭挂单列表.</summary>
    private void OnHangOrderDeleteClick(int index)
    {
        // Ignores a stale index, such as a double click after a row was already removed, instead
        // of letting RemoveAt throw. Rows after the removed one move down by one index.
        if (index < 0 || index >= Session.HangOrders.Count) return;

        Session.HangOrders.RemoveAt(index);
        // The list stays open while held orders remain and closes only once the last one is
        // deleted.
        if (Session.HangOrders.Count == 0)
        {
            ShowHangOrderList = false;
        }
        StateHasChanged();
    }

    /// <summary>关闭挂单列表.</summary>
    private async Task OnHangOrderListCloseClick()
    {
        ShowHangOrderList = false;
        // Closing hands keyboard focus back to the search box so the next scan goes to search
        // rather than to a removed element.
        await RestoreFocusToSearch();
    }

    /// <summary>打开最近销售面板.</summary>
    private void OnShowRecentSalesClick()
    {
        // ActiveSlidePanel holds a single value, so opening this panel replaces whatever slide
        // panel was open.
        ActiveSlidePanel = SlidePanel.RecentSales;
    }

    /// <summary>关闭侧滑面板.</summary>
    private async Task OnSlideCloseClick()
    {
        ActiveSlidePanel = SlidePanel.None;
        // The re-render runs before the focus call, so the panel is gone from the markup when
        // focus moves.
        StateHasChanged();
        await RestoreFocusToSearch();
    }

    /// <summary>最近销售面板「退货」— 跳转到该单的退货页.</summary>
    private void OnRecentSalesReturnClick(SaleMainDto order)
    {
        ActiveSlidePanel = SlidePanel.None;
        // The order number becomes the last path segment of the return route. Navigation stays
        // client-side and adds a history entry rather than replacing one.
        Navigation.NavigateTo("/pos/return/" + order.OrderNo, false, false);
    }

    /// <summary>最近销售面板「再来一单」— 清空购物车后按历史明细重新加购.</summary>
    private async Task OnRecentSalesReorderClick(SaleSearchInfoDto order)
    {
        // A null order or one without detail lines is ignored, and the panel stays open.
        if (order?.Details is null || order.Details.Count == 0) return;

        ActiveSlidePanel = SlidePanel.None;
        // The cart is emptied first, so a reorder replaces the current sale instead of merging
        // into it. An already empty cart skips the clear.
        if (Session.Details.Count > 0)
        {
            await Session.ClearAsync();
        }

        // The service adds lines to Session and returns how many goods it added. Zero sends
        // control to the warning branch.
        int addedCount = await CartService.ReorderFromDetailsAsync(order.Details, Session);

        if (addedCount > 0)
        {
            // Selects the last row, which is the most recently appended one.
            SelectedIndex = Session.Details.Count - 1;
            // Promotions are recalculated once, after all lines are in, so discounts see the whole
            // reordered cart.
            await Session.ApplyPromotionsAsync();
            await PlayAudioAsync("scanSuccess");
            UcToast?.Success($"已从历史订单添加 {addedCount} 种商品");
            SyncSecondScreen();
        }
        else
        {
            UcToast?.Warning("");
        }

        await RestoreFocusToSearch();
        StateHasChanged();
    }

    /// <summary>进入退货页面.</summary>
    private void OnReturnClick()
    {
        Navigation.NavigateTo("/pos/return", false, false);
    }

    #endregion 挂单 / 最近销售

    #region 购物车管理

    /// <summary>
    /// 清空购物车 — Shift+W，需要确认.
    /// </summary>
    private void OnClearClick()
    {
        // 空购物车静默忽略；已有商品时弹确认框，用户确认后才实际清空
        if (Session.Details.Count == 0) return;
        // Only raises the confirm dialog. The actual clearing happens in OnClearCartConfirmedClick
        // when the user confirms.
        ShowClearCartConfirm = true;
    }

    /// <summary>
    /// 清空购物车确认 — 用户点「确认清空」按钮后由 ConfirmDialog 触发.
    /// 这里仍保留 Details.Count == 0 判空，防御弹窗期间购物车已被其他路径清空.
    /// </summary>
    private async Task OnClearCartConfirmedClick()
    {
        ShowClearCartConfirm = false;
        if (Session.Details.Count == 0) return;

        await Session.ClearAsync();
        // -1 means no selected row. It must be reset because the old index would point past the
        // now empty Details.
        SelectedIndex = -1;
        // 清空购物车时同步关闭关联商品面板，避免空白容器残影
        ShowRelatedGoods = false;
        // DataVersion is bumped here, as after member changes and trace-code entry, to mark the
        // cart data as changed.
        DataVersion++;
        SyncSecondScreen();
        await RestoreFocusToSearch();
    }

    /// <summary>清空购物车确认取消.</summary>
    private async Task OnClearCartCancelClick()
    {
        ShowClearCartConfirm = false;
        await RestoreFocusToSearch();
    }

    /// <summary>
    /// ESC 键分发 — 关闭最顶层弹窗 / 抽屉 / 工具栏侧面板.
    /// 优先级：清空确认 → 中药方剂抽屉 → 各类药品提示弹窗 → 追溯码扫码 → 其他弹窗 → 侧滑面板 → 关联商品 → 搜索下拉.
    /// </summary>
    private async Task OnEscapeKeyClick()
    {
        // Each Escape press closes only the first open layer in this order and then returns. The
        // order of these checks is the priority order, so moving a block changes which overlay
        // wins.
        if (ShowClearCartConfirm)
        {
            ShowClearCartConfirm = false;
            StateHasChanged();
            return;
        }

        // Closing the formula drawer also bumps DataVersion, unlike the plain dialog flags below.
        if (ShowTcmFormulaDrawer)
        {
            ShowTcmFormulaDrawer = false;
            DataVersion++;
            StateHasChanged();
            return;
        }

        // The Dialogs prompts are closed through their Resolve or Cancel methods with false or
        // null, which is the same answer as declining, rather than by hiding a flag.
        if (Dialogs.ShowDrugInteraction)
        {
            Dialogs.ResolveDrugInteraction(false);
            return;
        }

        if (Dialogs.ShowSplitUnitChoice)
        {
            Dialogs.CancelSplitUnitChoice();
            return;
        }

        if (Dialogs.ShowExpiryAlert)
        {
            Dialogs.ResolveExpiryAlert(false);
            return;
        }

        if (Dialogs.ShowSpecialHint)
        {
            Dialogs.ResolveSpecialHint(false);
            return;
        }

        if (Dialogs.ShowTraceCodeAlert)
        {
            Dialogs.ResolveTraceCodeAlert(false);
            return;
        }

        if (Dialogs.ShowPrescription)
        {
            Dialogs.ResolvePrescription(null);
            return;
        }

        if (Dialogs.ShowSpecialDrugRegister)
        {
            Dialogs.ResolveSpecialDrug(null);
            return;
        }

        if (Dialogs.ShowDosageHint)
        {
            Dialogs.CloseDosageHint();
            return;
        }

        // Tab 数字键弹出的追溯码扫码输入弹窗
        if (ShowTraceScanInput)
        {
            // Clears TraceScanTargetIndex, which is what ShowTraceScanInput reads, and returns
            // focus to search.
            OnTraceScanCancelClick();
            return;
        }

        if (ShowNumpad)
        {
            ShowNumpad = false;
            StateHasChanged();
            return;
        }

        if (ShowMemberSearch)
        {
            ShowMemberSearch = false;
            // The member search is the only plain dialog here that restores search focus on
            // Escape. The others just re-render.
            await RestoreFocusToSearch();
            return;
        }

        if (ShowQuickRegister)
        {
            ShowQuickRegister = false;
            StateHasChanged();
            return;
        }

        if (ShowRecharge)
        {
            ShowRecharge = false;
            StateHasChanged();
            return;
        }

        if (ShowHangOrderList)
        {
            ShowHangOrderList = false;
            StateHasChanged();
            return;
        }

        if (ShowCashierSwitch)
        {
            ShowCashierSwitch = false;
            StateHasChanged();
            return;
        }

        if (ShowShortcutHelp)
        {
            ShowShortcutHelp = false;
            StateHasChanged();
            return;
        }

        if (ActiveSlidePanel != SlidePanel.None)
        {
            await OnSlideCloseClick();
            return;
        }

        if (ShowRelatedGoods)
        {
            ShowRelatedGoods = false;
            StateHasChanged();
            return;
        }

        // This is the lowest layer. When nothing is open, Escape does nothing at all.
        if (SearchService.ShowDropdown || SearchService.ShowNoResults)
        {
            OnCloseDropdownClick();
            return;
        }
    }

    #endregion 购物车管理


    #region 会员操作

    /// <summary>打开会员搜索弹窗.</summary>
    private void OnFindMemberClick()
    {
        // Clears any leftover keyword, so the toolbar path opens an empty search, unlike the
        // inline fallback which pre-fills it.
        PendingMemberSearchKeyword = string.Empty;
        ShowMemberSearch = true;
    }

    /// <summary>会员被选中.</summary>
    private async Task OnMemberSelected(MemberDto member)
    {
        ShowMemberSearch = false;
        PendingMemberSearchKeyword = string.Empty;
        // The member must be on Session before repricing, since the pricing pass is handed the
        // Session.
        Session.Member = member;
        // 按会员价覆盖零售价并重算促销
        await ApplyMemberPriceToAllDetails();
        DataVersion++;
        SearchService.ShowMessage($"会员: {member.MemberName} (余额¥{member.Balance:N2})", false);
        UcToast?.Success($"会员 {member.MemberName} 已识别");

        // 会员识别时若命中消费次数 / 累计消费里程碑，弹一次性祝贺 toast
        ShowMemberMilestoneToast(member);
        // 会员生日临近时弹友好 toast
        ShowMemberBirthdayToast(member);
        SyncSecondScreen();
        StateHasChanged();
    }

    /// <summary>关闭会员搜索弹窗.</summary>
    private async Task OnMemberSearchCloseClick()
    {
        ShowMemberSearch = false;
        PendingMemberSearchKeyword = string.Empty;
        await RestoreFocusToSearch();
    }

    /// <summary>清除当前会员.</summary>
    private async Task OnClearMemberClick()
    {
        // The member is dropped before reverting, so the repricing pass and promotions see a
        // member-less session.
        Session.Member = null;
        // 退回零售价并重算促销
        await RevertToRetailPriceAllDetails();
        DataVersion++;
        SyncSecondScreen();
        StateHasChanged();
    }

    /// <summary>
    /// 行内联想面板直接选中会员 — 复用 OnMemberSelected 全流程.
    /// </summary>
    private async Task OnInlineMemberSelectedClick(MemberDto member)
    {
        await OnMemberSelected(member);
    }

    /// <summary>
    /// 行内面板无结果时打开会员搜索弹窗 — 先设好 PendingMemberSearchKeyword，避免弹窗打开后丢失输入值.
    /// </summary>
    private void OnInlineMemberFallbackClick(string keyword)
    {
        // A null keyword is stored as empty, so the dialog never receives null.
        PendingMemberSearchKeyword = keyword ?? string.Empty;
        ShowMemberSearch = true;
        StateHasChanged();
    }

    #endregion 会员操作
    #region 会员消费里程碑提示

    /// <summary>
    /// 会员识别时检查是否达成消费次数 / 累计消费里程碑，达成则弹一次性 toast.
    /// 次数容差 +3 次，金额容差 5%.
    /// </summary>
    private void ShowMemberMilestoneToast(MemberDto? member)
    {
        if (member is null) return;

        // 消费次数里程碑
        int[] countMilestones = { 100, 50, 20, BrowsePageSize, 5 };
        // Count thresholds are tested from largest to smallest. The first one whose window
        // [threshold, threshold + 3) contains ConsumeCount shows the toast and ends the method.
        // For the fixed values, a count of 51 hits 50, while 53 hits none of them because 53 is
        // not below 53.
        foreach (int threshold in countMilestones)
        {
            if (member.ConsumeCount >= threshold && member.ConsumeCount < threshold + 3)
            {
                UcToast?.Success($"恭喜！第 {threshold} 次光临，感谢您的信赖", 4000);
                return;
            }
        }

        // 累计消费里程碑
        decimal[] amtMilestones = { 10000m, 5000m, 3000m, 1000m, 500m };
        // This is reached only when no count milestone fired, so at most one milestone toast
        // shows. The window is [threshold, threshold × 1.05). For example, 1040 hits 1000 because
        // it is below 1050, while 1060 misses 1000 and every smaller threshold.
        foreach (decimal threshold in amtMilestones)
        {
            if (member.TotalConsumeAmt >= threshold && member.TotalConsumeAmt < threshold * 1.05m)
            {
                UcToast?.Success($"恭喜！累计消费超过 ¥{threshold:N0}，感谢您的支持", 4000);
                return;
            }
        }
    }

    #endregion 会员消费里程碑提示

    #region 会员生日提示

    /// <summary>
    /// 会员生日当天或提前 N / 滞后 N 天内弹一次性 toast.
    /// 仅当 SystemSettings.IsBirthDay 为 true 时启用.
    /// </summary>
    private void ShowMemberBirthdayToast(MemberDto? member)
    {
        if (member is null) return;

        // 读取系统设置：开关 + 提前/滞后天数
        bool enabled;
        int befor, after;
        // Any exception while reading settings skips the toast silently. Negative day counts are
        // clamped to 0, and missing settings mean the feature is off.
        try
        {
            enabled = SystemContext?.Settings?.IsBirthDay ?? false;
            befor = Math.Max(0, SystemContext?.Settings?.BirthDayBefor ?? 0);
            after = Math.Max(0, SystemContext?.Settings?.BirthDayAfter ?? 0);
        }
        catch
        {
            return;
        }

        if (!enabled) return;

        // 没有保存生日（仍是 default）就跳过
        DateTime birthday = member.Birthday;
        // A default date or a year of 1900 or earlier is treated as no birthday recorded.
        if (birthday == default || birthday.Year <= 1900) return;

        DateTime today = DateTime.Today;

        // 把生日映射到“去年 / 今年 / 明年”各一次，挑距今最近的那一年（处理跨年窗口）
        DateTime? bestMatch = null;
        int bestDeltaDays = int.MaxValue;

        // The month and day are tried in last, this and next year, and the closest date wins. For
        // example, on Jan 2 with a Dec 30 birthday, last year's Dec 30 is 3 days away versus 362
        // days for this year's, so daysDiff becomes -3. The strict < keeps the earlier year on a
        // tie.
        for (int yearOffset = -1; yearOffset <= 1; yearOffset++)
        {
            DateTime candidate = MapBirthdayToYear(birthday, today.Year + yearOffset);
            int delta = Math.Abs((candidate - today).Days);
            if (delta < bestDeltaDays)
            {
                bestDeltaDays = delta;
                bestMatch = candidate;
            }
        }

        if (bestMatch is null) return;

        DateTime match = bestMatch.Value;
        int daysDiff = (match - today).Days; // > 0 还没到、0 今天、< 0 已过

        // 触发条件：今天 / 提前 N 天 / 滞后 N 天（含 N 边界）
        if (daysDiff > befor || -daysDiff > after) return;

        // A positive difference means the birthday is still ahead, zero means today and a negative
        // value means it has passed. The past case uses the absolute day count in its text.
        string countdown = daysDiff switch
        {
            0 => "今天生日，记得送上祝福",
            > 0 => $"{daysDiff} 天后生日（{match:M月d日}）",
            _ => $"生日刚过 {-daysDiff} 天（{match:M月d日}）",
        };

        UcToast?.Success($"🎂 会员 {member.MemberName} {countdown}", 4000);
    }

    /// <summary>把会员的出生月日映射到指定年份（处理 Feb 29 在非闰年的场景）.</summary>
    private static DateTime MapBirthdayToYear(DateTime birthday, int year)
    {
        // The day is clamped to the month length of the target year, so a Feb 29 birthday maps to
        // Feb 28 in a non-leap year instead of throwing in the DateTime constructor.
        int day = Math.Min(birthday.Day, DateTime.DaysInMonth(year, birthday.Month));
        return new DateTime(year, birthday.Month, day);
    }

    #endregion 会员生日提示

    #region 医院 / 医生

    /// <summary>获取默认医院名称.</summary>
    private string GetDefaultHospitalName()
    {
        // Any exception or a missing setting yields an empty string, so callers never get null.
        try { return SystemContext?.Settings?.Hospital ?? string.Empty; }
        catch { return string.Empty; }
    }

    /// <summary>获取默认医生姓名.</summary>
    private string GetDefaultDoctorName()
    {
        try { return SystemContext?.Settings?.Doct ?? string.Empty; }
        catch { return string.Empty; }
    }

    #endregion 医院 / 医生
    #region 会员价应用

    /// <summary>
    /// 会员就绪后：按会员价覆盖购物车 Details 并重算.
    /// 若开启「优惠价不低于进价」，会员价低于进价的商品按进价销售，并提示数量.
    /// 完成后调用 Session.ApplyPromotionsAsync 重算促销.
    /// </summary>
    private async Task ApplyMemberPriceToAllDetails()
    {
        // The service rewrites the row prices on Session and returns how many goods were held at
        // cost price because their member price was lower. A count of zero shows no warning.
        int skipped = CartService.ApplyMemberPriceToAllDetails(Session);
        if (skipped > 0)
        {
            UcToast?.Warning($"已开启「优惠价不低于进价」，{skipped} 种商品会员价低于进价，已按进价销售");
        }
        // Promotions are recalculated after the price overwrite, because they must be computed on
        // the new base prices.
        await Session.ApplyPromotionsAsync();
    }

    /// <summary>
    /// 会员卸下后：把购物车所有商品退回零售价并重算促销.
    /// </summary>
    private async Task RevertToRetailPriceAllDetails()
    {
        // Rows go back to retail price before promotions are recalculated, in the same order as
        // the member path.
        CartService.RevertToRetailPriceAllDetails(Session);
        await Session.ApplyPromotionsAsync();
    }

    #endregion 会员价应用

    #region 快速建档

    /// <summary>打开快速建档弹窗.</summary>
    private void OnQuickRegisterClick()
    {
        ShowQuickRegister = true;
    }

    /// <summary>新会员注册成功.</summary>
    private async Task OnQuickRegistered(MemberDto member)
    {
        ShowQuickRegister = false;
        Session.Member = member;
        // Uses the same repricing as OnMemberSelected. Unlike it, this path does not bump
        // DataVersion or show milestone and birthday toasts.
        await ApplyMemberPriceToAllDetails();
        SearchService.ShowMessage($"新会员: {member.MemberName} 注册成功", false);
        UcToast?.Success($"新会员 {member.MemberName} 注册成功");
        SyncSecondScreen();
        StateHasChanged();
    }

    /// <summary>关闭快速建档弹窗.</summary>
    private async Task OnQuickRegisterCloseClick()
    {
        ShowQuickRegister = false;
        await RestoreFocusToSearch();
    }

    #endregion 快速建档
    #region 关联商品推荐

    /// <summary>关联商品列表中选中一件.</summary>
    private async Task OnRelatedGoodsSelectClick(GoodsBaseinfoEntity goods)
    {
        // The second argument is passed as null for goods picked from the recommendation list.
        await AddGoodsToCart(goods, null);

        // 添加后焦点回到搜索框，继续收银
        try { await SearchInputRef.FocusAsync(); }
        catch { /* 静默处理元素未渲染等异常 */ }
    }

    /// <summary>
    /// 加载已添加商品所属类别下的关联推荐，并排除购物车中已存在的商品.
    /// </summary>
    private async Task LoadRelatedGoodsAsync(GoodsBaseinfoEntity? addedGoods)
    {
        // Nothing loads until the related-goods component reference exists, and a null goods item
        // is ignored.
        if (addedGoods is null || UcRelatedGoods is null) return;

        // The codes already in the cart, with empty ones skipped and duplicates removed, are sent
        // as exclusions, so recommendations never repeat a cart line.
        List<string> excludedCodes = Session.Details
            .Where(d => !string.IsNullOrEmpty(d.GoodCode))
            .Select(d => d.GoodCode!)
            .Distinct()
            .ToList();

        // The panel flag is raised before the load is awaited, so the container is visible while
        // data arrives.
        ShowRelatedGoods = true;
        await UcRelatedGoods.LoadAsync(addedGoods.GoodType, excludedCodes);
    }

    #endregion 关联商品推荐
    #region 储值卡充值

    /// <summary>打开储值卡充值弹窗.</summary>
    private void OnRechargeClick()
    {
        // Recharging needs an identified member, and without one the click is ignored.
        if (Session.Member is null) return;
        ShowRecharge = true;
    }

    /// <summary>充值成功.</summary>
    private void OnRecharged(MemberDto updatedMember)
    {
        // The whole member object is replaced with the returned one. Cart prices are not
        // recalculated, since only the balance changed.
        Session.Member = updatedMember;
        SearchService.ShowMessage($"充值成功！余额 ¥{updatedMember.Balance:N2}", false);
        UcToast?.Success($"充值成功！余额 ¥{updatedMember.Balance:N2}");
        StateHasChanged();
    }

    /// <summary>关闭充值弹窗.</summary>
    private async Task OnRechargeCloseClick()
    {
        ShowRecharge = false;
        await RestoreFocusToSearch();
    }

    #endregion 储值卡充值

    #region 快速工具箱
    /// <summary>医保交易查询.</summary>
    private void OnMedicalQueryClick()
    {
        ActiveSlidePanel = SlidePanel.MedicalQuery;
        StateHasChanged();
    }

    /// <summary>医保撤销交易.</summary>
    private void OnMedicalReversalClick()
    {
        ActiveSlidePanel = SlidePanel.Refund;
        StateHasChanged();
    }

    /// <summary>侧栏「兑换积分」 — 打开会员积分兑换面板.</summary>
    private void OnSidebarIntegralExchangeClick()
    {
        ActiveSlidePanel = SlidePanel.IntegralExchange;
        StateHasChanged();
    }

    /// <summary>侧栏拆零快捷面板.</summary>
    private void OnSidebarChaiLingClick()
    {
        ActiveSlidePanel = SlidePanel.ChaiLingQuick;
        StateHasChanged();
    }

    /// <summary>侧栏缺货登记 — 打开缺货登记面板（新建模式，不预填）.</summary>
    private void OnSidebarShortageRegisterClick()
    {
        // An empty prefill puts the shortage panel in new-entry mode, as opposed to the search
        // path below.
        ShortagePrefillName = string.Empty;
        ActiveSlidePanel = SlidePanel.ShortageRegister;
        StateHasChanged();
    }

    /// <summary>浏览面板「缺货登记」 — 把当前搜索关键字带入缺货登记面板.</summary>
    private void OnShortageFromSearchClick()
    {
        // 1. 取当前搜索关键字（去首尾空白）
        ShortagePrefillName = SearchService.Keyword?.Trim() ?? string.Empty;

        // 2. 关闭浏览弹窗 + 切换 slide 面板
        SearchService.CloseDropdown();
        // Browse paging is reset, so a later search starts at page 1 without a stale total.
        BrowseTotalCount = 0;
        BrowsePageIndex = 1;
        ActiveSlidePanel = SlidePanel.ShortageRegister;
        StateHasChanged();
    }

    /// <summary>兑换积分成功后 — 同步会员积分显示.</summary>
    private void OnIntegralMemberChanged(MemberDto updated)
    {
        // The update applies only when the changed member is the one on this sale, matched by Id.
        // Only the points and balance are copied, and other fields stay unchanged.
        if (Session.Member is not null && updated is not null && Session.Member.Id == updated.Id)
        {
            Session.Member.CurrIntegral = updated.CurrIntegral;
            Session.Member.Balance = updated.Balance;
            StateHasChanged();
        }
    }
    #endregion 快速工具箱

    #region 历史订单查看

    /// <summary>打开当前会员的历史订单滑动面板.</summary>
    private void OnShowMemberHistoryClick()
    {
        if (Session.Member is null) return;
        ActiveSlidePanel = SlidePanel.MemberHistory;
        StateHasChanged();
    }

    /// <summary>历史订单面板"再来一单" — 把选中的历史商品一次性加入购物车.</summary>
    private async Task OnMemberHistoryReorderClick(List<string> goodCodes)
    {
        // The panel closes and renders before the reorder is awaited. Unlike the recent-sales
        // reorder, the cart is not cleared, so the lines are appended to the current sale.
        ActiveSlidePanel = SlidePanel.None;
        StateHasChanged();

        int addedCount = await CartService.ReorderFromGoodCodesAsync(goodCodes, Session);

        if (addedCount > 0)
        {
            SelectedIndex = Session.Details.Count - 1;
            DataVersion++;
            await Session.ApplyPromotionsAsync();
            SyncSecondScreen();
            SearchService.ShowMessage($"已从历史订单添加 {addedCount} 种商品", false);
            UcToast?.Success($"已添加 {addedCount} 种商品");
        }
        else
        {
            UcToast?.Warning("");
        }

        await RestoreFocusToSearch();
    }

    #endregion 历史订单查看

    #region 运营提醒角标
    /// <summary>Header 提醒角标点击.</summary>
    private async Task OnNotificationActionClick(string action)
    {
        // Any other action string is ignored. Near-expiry reuses the stock alert panel and adds a
        // toast with the near-expiry count.
        switch (action)
        {
            case "stock-alert":
                await OnShowStockAlertClick();
                break;
            case "near-expiry":
                await OnShowStockAlertClick();
                // 临期提醒：打开库存预警弹窗并提示临期品种数
                UcToast?.Warning($"{NotifNearExpiryCount} 种商品90天内到期，请注意清理");
                break;
        }
    }
    #endregion 运营提醒角标

    #region 追溯上传

    /// <summary>追溯上传面板"一键重试失败记录"按钮.</summary>
    private void OnRetryTraceUploadClick()
    {
        // Returns how many failed records were put back in the upload queue.
        int n = TraceUploadService.RetryAllFailed();
        // 即使 0 条也给个轻量提示，让用户知道点过按钮
        if (n > 0)
        {
            UcToast?.Success($"已将 {n} 条失败记录重新加入上报队列");
        }
        else
        {
            UcToast?.Warning("");
        }
    }
    #endregion 追溯上传

    #region 交接班通知
    /// <summary>关闭交接班通知横幅 — 同时清除 ShiftNotesService 缓存.</summary>
    private void OnDismissShiftNotesClick()
    {
        // Clears both the page copy and the service's stored notes, so the banner is dismissed in
        // both places.
        PendingShiftNotes = null;
        ShiftNotesService.ClearNotes();
        StateHasChanged();
    }
    #endregion 交接班通知
    #region 当日销售报表 / 快捷设置

    /// <summary>当日销售报表入口 — 跳转 DailyReport.</summary>
    private void OnDailyReportClick()
{
    Navigation.NavigateTo("/pos/daily-report", false, false);
}

/// <summary>快捷设置入口 — 跳转 POS 本地功能配置.</summary>
private void OnPosSettingsClick()
{
    Navigation.NavigateTo("/pos/settings", false, false);
}
#endregion 当日销售报表 / 快捷设置

#region 第二屏控制

    private async Task InitSecondScreenIfEnabledAsync()
    {
        // When the setting is off, the bridge is never called, and both the page flag and the
        // Session mirror are forced to off.
        if (!PosSettingsSvc.Current.EnableSecondScreen)
        {
            IsSecondScreenOn = false;
            Session.SecondScreenOn = false;
            return;
        }

        try
        {
            // Sends a Toggle command through the bridge. The screen counts as on only when a
            // result comes back with Success set to true, and any exception counts as off.
            var result = await BridgeService.CallAsync<SecondScreenControlResult>(
                BridgeActions.SecondScreenControl,
                new SecondScreenControlInput { Command = SecondScreenCommand.Toggle });

            IsSecondScreenOn = result is { Success: true };
            Session.SecondScreenOn = IsSecondScreenOn;
            // InvokeAsync runs the re-render on the component's dispatcher, since the bridge call
            // resumes after an await.
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            IsSecondScreenOn = false;
            Session.SecondScreenOn = false;
        }
    }
    #endregion 第二屏控制

    #region 导航事件处理

    /// <summary>交班操作 — Alt+S，导航到交班页面.</summary>
    private void OnShiftClick()
    {
        Navigation.NavigateTo("/pos/shift", forceLoad: false);
    }

    /// <summary>锁屏操作 — Alt+X，导航到锁屏页面.</summary>
    private void OnLockClick()
    {
        Navigation.NavigateTo("/pos/lock", forceLoad: false);
    }

    /// <summary>退出操作 — 导航到登录页面.</summary>
    private void OnExitClick()
    {
        Navigation.NavigateTo("/pos/login", forceLoad: false);
    }

    #endregion 导航事件处理
    #region 收银员切换

    /// <summary>打开收银员切换弹窗.</summary>
    private void OnShowCashierSwitchClick()
    {
        ShowCashierSwitch = true;
    }

    /// <summary>收银员切换成功.</summary>
    private async Task OnCashierSwitched(UserAccountDto newUser)
    {
        ShowCashierSwitch = false;
        SearchService.ShowMessage($"已切换到收银员: {newUser.UserName}", false);
        UcToast?.Success($"收银员已切换: {newUser.UserName}");
        StateHasChanged();
        await RestoreFocusToSearch();
    }

    /// <summary>关闭收银员切换弹窗.</summary>
    private async Task OnCashierSwitchCloseClick()
    {
        ShowCashierSwitch = false;
        await RestoreFocusToSearch();
    }

    /// <summary>切换快捷键帮助面板.</summary>
    private void OnToggleShortcutHelpClick()
    {
        ShowShortcutHelp = !ShowShortcutHelp;
    }

    /// <summary>快捷键帮助面板关闭.</summary>
    private async Task OnShortcutHelpCloseClick()
    {
        ShowShortcutHelp = false;
        await RestoreFocusToSearch();
    }

    #endregion 收银员切换
    #region Session 快捷键支持

    /// <summary>显示处方弹窗（带上当前选中行的商品名）.</summary>
    private void OnShowPrescriptionClick()
    {
        // Uses the selected row's goods name when SelectedIndex is within range, and otherwise an
        // empty name.
        string drugName = SelectedIndex >= 0 && SelectedIndex < Session.Details.Count
            ? Session.Details[SelectedIndex].GoodName
            : string.Empty;

        // The prompt task is discarded, so this handler returns at once. The dialog's answer is
        // handled through Dialogs, not here.
        _ = Dialogs.PromptPrescriptionAsync(drugName, false);
        StateHasChanged();
    }

    /// <summary>整单折扣 — Alt+V，导航到结算页.</summary>
    private void OnOrderDiscountClick()
    {
        // Checkout is not reachable with an empty cart.
        if (Session.Details.Count == 0) return;
        Navigation.NavigateTo("/pos/checkout", forceLoad: false);
    }

    /// <summary>销售模式切换 — true=拆零模式.</summary>
    private void OnSalesModeChange(bool isChaiLing)
    {
        // Choosing the mode that is already active does nothing, so the open dropdown is kept.
        if (IsChaiLingMode == isChaiLing) return;

        IsChaiLingMode = isChaiLing;

        // 模式变化时清空搜索下拉（避免显示非当前模式下的旧结果）
        if (SearchService.ShowDropdown)
        {
            SearchService.CloseDropdown();
        }

        StateHasChanged();
    }

    /// <summary>打开当前商品的用药提示弹窗 — Ctrl+P.</summary>
    private void OnShowDosageHintClick(int index)
    {
        if (index < 0 || index >= Session.Details.Count) return;
        SaleListDto item = Session.Details[index];
        // Rows without a goods code have nothing to look up and are skipped.
        if (string.IsNullOrEmpty(item.GoodCode)) return;

        // Mapster copies the row's matching properties into a new goods entity for the hint
        // dialog.
        Dialogs.ShowDosageHintFor(item.Adapt<GoodsBaseinfoEntity>()); StateHasChanged();
    }
    #endregion Session 快捷键支持

    #region Tab 数字键追溯码处理

    /// <summary>进入扫码模式 — Tab 数字键触发，为指定购物车行录入追溯码.</summary>
    private void OnScanTraceCodeClick(int index)
    {
        if (index < 0 || index >= Session.Details.Count) return;
        // Any index of 0 or more turns ShowTraceScanInput on, and the input starts empty.
        TraceScanTargetIndex = index;
        TraceScanValue = "";
        StateHasChanged();
    }

    /// <summary>追溯码扫码器 keydown — Enter 确认 / Escape 取消.</summary>
    private async Task OnTraceScanKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            await OnTraceScanCancelClick();
        }
        else if (e.Key == "Enter" && !string.IsNullOrWhiteSpace(TraceScanValue))
        {
            await OnTraceScanConfirmClick(TraceScanValue);
        }
    }

    /// <summary>确认追溯码 — 写入 SaleListDto.Remark 与 MonCodeList（同码不重复追加）.</summary>
    private async Task OnTraceScanConfirmClick(string traceCodeInput)
    {
        // If the target row disappeared while scanning, for example because the cart was cleared,
        // scan mode simply ends.
        if (TraceScanTargetIndex < 0 || TraceScanTargetIndex >= Session.Details.Count)
        {
            TraceScanTargetIndex = -1;
            StateHasChanged();
            return;
        }

        SaleListDto item = Session.Details[TraceScanTargetIndex];
        string code = traceCodeInput?.Trim() ?? "";

        // Codes shorter than 16 characters are rejected. TraceScanTargetIndex is not reset, so the
        // input stays open for a rescan.
        if (code.Length < 16)
        {
            UcToast?.Warning("", 2000);
            return;
        }

        // 只接受追溯码格式
        if (!PosCartService.IsLikelyTraceCode(code))
        {
            UcToast?.Warning("", 2000);
            return;
        }

        // 1) Remark 追加
        string marker = "[追溯码] " + code;
        // The marker is appended to any existing remark with a space separator. Only MonCodeList
        // below is checked for duplicates.
        item.Remark = string.IsNullOrEmpty(item.Remark) ? marker : item.Remark + " " + marker;

        // 2) MonCodeList 追加
        item.MonCodeList ??= new List<TradeMoncodeEntity>();
        // Duplicates are matched on MonCode, and null entries in the list are skipped.
        bool alreadyExists = item.MonCodeList.Any(c => c is not null && c.MonCode == code);
        if (!alreadyExists)
        {
            // Each scanned code is one unit (Quantity 1) and links to the row through its Id as a
            // string, along with the row's goods code, batch and split-sale flag.
            item.MonCodeList.Add(new TradeMoncodeEntity
            {
                Id = Guid.NewGuid(),
                ListId = item.Id.ToString(),
                GoodCode = item.GoodCode,
                BatchNo = item.BatchNo,
                MonCode = code,
                Code = code,
                Quantity = 1,
                IsVerify = true,
                IsChaiLing = item.IsChaiLing,
            });
        }

        // Long codes are shortened to the first 8 characters, an ellipsis and the last 4. For
        // example, a 20-character code shows 13 characters. Because shorter codes were already
        // rejected, every accepted code takes the shortened form.
        string shortCode = code.Length > 12
            ? code[..8] + "…" + code[^4..]
            : code;

        UcToast?.Success($"✓ 追溯码已关联 [{shortCode}] → {item.GoodName}");
        // Resetting the index closes the scan input, and DataVersion marks the row as changed.
        TraceScanTargetIndex = -1;
        DataVersion++;
        StateHasChanged();
        await RestoreFocusToSearch();
    }

    /// <summary>取消追溯码扫码.</summary>
    private async Task OnTraceScanCancelClick()
    {
        TraceScanTargetIndex = -1;
        StateHasChanged();
        await RestoreFocusToSearch();
    }
    #endregion Tab 数字键追溯码处理

    #region 快速作废

    /// <summary>快速作废卡片 — 跳转到上一笔完成订单的退货页.</summary>
    private void OnQuickVoidClick()
    {
        ShowQuickVoidCard = false;
        // The card's timer is disposed so it cannot fire after the card is closed or the page is
        // left.
        QuickVoidTimer?.Dispose();
        // LastCompletedOrderNo becomes the last path segment of the return route.
        Navigation.NavigateTo("/pos/return/" + Session.LastCompletedOrderNo, false, false);
    }

    /// <summary>关闭快速作废卡片.</summary>
    private void OnDismissQuickVoidClick()
    {
        ShowQuickVoidCard = false;
        QuickVoidTimer?.Dispose();
    }

    #endregion 快速作废

    #endregion 内部方法
    #region 搜索区事件处理

    /// <summary>清空搜索框 — ESC 键清空输入.</summary>
    private async Task OnClearSearchClick()
    {
        // The search state is cleared before the focus call, so the re-render shows an empty box
        // when focus lands.
        SearchService.ClearSearch();
        StateHasChanged();

        try { await SearchInputRef.FocusAsync(); }
        catch { /* 静默处理元素未渲染等异常 */ }
    }

    /// <summary>回车提交搜索 — 复用 <see cref="RunUnifiedSearchAsync"/>（pageIndex=1, autoAddIfExact=true）.</summary>
    private async Task OnSubmitSearchClick()
    {
        // Always starts from page 1 and lets an exact match be added to the cart directly, which
        // is the barcode scanner path.
        await RunUnifiedSearchAsync(pageIndex: 1, autoAddIfExact: true);

        // 提交后焦点回到搜索框，避免条码枪输入进错地方
        try { await SearchInputRef.FocusAsync(); }
        catch { /* 静默处理元素未渲染等异常 */ }
    }

    #endregion 搜索区事件处理
    #region 统一搜索

    /// <summary>翻页回调 — 仅重新请求数据，ShowDropdown 维持 true.</summary>
    private async Task OnBrowsePageChangeAsync(int pageIndex)
    {
        // Paging never auto-adds, so flipping pages cannot put goods into the cart.
        await RunUnifiedSearchAsync(pageIndex, autoAddIfExact: false);
    }

    #endregion 统一搜索

    #region GoodsType 中文标签

    /// <summary>构建搜索弹窗标题.
    /// 规则：
    ///   totalCount == 0 & keyword 有 & category 有 →
    ///       未找到匹配商品：[类别] 关键字
    ///   totalCount == 0 & keyword 有 &  category 无 →
    ///       未找到匹配商品：关键字
    ///   totalCount == 0 & keyword 无 & category 有 →
    ///       [类别] 暂无可销售的库存商品
    ///   totalCount == 0 & keyword 无 &  category 无 →
    ///       暂无可销售的库存商品
    ///   totalCount >  0 & keyword 有 & category 有 →
    ///       匹配商品：[类别] 关键字
    ///   totalCount >  0 & keyword 有 &  category 无 →
    ///       匹配商品：关键字
    ///   totalCount >  0 & keyword 无 & category 有 → 分类浏览：类别
    ///   totalCount >  0 & keyword 无 &  category 无 → 商品浏览.</summary>
    private static string BuildSearchModalTitle(string keyword, GoodsType? category, int totalCount)
    {
        // ALL and 不处理 count as no category. For example, keyword "阿莫", no category and totalCount
        // 0 give "未找到匹配商品：阿莫".
        bool hasKeyword = !string.IsNullOrEmpty(keyword);
        bool hasCategory = category.HasValue
            && category.Value != GoodsType.ALL
            && category.Value != GoodsType.不处理;
        // The null-forgiving operator only runs when hasCategory is true, which already implies
        // HasValue.
        string catLabel = hasCategory ? category!.Value.ToChineseName() : string.Empty;

        if (totalCount == 0)
        {
            if (hasKeyword && hasCategory) return $"未找到匹配商品：[{catLabel}] {keyword}";
            if (hasKeyword) return $"未找到匹配商品：{keyword}";
            if (hasCategory) return $"[{catLabel}] 暂无可销售的库存商品";
            return "暂无可销售的库存商品";
        }

        if (hasKeyword && hasCategory) return $"匹配商品：[{catLabel}] {keyword}";
        if (hasKeyword) return $"匹配商品：{keyword}";
        if (hasCategory) return $"分类浏览：{catLabel}";
        return "商品浏览";
    }

#endregion GoodsType 中文标签

    #region 内部方法
    /// <summary>当前是否处于追溯码扫码输入状态.</summary>
    private bool ShowTraceScanInput => TraceScanTargetIndex >= 0;


    /// <summary>追溯码提示严重度 — 已销毁 / 已退给供应商 / 不应再销售 为 "critical"，其余为 "warning".</summary>
    private static string ClassifyTraceCodeSeverity(string? warningMessage)
    {
        // Matching is by substring, and the first matching phrase decides. An empty or null
        // message and any unmatched text fall back to "warning".
        if (string.IsNullOrEmpty(warningMessage)) return "warning";
        if (warningMessage.Contains("已销毁"))
            return "critical";
        if (warningMessage.Contains("已退给供应商"))
            return "critical";
        if (warningMessage.Contains("不应再次销售") || warningMessage.Contains("不应再销售"))
            return "critical";
        return "warning";
    }
    #endregion 内部方法
}
