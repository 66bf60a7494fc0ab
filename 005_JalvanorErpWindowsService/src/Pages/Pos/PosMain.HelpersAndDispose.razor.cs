/*
 * Supporting code for the POS cart page: it writes the promoter fields into Session.Main, detects
 * digit-only barcode input, restores search focus and plays sounds through JS interop, syncs the
 * second screen, records activity time and tears the page down. SyncSecondScreen hands the session
 * and the idle-promotions callback to ScreenService, then recomputes CartInsightData from the same
 * Session.Details. Dispose releases both timers and detaches three event handlers.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos
{
    /// <summary>
    /// POS主购物车页面
    /// </summary>
    public partial class PosMain : ComponentBase, IDisposable
    {
        #region 推广员

        void OnPromoterIdChanged(string? id)
        {
            // With no main record the change is dropped silently.
            if (Session.Main == null) return;
            Session.Main.PromoterId = id ?? string.Empty;
        }

        void OnPromoterNameChanged(string? name)
        {
            if (Session.Main == null) return;
            Session.Main.PromoterName = name ?? string.Empty;
            // Only the name change calls StateHasChanged; the id change does not.
            StateHasChanged();
        }

        #endregion

        #region 条码识别

        /// <summary>
        /// 检查输入是否疑似条码（仅数字，长度 6-20）
        /// </summary>
        private static bool IsBarcodeLikeInput(string input)
        {
            // Null or empty input returns false, as do "12345" (5 chars) and any string over 20
            // chars.
            if (string.IsNullOrEmpty(input) || input.Length < 6 || input.Length > 20) return false;
            // Compares against ASCII '0'–'9' only, so full-width or other Unicode digits fail,
            // unlike char.IsDigit.
            foreach (var ch in input)
                if (ch < '0' || ch > '9') return false;
            return true;
        }

        #endregion

        #region UI辅助

        /// <summary>
        /// 将焦点恢复到搜索框
        /// </summary>
        private async Task RestoreFocusToSearch()
        {
            // Yielding first lets other pending work, such as the current render, run before focus
            // is requested.
            await Task.Yield();
            try { await SearchInputRef.FocusAsync(); } catch { }
        }

        /// <summary>
        /// 播放提示音
        /// </summary>
        private async Task PlayAudioAsync(string soundName)
        {
            // The sound name is appended to "PosAudio.", and interop errors are swallowed so a
            // missing sound does not interrupt the sale.
            try { await JS.InvokeVoidAsync($"PosAudio.{soundName}"); } catch { }
        }

        /// <summary>
        /// 同步第二屏：销售中显示购物车，待机时从DAL查促销活动
        /// </summary>
        private void SyncSecondScreen()
        {
            ScreenService.SyncFromSession(PosTerminalContext.PosId, Session, MemberSavings, SyncSecondScreenIdleAsync);

            // Insight分析结果与第二屏快照同频同源刷新（来源：Session.Details）
            CartInsightData = CartService.AnalyzeCart(Session.Details, Session.Member);
        }

        /// <summary>
        /// 待机模式：委托 ScreenService.SyncIdleWithPromotionsAsync 查询促销活动
        /// </summary>
        private Task SyncSecondScreenIdleAsync()
            => ScreenService.SyncIdleWithPromotionsAsync(PosTerminalContext.PosId, PromotionDal, TradeHomeDal, ModelCreator);

        /// <summary>
        /// 重置空闲计时器
        /// </summary>
        private void ResetIdleTimer()
        {
            LastActivityTime = DateTime.Now;
        }

        #endregion

        #region 资源清理

        public void Dispose()
        {
            // Null-conditional because either timer may never have been created.
            QuickVoidTimer?.Dispose();
            IdleLockTimer?.Dispose();
            // 取消 PosTraceUploadService 状态变更订阅，避免组件销毁后回调挂起
            TraceUploadService.OnStatusChanged -= OnTraceStatusChanged;
            // 取消 PosDialogCoordinator 状态变更订阅，避免组件销毁后回调挂起
            Dialogs.OnStateChanged -= OnDialogsStateChanged;
            SearchService.OnStateChanged -= OnSearchStateChanged;
        }

        #endregion
    }
}
