/*
 * Implements a Blazor page, built with hand-written render-tree code, that registers stock loss or
 * stock gain documents against one goods batch. The route's TrdType chooses the wording and the
 * type sent to the backend, and the destroy type is redirected to another page. For a new
 * document, control flows from the keyword search through GoodsBatchDal, then through grouping of
 * whole-package and split (ChaiLing) records by goods code and batch number. The chosen group
 * lands in SelectedGroup, followed by quantity entry, auditor choice and a save or save-and-audit
 * call on InventoryApiDal. An existing document is loaded by the id from the query string into
 * DetailData, which backs the display properties whenever no batch is selected. Fields such as
 * Saving, Auditing, Loading and the two quantities are shared by the event handlers and the render
 * methods, so each handler changes state and the next render reflects it.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

// 管理后台 - 库存管理 - 报损登记 / 报溢登记（共用页面，TrdType 区分；销毁跳转独立页面）
// 首选设备是手持扫码枪：商品条码通过扫码枪录入到搜索框（自动注入键盘并回车）
// 新增时自动聚焦搜索框，重新搜索后再次聚焦，便于连续扫码
namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory
{
    [Route("/management/inventory/lossgain/edit/{TrdType}")]
    public partial class StockLossEdit : ComponentBase
    {
        /// <summary>
        /// 单据类型
        /// SY = 报损
        /// BY = 报溢
        /// XH = 销毁（跳转到独立的销毁登记页面）
        /// </summary>
        [Parameter] public string TrdType { get; set; } = "SY";
        /// <summary>
        /// Injected by Blazor before OnInitializedAsync runs; the default! initialisers only
        /// satisfy nullable analysis and are replaced at injection time.
        /// </summary>
        [Inject] private ModelCreatorService ModelCreator { get; set; } = default!;
        [Inject] private AppMessageService Message { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private GoodsBatchDal GoodsBatchDal { get; set; } = default!;
        [Inject] private InventoryApiDal InventoryApiDal { get; set; } = default!;

        /// <summary>
        /// Attribute name added without a value to every element and raw markup fragment this
        /// component emits, so that selectors scoped by Blazor CSS isolation match elements that
        /// are built here by hand instead of in markup.
        /// </summary>
        private const string CssScope = "b-8fpomr4nq2";

        /// <summary>
        /// Set from the id query parameter when an existing document is opened, and replaced by the
        /// id the backend returns after a save. Having a value switches the title to edit or detail
        /// wording, hides the re-search link and turns off search-box autofocus.
        /// </summary>
        private Guid? RecordId;
        /// <summary>
        /// True only for the query value readonly=1; it forces view mode and hides the save and
        /// audit buttons even for an unaudited document.
        /// </summary>
        private bool ForceReadonly;

        // ----- 批次查找 -----
        private string vKeyword = "";
        /// <summary>
        /// Drives the search button's loading spinner while the batch query is running.
        /// </summary>
        private bool Searching = false;

        // ----- 同一批次按整包装 / 拆零拆成两条批次记录
        // SearchResults 按 (商品编码, 批号) 合并后保留每个分组的 整包装批次（Normal）/ 拆零批次（ChaiLing）
        // 选中后落到 SelectedGroup
        private List<BatchGroup>? SearchResults;
        /// <summary>
        /// Null while nothing is picked; clearing it while SearchResults is kept brings the pick
        /// table back without a new query.
        /// </summary>
        private BatchGroup? SelectedGroup;

        // 便捷访问器: 用 SelectedBatch 渲染标题字段，让现有表单 markup 保持不变
        private GoodsBatchDto? SelectedBatch => SelectedGroup?.Primary;
        /// <summary>
        /// Read only by EstimatedAmount for the split record's own cost price; null when the group
        /// has no split record.
        /// </summary>
        private GoodsBatchDto? SelectedChaiLingBatch => SelectedGroup?.ChaiLing;

        // ----- 保存中标志 -----
        private bool Saving = false;

        // ----- 审核 -----
        private bool Auditing = false;
        /// <summary>
        /// True while LoadDetailAsync runs; RenderBody uses it to show the overlay and to hold back
        /// the not-found message until loading has finished.
        /// </summary>
        private bool Loading = false;

        // ----- 已录入 -----
        private int NormalQty = 0;       // 整包装录入
        /// <summary>
        /// Both quantities are bound to inputs with a minimum of 0. They are reset to zero whenever
        /// a search runs or a batch is picked, and at least one must be positive before a save or
        /// an audit.
        /// </summary>
        private int ChaiLingQty = 0;     // 拆零录入
        /// <summary>
        /// Bound to the user selector; an empty or null value blocks both audit actions but not a
        /// plain save.
        /// </summary>
        private string? vAuditorId;      // 审核员（审核时必填）
        private string vAuditRemark = "";  // 审核意见（选填）

        /// <summary>
        /// Filled by the component reference capture on the search Input during render, so it stays
        /// null until the first render has completed; every focus call checks it first.
        /// </summary>
        private Input<string>? SearchInputRef;
        /// <summary>
        /// One-shot flag: OnAfterRenderAsync clears it after focusing once, and ResetSearch sets it
        /// again so the following render refocuses the box for the next scan.
        /// </summary>
        private bool ShouldFocusSearch = true;
        /// <summary>
        /// The loaded document for an existing id; stays null for a new document, or when loading
        /// failed or found nothing.
        /// </summary>
        private StockLossDetailDto? DetailData;

        // 编辑模式/查看模式判断（AuditStatus = 0 未审核, 1 已审核（库存已变更）, 2 已拒绝（库存无变化））
        private AuditStatus CurrentAuditStatus => DetailData?.AuditStatus ?? AuditStatus.NotAudited;
        /// <summary>
        /// A document that is audited or rejected is read-only regardless of the query string,
        /// because any status other than NotAudited makes this true.
        /// </summary>
        private bool IsViewOnly => ForceReadonly || CurrentAuditStatus != AuditStatus.NotAudited;
        // 已审核（通过 / 拒绝）: 不可再改单据本身的审核信息
        private bool IsAuditedReadonly => CurrentAuditStatus != AuditStatus.NotAudited;

        /// <summary>
        /// In edit mode the loaded detail stands in for a picked batch, so an existing document can
        /// be saved or audited without searching again.
        /// </summary>
        private bool HasBatch => SelectedGroup != null || (RecordId.HasValue && DetailData != null);
        /// <summary>
        /// Both button sets need an unaudited document that has a batch. For example, a forced
        /// read-only view of an unaudited document shows neither set, while an editable unaudited
        /// document shows save, pass and reject.
        /// </summary>
        private bool CanSave => !IsViewOnly && CurrentAuditStatus == AuditStatus.NotAudited && HasBatch;
        private bool CanAudit => !ForceReadonly && CurrentAuditStatus == AuditStatus.NotAudited && HasBatch;

        // 报损/报溢 文案统一由 TrdType 派生
        private bool IsGain => TrdType == "BY";
        /// <summary>
        /// All wording below derives from TrdType. Only an exact, case-sensitive BY selects gain
        /// texts; every other value, including the default SY, gets loss texts.
        /// </summary>
        private string ActionText => TrdType == "BY" ? "报溢" : "报损";
        private string DocTypeName => TrdType == "BY" ? "报溢单" : "报损单";
        private string ListPagePath => "/management/inventory/lossgain";

        /// <summary>
        /// An existing id gives the document name with a detail or edit suffix, chosen by the
        /// read-only flag; without an id the new-document title is used.
        /// </summary>
        private string TitleText
        {
            get
            {
                if (RecordId.HasValue)
                {
                    var mode = ForceReadonly ? "明细" : "编辑";
                    return DocTypeName + mode;
                }
                return "新增" + DocTypeName;
            }
        }

        private string SubtitleText
        {
            get
            {
                // Status is checked before the id, so a finished document always shows its
                // final-state text even when it was opened without the read-only flag.
                if (CurrentAuditStatus == AuditStatus.Audited)
                {
                    return IsGain ? "该单据已审核通过，库存已按下方数量增加（审核结果不可更改）" : "该单据已审核通过，库存已按下方数量扣减（审核结果不可更改）";
                }
                if (CurrentAuditStatus == AuditStatus.Rejected)
                {
                    return "该单据已审核拒绝，库存未发生变动（审核结果不可更改）";
                }
                if (RecordId.HasValue)
                {
                    return "未审核状态可继续修改 / 提交审核。审核一旦提交不可撤销";
                }
                return IsGain
                    ? "定位批次 → 录入数量 → 选择审核员 → 保存（仅暂存）/ 审核通过（增加库存，不可撤销）"
                    : "定位批次 → 录入数量 → 选择审核员 → 保存（仅暂存）/ 审核通过（扣减库存，不可撤销）";
            }
        }

        // 批次信息显示: 优先取 SelectedBatch（整包装优先, 否则拆零）,
        //               未选批次时回退到 DetailData
        private string DispGoodName => SelectedBatch != null ? (!string.IsNullOrEmpty(SelectedBatch.GoodName) ? SelectedBatch.GoodName : SelectedBatch.GoodCode) : (!string.IsNullOrEmpty(DetailData?.GoodName) ? DetailData!.GoodName : DetailData?.GoodCode ?? "-")!;
        /// <summary>
        /// Each display property takes the picked group's primary record first, then the loaded
        /// detail, then a placeholder. Since Primary prefers the whole-package record, a group with
        /// both records shows the whole-package code, dates, price and supplier.
        /// </summary>
        private string DispSpec => SelectedBatch?.Spec ?? DetailData?.Spec ?? string.Empty;
        private string DispGoodCode => SelectedBatch?.GoodCode ?? DetailData?.GoodCode ?? "-";
        private string DispBatchNo => SelectedBatch?.BatchNo ?? DetailData?.BatchNo ?? "-";
        private string DispFactory => SelectedBatch?.Factory ?? DetailData?.Factory ?? string.Empty;
        private DateTime DispMftDate => SelectedBatch?.MftDate ?? DetailData?.MftDate ?? DateTime.MinValue;
        private DateTime DispUsefulDate => SelectedBatch?.UsefulDate ?? DetailData?.UsefulDate ?? DateTime.MinValue;
        private decimal DispCostPrice => SelectedBatch?.CostPrice ?? DetailData?.CostPrice ?? 0m;
        private string DispSupplierName => SelectedBatch?.SupplierName ?? DetailData?.SupplierName ?? string.Empty;
        /// <summary>
        /// Stock figures are read from the group's two records separately, with the detail's
        /// current stock fields as fallback; a missing side reads as 0.
        /// </summary>
        private int DispNormalStock => SelectedGroup?.NormalStock ?? DetailData?.CurrentNormalStock ?? 0;
        private int DispChaiLingStock => SelectedGroup?.ChaiLingStock ?? DetailData?.CurrentChaiLingStock ?? 0;
        /// <summary>
        /// Units fall back to the default piece and item words when both the selected batch and the
        /// detail leave them empty.
        /// </summary>
        private string DispNormalUnit => !string.IsNullOrEmpty(SelectedBatch?.Unit) ? SelectedBatch!.Unit! : (!string.IsNullOrEmpty(DetailData?.Unit) ? DetailData!.Unit! : "件");
        private string DispChaiLingUnit => !string.IsNullOrEmpty(SelectedBatch?.ChaiLingUnit) ? SelectedBatch!.ChaiLingUnit! : (!string.IsNullOrEmpty(DetailData?.ChaiLingUnit) ? DetailData!.ChaiLingUnit! : "个");

        /// <summary>
        /// 预估金额（按"成本单价 × 数量"计算；拆零无成本价时按"成本 ÷ 拆零比 × 数量"估算）
        /// </summary>
        private decimal EstimatedAmount
        {
            // Example: cost price 12.00 and NormalQty 2 give 24.00. With no split cost price, a
            // split ratio of 10 and ChaiLingQty 5, the split part is 5 × 12 ÷ 10 = 6.00, for a
            // total of 30.00.
            get
            {
                var costPrice = DispCostPrice;
                // A zero whole-unit cost price makes the whole estimate zero, even when the split
                // record carries its own price.
                if (costPrice == 0m) return 0m;

                var normalAmount = (decimal)NormalQty * costPrice;
                // The split price comes from the picked group's split record, else from the
                // detail; 0 means unknown and switches to the ratio-based estimate below.
                var chaiLingCostPrice = SelectedChaiLingBatch?.CostPrice ?? DetailData?.ChaiLingCostPrice ?? 0m;
                decimal chaiLingAmount;
                if (chaiLingCostPrice > 0)
                {
                    chaiLingAmount = (decimal)ChaiLingQty * chaiLingCostPrice;
                }
                else
                {
                    var ratio = SelectedBatch?.ChaiLingRate ?? DetailData?.ChaiLingRate ?? 0;
                    // A ratio of 0 or less leaves the split part at 0 instead of dividing by it.
                    chaiLingAmount = ratio > 0 ? (decimal)ChaiLingQty * costPrice / ratio : 0m;
                }
                return normalAmount + chaiLingAmount;
            }
        }

        /// <summary>
        /// Runs once per component instance. It first redirects the destroy type, then reads the
        /// query options; for a new document nothing is loaded and only the search card is shown.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // 销毁走独立单据的单独页面
            if (string.Equals(TrdType, "XH", StringComparison.OrdinalIgnoreCase))
            {
                // The comparison ignores case, so a lower-case xh also redirects; the return stops
                // before any query parsing or loading.
                Navigation.NavigateTo("/management/inventory/destroy/edit", forceLoad: false);
                return;
            }

            // 读取 query string: ?readonly=1 显式查看模式; ?id={guid} 编辑/查看模式
            var uri = new Uri(Navigation.Uri);
            // Navigation.Uri is absolute, so Uri.Query yields the question-mark-prefixed string
            // that ParseQuery accepts.
            var qs = QueryHelpers.ParseQuery(uri.Query);
            // Only the exact value 1 enables read-only; values such as readonly=true or readonly=0
            // leave the page editable.
            if (qs.TryGetValue("readonly", out var ro) && ro == "1")
            {
                ForceReadonly = true;
            }
            // A missing or unparsable id, or Guid.Empty, keeps the page in new-document mode and
            // skips loading.
            if (qs.TryGetValue("id", out var idStr) && Guid.TryParse(idStr, out var id) && id != Guid.Empty)
            {
                RecordId = id;
                await LoadDetailAsync(id);
            }
        }

        /// <summary>
        /// Fetches the document through Task.Run because the DAL call is synchronous. It then
        /// copies the stored quantities, auditor and remark into the editable fields, so edits
        /// start from the saved values.
        /// </summary>
        private async Task LoadDetailAsync(Guid id)
        {
            Loading = true;
            try
            {
                DetailData = await Task.Run(() => InventoryApiDal.GetStockLossDetail(id));
                // When nothing is found, DetailData stays null. With RecordId set, RenderBody then
                // shows the not-found block once Loading is cleared in finally.
                if (DetailData == null)
                {
                    await Message.Warning("未找到该报损/销毁记录");
                    return;
                }
                NormalQty = DetailData.AllStcAdjQty;
                ChaiLingQty = DetailData.ChaiLingStcAdjQty;
                vAuditorId = DetailData.AuditorId;
                vAuditRemark = DetailData.AuditRemark ?? string.Empty;
                // 详情中的 Trdype 优先作为权威来源，覆盖路由参数（避免路由异常时 TYPE/按钮/标题失配）
                if (!string.IsNullOrEmpty(DetailData.Trdype))
                {
                    // Overwriting the parameter changes IsGain and all wording for the rest of the
                    // page, and BuildSaveParam sends this value back to the backend.
                    TrdType = DetailData.Trdype!;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported, not rethrown. If the call fails before DetailData is
                // assigned, the page shows the not-found view.
                await Message.Error("加载详情失败: " + ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        /// <summary>
        /// Focus has to happen after render because SearchInputRef only exists once the Input
        /// component has rendered. The guards limit autofocus to editable new documents.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // 仅在新增模式下自动聚焦搜索框（查看/编辑模式保持无焦点）
            if (IsViewOnly) return;
            if (RecordId.HasValue) return;
            if (!ShouldFocusSearch) return;
            if (SearchInputRef == null) return;

            // Cleared before awaiting, so later renders do not refocus the box while the user
            // works in the quantity or audit inputs.
            ShouldFocusSearch = false;
            try
            {
                await SearchInputRef.Focus(FocusBehavior.FocusAtLast, false);
            }
            catch
            {
                // 聚焦失败不影响录入，吞掉即可
            }
        }

        /// <summary>
        /// 状态判定：效期是否已过 / 临近过期
        /// </summary>
        private bool IsBatchExpired(GoodsBatchDto? batch)
        {
            // DateTime.MinValue marks a batch without an expiry date, which is never treated as
            // expired. The comparison uses local DateTime.Now including the time of day.
            if (batch == null) return false;
            if (batch.UsefulDate == DateTime.MinValue) return false;
            return batch.UsefulDate < DateTime.Now;
        }

        private bool IsBatchNearExpiry(GoodsBatchDto? batch)
        {
            if (batch == null) return false;
            if (batch.UsefulDate == DateTime.MinValue) return false;
            if (batch.UsefulDate < DateTime.Now) return false;
            // Near expiry means not yet expired and expiring within three calendar months from
            // now. For example, a batch expiring in ten weeks qualifies, and one expiring in four
            // months does not.
            return batch.UsefulDate <= DateTime.Now.AddMonths(3);
        }

        /// <summary>
        /// Empties the keyword and puts focus back in the box so the next scan lands there; focus
        /// errors are ignored, as in OnAfterRenderAsync.
        /// </summary>
        private async Task ClearKeyword()
        {
            vKeyword = "";
            if (SearchInputRef == null) return;
            try
            {
                await SearchInputRef.Focus(FocusBehavior.FocusAtLast, false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns a new document to its initial searching state: drops the selection and results,
        /// zeroes both quantities and re-arms autofocus. The chosen auditor and remark are kept.
        /// </summary>
        private void ResetSearch()
        {
            SelectedGroup = null;
            SearchResults = null;
            NormalQty = 0;
            ChaiLingQty = 0;
            vKeyword = "";
            ShouldFocusSearch = true;
        }

        /// <summary>
        /// Drops only the selection and quantities. SearchResults stays, so RenderBody shows the
        /// pick table again without another query.
        /// </summary>
        private void BackToList()
        {
            SelectedGroup = null;
            NormalQty = 0;
            ChaiLingQty = 0;
        }

        private void OnBackClick()
        {
            Navigation.NavigateTo(ListPagePath, forceLoad: false);
        }

        // ============================================================
        // 业务方法
        // ============================================================
        private async Task SearchBatch()
        {
            // Whitespace-only input is rejected before any query is sent.
            if (string.IsNullOrWhiteSpace(vKeyword))
            {
                await Message.Warning("请先输入商品编码、批号或扫描条码");
                return;
            }

            Searching = true;
            try
            {
                var param = ModelCreator.Create<GetGoodsBatchinfoListParam>();
                // The keyword is trimmed, so scanner input with leading or trailing spaces still
                // matches.
                param.Keyword = vKeyword.Trim();
                // 同时查出整包装与拆零批次
                param.ContainsChailing = true;
                // 允许查出 0 和负库存的批次（报溢时库存可能已为 0）
                param.ContainsZeroAndNegative = true;
                // Only the first 100 batch records are requested, and matches beyond them are not
                // shown. The limit counts records before grouping, so the table has at most 100
                // rows and fewer when whole-package and split records pair up.
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 100 };

                // Runs the synchronous DAL query on the thread pool so the await does not block
                // rendering.
                var result = await Task.Run(() => GoodsBatchDal.GetGoodsBatchList(param));

                // The previous selection and quantities are cleared before the result is examined,
                // so even an empty search leaves nothing selected.
                SelectedGroup = null;
                NormalQty = 0;
                ChaiLingQty = 0;

                // A null result and an empty Values list both count as no match and hide the pick
                // table.
                if (result == null || result.Values.Count == 0)
                {
                    SearchResults = null;
                    await Message.Warning("未找到匹配的批次库存，请确认编码或批号后重试");
                    return;
                }

                // 按 (GoodCode, BatchNo) 分组：同一批次的整包装 / 拆零记录合并成一条 BatchGroup
                // 合并排序：有效期从近到远（无效期的排最后），相同再按商品编码、批号排序
                var roGrouped = result.Values
                    .GroupBy(b => new { Code = b.GoodCode ?? "", Batch = b.BatchNo ?? "" })
                    .Select(g => new BatchGroup
                    {
                        Normal = g.FirstOrDefault(x => !x.IsChaiLing),
                        ChaiLing = g.FirstOrDefault(x => x.IsChaiLing),
                    })
                    .Where(bg => bg.Primary != null)
                    .OrderBy(bg => bg.Primary!.UsefulDate == DateTime.MinValue ? DateTime.MaxValue : bg.Primary!.UsefulDate)
                    .ThenBy(bg => bg.Primary!.GoodCode)
                    .ThenBy(bg => bg.Primary!.BatchNo)
                    .ToList();

                // Grouping treats a null goods code or batch number as empty, so such records
                // merge, and within a group only the first whole-package and first split record
                // are kept. Undated batches sort as DateTime.MaxValue, so batches expiring in two
                // and five months come first and an undated one comes last.
                SearchResults = roGrouped;
                // A single match is picked at once and skips the pick table, so one scan leads
                // straight to quantity entry.
                if (roGrouped.Count == 1)
                {
                    await PickBatchAsync(roGrouped[0]);
                }
            }
            catch (Exception ex)
            {
                // A failure clears both results and selection, so no stale batch stays selectable.
                await Message.Error("搜索失败: " + ex.Message);
                SearchResults = null;
                SelectedGroup = null;
            }
            finally
            {
                Searching = false;
            }
        }

        /// <summary>
        /// Quantities are reset so that a number typed for one batch is never carried into another.
        /// It returns a completed task so it can be used directly as an event callback.
        /// </summary>
        private Task PickBatchAsync(BatchGroup g)
        {
            SelectedGroup = g;
            NormalQty = 0;
            ChaiLingQty = 0;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Saves without auditing, so stock is untouched. The Saving/Auditing check ignores clicks
        /// while either request is still pending.
        /// </summary>
        private async Task OnSaveClick()
        {
            if (Saving || Auditing) return;
            // Validation runs before the flag is set, so a failed check leaves the buttons usable.
            if (!ValidateBeforeAct()) return;

            Saving = true;
            try
            {
                var param = BuildSaveParam();
                var savedId = await InventoryApiDal.SaveStockLossAsync(param);
                RecordId = savedId;
                await Message.Success(IsGain ? "已保存（暂存，未增加库存）" : "已保存（暂存，未扣减库存）");
                // On success the page goes to the list, so the RecordId assignment matters only
                // until navigation. On failure the page stays with the user's input intact.
                Navigation.NavigateTo(ListPagePath, forceLoad: false);
            }
            catch (Exception ex)
            {
                await Message.Error("保存失败: " + ex.Message);
            }
            finally
            {
                Saving = false;
            }
        }

        /// <summary>
        /// Pass and reject share one path; they differ only in the target status handed to the DAL.
        /// </summary>
        private async Task OnAuditPassClick()
        {
            await SaveAndAuditAsync(AuditStatus.Audited);
        }

        private async Task OnAuditRejectClick()
        {
            await SaveAndAuditAsync(AuditStatus.Rejected);
        }

        /// <summary>
        /// Saves the current values and applies the audit in one DAL call. The common validation
        /// comes first, so a missing batch or quantity is reported before a missing auditor.
        /// </summary>
        private async Task SaveAndAuditAsync(AuditStatus targetStatus)
        {
            if (Saving || Auditing) return;
            if (!ValidateBeforeAct()) return;
            // An auditor is mandatory for both passing and rejecting; the remark may stay empty.
            if (string.IsNullOrEmpty(vAuditorId))
            {
                var actionText = targetStatus == AuditStatus.Audited ? "审核通过" : "审核拒绝";
                await Message.Warning("请选择审核员后再点击" + actionText);
                return;
            }

            Auditing = true;
            try
            {
                var param = BuildSaveParam();
                var savedId = await InventoryApiDal.SaveAndAuditStockLossAsync(param, targetStatus, vAuditRemark);
                RecordId = savedId;
                // The success text states the effect on stock: increased for gain, deducted for
                // loss, unchanged for a rejection.
                var effectText = targetStatus == AuditStatus.Audited
                    ? (IsGain ? "审核通过，已增加库存（审核结果不可更改）" : "审核通过，已扣减库存（审核结果不可更改）")
                    : "已标记审核拒绝（库存未变动，审核结果不可更改）";
                await Message.Success(effectText);
                Navigation.NavigateTo(ListPagePath, forceLoad: false);
            }
            catch (Exception ex)
            {
                // The error names the attempted action, and no state changes, so the user can
                // simply retry.
                var actionText = targetStatus == AuditStatus.Audited ? "审核通过" : "审核拒绝";
                await Message.Error(actionText + "失败: " + ex.Message);
            }
            finally
            {
                Auditing = false;
            }
        }

        // ============================================================
        // 校验/构造
        // ============================================================
        private bool ValidateBeforeAct()
        {
            // Shared by save and audit: a batch must be present and at least one quantity must be
            // positive. For example, 0 whole-package and 3 split passes, while 0 and 0 fails.
            if (!HasBatch)
            {
                Message.Warning("请先选择商品批次");
                return false;
            }
            if (NormalQty <= 0 && ChaiLingQty <= 0)
            {
                Message.Warning("请至少录入一种" + ActionText + "数量");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Id is null for a new document and the loaded id otherwise. Goods code and batch number
        /// go through the display properties, so a freshly picked group takes precedence over the
        /// loaded detail.
        /// </summary>
        private StockLossSaveParam BuildSaveParam()
        {
            var param = ModelCreator.Create<StockLossSaveParam>();
            param.Id = RecordId;
            param.GoodCode = DispGoodCode;
            param.BatchNo = DispBatchNo;
            // The standard code comes only from the loaded detail, so a new document sends an
            // empty string.
            param.GoodStdCode = DetailData?.GoodStdCode ?? string.Empty;
            param.AllStcAdjQty = NormalQty;
            param.ChaiLingStcAdjQty = ChaiLingQty;
            param.Trdype = TrdType;  // 关键: 让后端按当前页的报损/报溢类型落单
            // A null auditor or remark is sent as an empty string.
            param.AuditorId = vAuditorId ?? string.Empty;
            param.AuditRemark = vAuditRemark ?? string.Empty;
            return param;
        }

        // ============================================================
        // 页面渲染
        // ============================================================
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The page is built in code instead of markup. EditPageLayout receives the title area
            // and the body as render fragments, which read the current field values on every
            // re-render.
            builder.OpenComponent<EditPageLayout>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)RenderTitle);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderBody);
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps plain text as a RenderFragment for component ChildContent parameters.
        /// </summary>
        private static RenderFragment TextFragment(string text) => b => b.AddContent(0, text);

        /// <summary>
        /// Builds the back arrow, title and subtitle, a status tag for loaded documents, and then
        /// the action buttons inside a Space. Sequence numbers are fixed literals per call site,
        /// which Blazor's diffing relies on.
        /// </summary>
        private void RenderTitle(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "loss-title-block");
            // The scope attribute is added with no value, matching the form the isolated
            // stylesheet selectors expect.
            b.AddAttribute(2, CssScope);

            b.OpenComponent<Button>(3);
            b.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            b.AddAttribute(5, "Type", "text");
            b.AddAttribute(6, "Size", "large");
            b.AddAttribute(7, "Class", "loss-back-btn");
            b.AddAttribute(8, "ChildContent", (RenderFragment)(c => c.AddMarkupContent(0,
                $"<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" {CssScope}><path d=\"M19 12H5M12 19l-7-7 7-7\" {CssScope}></path></svg>")));
            b.CloseComponent();

            b.OpenElement(9, "div");
            b.AddAttribute(10, "class", "loss-title-text");
            b.AddAttribute(11, CssScope);
            b.OpenElement(12, "span");
            b.AddAttribute(13, "class", "loss-title-main");
            b.AddAttribute(14, CssScope);
            b.AddContent(15, TitleText);
            b.CloseElement();
            b.OpenElement(16, "span");
            b.AddAttribute(17, "class", "loss-title-sub");
            b.AddAttribute(18, CssScope);
            b.AddContent(19, SubtitleText);
            b.CloseElement();
            b.CloseElement();

            // The status tag only appears when a document was loaded; a new document has no status
            // yet.
            if (RecordId.HasValue && DetailData != null)
            {
                b.OpenElement(20, "span");
                b.AddAttribute(21, "class", "loss-title-status");
                b.AddAttribute(22, CssScope);
                // Each branch uses its own sequence number, so the diff sees a different tag when
                // the status changes.
                switch (CurrentAuditStatus)
                {
                    case AuditStatus.NotAudited:
                        RenderStatusTag(b, 23, "default", "未审核");
                        break;
                    case AuditStatus.Audited:
                        RenderStatusTag(b, 24, "green", "已审核");
                        break;
                    case AuditStatus.Rejected:
                        RenderStatusTag(b, 25, "red", "已拒绝");
                        break;
                }
                b.CloseElement();
            }
            b.CloseElement();

            b.OpenComponent<Space>(26);
            b.AddAttribute(27, "ChildContent", (RenderFragment)RenderTitleActions);
            b.CloseComponent();
        }

        private static void RenderStatusTag(RenderTreeBuilder b, int sequence, string color, string text)
        {
            // A region gives the helper its own sequence numbering starting at 0, so it can be
            // called from several places without clashing with the caller's numbers.
            b.OpenRegion(sequence);
            b.OpenComponent<Tag>(0);
            b.AddAttribute(1, "Color", color);
            b.AddAttribute(2, "ChildContent", TextFragment(text));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Back is always shown. Save and the two audit buttons depend on CanSave and CanAudit, and
        /// their Loading flags show which request is running.
        /// </summary>
        private void RenderTitleActions(RenderTreeBuilder b)
        {
            b.OpenComponent<SpaceItem>(0);
            b.AddAttribute(1, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<Button>(0);
                c.AddAttribute(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
                c.AddAttribute(2, "ChildContent", TextFragment("返回"));
                c.CloseComponent();
            }));
            b.CloseComponent();

            if (CanSave)
            {
                b.OpenComponent<SpaceItem>(2);
                b.AddAttribute(3, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<Button>(0);
                    c.AddAttribute(1, "Type", "primary");
                    c.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                    c.AddAttribute(3, "Loading", Saving);
                    c.AddAttribute(4, "ChildContent", TextFragment("保存"));
                    c.CloseComponent();
                }));
                b.CloseComponent();
            }

            if (CanAudit)
            {
                b.OpenComponent<SpaceItem>(4);
                b.AddAttribute(5, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<Button>(0);
                    c.AddAttribute(1, "Type", "primary");
                    c.AddAttribute(2, "Class", "btn-audit-pass");
                    c.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAuditPassClick));
                    // Both audit buttons share the Auditing flag, since one request covers either
                    // outcome.
                    c.AddAttribute(4, "Loading", Auditing);
                    c.AddAttribute(5, "ChildContent", TextFragment("审核通过"));
                    c.CloseComponent();
                }));
                b.CloseComponent();

                b.OpenComponent<SpaceItem>(6);
                b.AddAttribute(7, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<Button>(0);
                    c.AddAttribute(1, "Danger", true);
                    c.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAuditRejectClick));
                    c.AddAttribute(3, "Loading", Auditing);
                    c.AddAttribute(4, "ChildContent", TextFragment("审核拒绝"));
                    c.CloseComponent();
                }));
                b.CloseComponent();
            }
        }

        private void RenderBody(RenderTreeBuilder b)
        {
            // The not-found block appears only for an id whose load has finished without producing
            // a detail.
            if (RecordId.HasValue && DetailData == null && !Loading)
            {
                b.AddMarkupContent(0,
                    $"<div class=\"loss-empty\" {CssScope}><div class=\"loss-empty-title\" {CssScope}>未找到该记录</div>\n" +
                    $"<div class=\"loss-empty-desc\" {CssScope}>单据可能已被删除或不属于当前门店。</div></div>");
            }
            else
            {
                // The search card appears in every editable mode, including an unaudited existing
                // document, whose batch can then be replaced by a new search.
                if (!IsViewOnly)
                {
                    b.OpenRegion(1);
                    RenderSearchCard(b);
                    b.CloseRegion();
                }
                // The pick table shows while results exist and none is picked, which happens after
                // a multi-match search or after BackToList.
                if (!IsViewOnly && SelectedGroup == null && SearchResults != null && SearchResults.Count > 0)
                {
                    b.OpenRegion(2);
                    RenderPickCard(b);
                    b.CloseRegion();
                }
                // The batch, quantity, audit and summary cards need HasBatch; in edit mode the
                // loaded detail satisfies it.
                if (HasBatch)
                {
                    b.OpenRegion(3);
                    RenderBatchCard(b);
                    b.CloseRegion();
                    b.OpenRegion(4);
                    RenderQtyCard(b);
                    b.CloseRegion();
                    b.OpenRegion(5);
                    RenderAuditCard(b);
                    b.CloseRegion();
                    b.OpenRegion(6);
                    RenderSummary(b);
                    b.CloseRegion();
                }
            }

            // The overlay is added after the body with its own sequence number, so it is drawn
            // over the page while loading.
            if (Loading)
            {
                b.AddMarkupContent(7,
                    $"<div class=\"dx-grid-loading-overlay\" {CssScope}><div class=\"dx-grid-loading-box\" {CssScope}><div class=\"dx-grid-loading-spinner\" {CssScope}></div>\n" +
                    $"<span {CssScope}>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// Renders the step-one card: the keyword input with its icon, a clear button that appears
        /// only with text, and the search button.
        /// </summary>
        private void RenderSearchCard(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "loss-card");
            b.AddAttribute(2, CssScope);
            b.AddMarkupContent(3,
                $"<div class=\"loss-card-head\" {CssScope}><span class=\"loss-step-badge\" {CssScope}>1</span>\n" +
                $"<span class=\"loss-card-title\" {CssScope}>查找批次</span>\n" +
                $"<span class=\"loss-card-tip\" {CssScope}>支持扫条码 / 商品编码 / 批号 / 助记码</span></div>");

            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "loss-search-row");
            b.AddAttribute(6, CssScope);

            b.OpenElement(7, "div");
            b.AddAttribute(8, "class", "loss-search-input-wrap");
            b.AddAttribute(9, CssScope);
            b.AddMarkupContent(10,
                $"<svg class=\"loss-search-icon\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" {CssScope}><circle cx=\"11\" cy=\"11\" r=\"7\" {CssScope}></circle><path d=\"M21 21l-4.5-4.5\" {CssScope}></path></svg>");

            b.OpenComponent<Input<string>>(11);
            b.AddAttribute(12, "Placeholder", "扫条码或输入编码 / 批号，按回车搜索");
            // Pressing Enter in the box runs the same search as the button, so a scanner that
            // sends the code followed by Enter searches immediately.
            b.AddAttribute(13, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, SearchBatch));
            b.AddAttribute(14, "Size", "large");
            b.AddAttribute(15, "Value", vKeyword);
            // Together with Value and ValueExpression, this handler forms the hand-written
            // equivalent of two-way binding; SearchBatch reads the vKeyword it keeps up to date.
            b.AddAttribute(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
            b.AddAttribute(17, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
            // Captures the Input instance so that OnAfterRenderAsync and ClearKeyword can focus
            // it.
            b.AddComponentReferenceCapture(18, component => SearchInputRef = (Input<string>)component);
            b.CloseComponent();

            // The clear button is rendered only while the box holds text.
            if (!string.IsNullOrEmpty(vKeyword))
            {
                b.OpenElement(19, "button");
                b.AddAttribute(20, "type", "button");
                b.AddAttribute(21, "class", "loss-clear-btn");
                b.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearKeyword));
                b.AddAttribute(23, "title", "清空");
                b.AddAttribute(24, CssScope);
                b.AddContent(25, "×");
                b.CloseElement();
            }
            b.CloseElement();

            b.OpenComponent<Button>(26);
            b.AddAttribute(27, "Type", "primary");
            b.AddAttribute(28, "Size", "large");
            b.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchBatch));
            b.AddAttribute(30, "Loading", Searching);
            b.AddAttribute(31, "ChildContent", TextFragment("搜索"));
            b.CloseComponent();

            b.CloseElement();
            b.CloseElement();
        }

        private void RenderPickCard(RenderTreeBuilder b)
        {
            // Only called after RenderBody has checked that SearchResults is non-empty.
            var results = SearchResults!;

            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "loss-card");
            b.AddAttribute(2, CssScope);

            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "loss-card-head");
            b.AddAttribute(5, CssScope);
            b.OpenElement(6, "span");
            b.AddAttribute(7, "class", "loss-card-title");
            b.AddAttribute(8, CssScope);
            b.AddContent(9, "匹配到 ");
            b.OpenElement(10, "b");
            b.AddAttribute(11, "class", "loss-count");
            b.AddAttribute(12, CssScope);
            b.AddContent(13, results.Count);
            b.CloseElement();
            b.AddContent(14, " 个批次");
            b.CloseElement();
            b.OpenElement(15, "span");
            b.AddAttribute(16, "class", "loss-card-tip");
            b.AddAttribute(17, CssScope);
            b.AddContent(18, "已按有效期从近到远排序，点行选择要" + ActionText + "的批次");
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(19, "div");
            b.AddAttribute(20, "class", "loss-pick-table-wrap");
            b.AddAttribute(21, CssScope);
            b.OpenElement(22, "table");
            b.AddAttribute(23, "class", "loss-pick-table");
            b.AddAttribute(24, CssScope);
            b.AddMarkupContent(25,
                $"<thead {CssScope}><tr {CssScope}><th {CssScope}>商品</th>\n" +
                $"<th {CssScope}>批号</th>\n" +
                $"<th {CssScope}>生产日期</th>\n" +
                $"<th {CssScope}>有效期至</th>\n" +
                $"<th class=\"t-right\" {CssScope}>成本价</th>\n" +
                $"<th class=\"t-right\" {CssScope}>整包装库存</th>\n" +
                $"<th class=\"t-right\" {CssScope}>拆零库存</th>\n" +
                $"<th class=\"t-right\" {CssScope}></th></tr></thead>");

            b.OpenElement(26, "tbody");
            b.AddAttribute(27, CssScope);
            // Rows reuse the same sequence numbers on every loop pass, which Blazor allows for
            // repeated content. Each row reads its details from the group's primary record.
            foreach (var group in results)
            {
                var batch = group.Primary!;
                var expired = IsBatchExpired(batch);
                // Near expiry is checked only for unexpired batches, so a row gets at most one of
                // the two classes and pills.
                var nearExpiry = !expired && IsBatchNearExpiry(batch);

                b.OpenElement(28, "tr");
                b.AddAttribute(29, "class", "loss-pick-row " + (expired ? "expired" : nearExpiry ? "near" : ""));
                // The foreach variable is fresh for each pass, so every row's handler picks its
                // own group.
                b.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickBatchAsync(group)));
                b.AddAttribute(31, CssScope);

                // 商品
                b.OpenElement(32, "td");
                b.AddAttribute(33, CssScope);
                b.OpenElement(34, "div");
                b.AddAttribute(35, "class", "loss-pick-name");
                b.AddAttribute(36, CssScope);
                // Shows the goods code when the name is empty.
                b.AddContent(37, string.IsNullOrEmpty(batch.GoodName) ? batch.GoodCode : batch.GoodName);
                b.CloseElement();
                b.OpenElement(38, "div");
                b.AddAttribute(39, "class", "loss-pick-code");
                b.AddAttribute(40, CssScope);
                b.AddContent(41, batch.GoodCode);
                b.AddContent(42, " ");
                b.AddContent(43, string.IsNullOrEmpty(batch.Spec) ? "" : "· " + batch.Spec);
                b.CloseElement();
                b.CloseElement();

                // 批号
                b.OpenElement(44, "td");
                b.AddAttribute(45, CssScope);
                b.AddContent(46, string.IsNullOrEmpty(batch.BatchNo) ? "-" : batch.BatchNo);
                b.CloseElement();

                // 生产日期
                b.OpenElement(47, "td");
                b.AddAttribute(48, CssScope);
                b.AddContent(49, batch.MftDate == DateTime.MinValue ? "-" : batch.MftDate.ToString("yyyy-MM-dd"));
                b.CloseElement();

                // 有效期至
                b.OpenElement(50, "td");
                b.AddAttribute(51, CssScope);
                b.AddContent(52, batch.UsefulDate == DateTime.MinValue ? "-" : batch.UsefulDate.ToString("yyyy-MM-dd"));
                if (expired)
                {
                    b.AddMarkupContent(53, $"<em class=\"loss-pill loss-pill-danger\" {CssScope}>已过期</em>");
                }
                else if (nearExpiry)
                {
                    b.AddMarkupContent(54, $"<em class=\"loss-pill loss-pill-warn\" {CssScope}>近效期</em>");
                }
                b.CloseElement();

                // 成本价
                b.OpenElement(55, "td");
                b.AddAttribute(56, "class", "t-right");
                b.AddAttribute(57, CssScope);
                // N2 gives two decimals with digit grouping in the current culture.
                b.AddContent(58, "¥ " + batch.CostPrice.ToString("N2"));
                b.CloseElement();

                // 整包装库存
                b.OpenElement(59, "td");
                b.AddAttribute(60, "class", "t-right");
                b.AddAttribute(61, CssScope);
                b.AddContent(62, group.NormalStock);
                // The unit is shown only for positive stock; zero or negative stock shows the bare
                // number.
                if (group.NormalStock > 0)
                {
                    b.OpenElement(63, "small");
                    b.AddAttribute(64, "class", "loss-pick-unit");
                    b.AddAttribute(65, CssScope);
                    b.AddContent(66, string.IsNullOrEmpty(batch.Unit) ? "件" : batch.Unit);
                    b.CloseElement();
                }
                b.CloseElement();

                // 拆零库存
                b.OpenElement(67, "td");
                b.AddAttribute(68, "class", "t-right");
                b.AddAttribute(69, CssScope);
                b.AddContent(70, group.ChaiLingStock);
                if (group.ChaiLingStock > 0)
                {
                    b.OpenElement(71, "small");
                    b.AddAttribute(72, "class", "loss-pick-unit");
                    b.AddAttribute(73, CssScope);
                    b.AddContent(74, string.IsNullOrEmpty(batch.ChaiLingUnit) ? "个" : batch.ChaiLingUnit);
                    b.CloseElement();
                }
                b.CloseElement();

                // 选择
                b.OpenElement(75, "td");
                b.AddAttribute(76, "class", "t-right");
                b.AddAttribute(77, CssScope);
                b.OpenElement(78, "button");
                b.AddAttribute(79, "type", "button");
                b.AddAttribute(80, "class", "loss-pick-btn");
                // Stopping propagation keeps the row's own onclick from also firing, so a click on
                // the button picks the group once.
                b.AddEventStopPropagationAttribute(81, "onclick", true);
                b.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickBatchAsync(group)));
                b.AddAttribute(83, CssScope);
                b.AddContent(84, "选择");
                b.CloseElement();
                b.CloseElement();

                b.CloseElement();
            }
            b.CloseElement();

            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }

        /// <summary>
        /// Renders the read-only batch card from the display properties, so it works both for a
        /// picked group and for a loaded document.
        /// </summary>
        private void RenderBatchCard(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "loss-card loss-batch-card");
            b.AddAttribute(2, CssScope);

            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "loss-card-head");
            b.AddAttribute(5, CssScope);
            b.AddMarkupContent(6, $"<span class=\"loss-card-title\" {CssScope}>批次信息</span>");
            // With more than one result, the link returns to the list. Otherwise a new document
            // gets a re-search link, because a single auto-picked result has no list to return to.
            // An existing document without results shows neither link.
            if (!IsViewOnly && SearchResults != null && SearchResults.Count > 1)
            {
                b.OpenElement(7, "button");
                b.AddAttribute(8, "type", "button");
                b.AddAttribute(9, "class", "loss-link-btn");
                b.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToList));
                b.AddAttribute(11, CssScope);
                b.AddContent(12, "← 返回批次列表");
                b.CloseElement();
            }
            else if (!IsViewOnly && !RecordId.HasValue)
            {
                b.OpenElement(13, "button");
                b.AddAttribute(14, "type", "button");
                b.AddAttribute(15, "class", "loss-link-btn");
                b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetSearch));
                b.AddAttribute(17, CssScope);
                b.AddContent(18, "重新搜索");
                b.CloseElement();
            }
            b.CloseElement();

            // 商品名称 + 规格
            b.OpenElement(19, "div");
            b.AddAttribute(20, "class", "loss-batch-head");
            b.AddAttribute(21, CssScope);
            b.OpenElement(22, "div");
            b.AddAttribute(23, "class", "loss-good-name");
            b.AddAttribute(24, CssScope);
            b.AddContent(25, DispGoodName);
            b.CloseElement();
            if (!string.IsNullOrEmpty(DispSpec))
            {
                b.OpenElement(26, "span");
                b.AddAttribute(27, "class", "loss-good-spec");
                b.AddAttribute(28, CssScope);
                b.AddContent(29, DispSpec);
                b.CloseElement();
            }
            b.CloseElement();

            // 编码 · 批号 · 厂家
            b.OpenElement(30, "div");
            b.AddAttribute(31, "class", "loss-batch-meta");
            b.AddAttribute(32, CssScope);
            RenderMetaItem(b, 33, "编码 ", DispGoodCode);
            b.AddMarkupContent(34, $"<span class=\"loss-meta-dot\" {CssScope}>·</span>");
            RenderMetaItem(b, 35, "批号 ", DispBatchNo);
            if (!string.IsNullOrEmpty(DispFactory))
            {
                b.AddMarkupContent(36, $"<span class=\"loss-meta-dot\" {CssScope}>·</span>");
                b.OpenElement(37, "span");
                b.AddAttribute(38, CssScope);
                b.AddContent(39, "厂家 ");
                b.AddContent(40, DispFactory);
                b.CloseElement();
            }
            b.CloseElement();

            // 日期 / 价格 / 供货商
            b.OpenElement(41, "div");
            b.AddAttribute(42, "class", "loss-batch-grid");
            b.AddAttribute(43, CssScope);
            // DateTime.MinValue stands for no date and is shown as a dash.
            RenderBatchCell(b, 44, "生产日期", DispMftDate == DateTime.MinValue ? "-" : DispMftDate.ToString("yyyy-MM-dd"));
            RenderBatchCell(b, 45, "有效期至", DispUsefulDate == DateTime.MinValue ? "-" : DispUsefulDate.ToString("yyyy-MM-dd"));
            RenderBatchCell(b, 46, "成本单价", "¥ " + DispCostPrice.ToString("N2"));
            RenderBatchCell(b, 47, "供货商", string.IsNullOrEmpty(DispSupplierName) ? "-" : DispSupplierName);
            b.CloseElement();

            // 库存
            b.OpenElement(48, "div");
            b.AddAttribute(49, "class", "loss-stock-row");
            b.AddAttribute(50, CssScope);
            RenderStockChip(b, 51, "loss-stock-chip", "整包装库存", DispNormalStock, DispNormalUnit);
            RenderStockChip(b, 52, "loss-stock-chip loss-stock-chip-alt", "拆零库存", DispChaiLingStock, DispChaiLingUnit);
            b.CloseElement();

            b.CloseElement();
        }

        /// <summary>
        /// Renders a label followed by its value in bold, inside its own region.
        /// </summary>
        private static void RenderMetaItem(RenderTreeBuilder b, int sequence, string label, string value)
        {
            b.OpenRegion(sequence);
            b.OpenElement(0, "span");
            b.AddAttribute(1, CssScope);
            b.AddContent(2, label);
            b.OpenElement(3, "b");
            b.AddAttribute(4, CssScope);
            b.AddContent(5, value);
            b.CloseElement();
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// Renders one labelled cell of the batch grid inside its own region, so each caller's
        /// sequence number stays unique.
        /// </summary>
        private static void RenderBatchCell(RenderTreeBuilder b, int sequence, string label, string value)
        {
            b.OpenRegion(sequence);
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "loss-batch-cell");
            b.AddAttribute(2, CssScope);
            b.AddMarkupContent(3, $"<label {CssScope}>{label}</label>\n");
            b.OpenElement(4, "span");
            b.AddAttribute(5, CssScope);
            b.AddContent(6, value);
            b.CloseElement();
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// Renders a stock figure with its label and unit; the caller passes the CSS class to style
        /// whole-package and split chips differently.
        /// </summary>
        private static void RenderStockChip(RenderTreeBuilder b, int sequence, string cssClass, string label, int stock, string unit)
        {
            b.OpenRegion(sequence);
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", cssClass);
            b.AddAttribute(2, CssScope);
            b.AddMarkupContent(3, $"<span class=\"loss-stock-label\" {CssScope}>{label}</span>\n");
            b.OpenElement(4, "span");
            b.AddAttribute(5, "class", "loss-stock-value");
            b.AddAttribute(6, CssScope);
            b.AddContent(7, stock);
            b.CloseElement();
            b.OpenElement(8, "span");
            b.AddAttribute(9, "class", "loss-stock-unit");
            b.AddAttribute(10, CssScope);
            b.AddContent(11, unit);
            b.CloseElement();
            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// Renders the quantity card. The step badge and entry wording appear only in editable
        /// mode, and the tip text depends on the audit status.
        /// </summary>
        private void RenderQtyCard(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "loss-card loss-qty-card");
            b.AddAttribute(2, CssScope);

            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "loss-card-head");
            b.AddAttribute(5, CssScope);
            if (!IsViewOnly)
            {
                b.AddMarkupContent(6, $"<span class=\"loss-step-badge\" {CssScope}>2</span>");
            }
            b.OpenElement(7, "span");
            b.AddAttribute(8, "class", "loss-card-title");
            b.AddAttribute(9, CssScope);
            b.AddContent(10, IsViewOnly ? "已录入数量" : "录入" + ActionText + "数量");
            b.CloseElement();
            // Editable mode here always means NotAudited, so the tip shows for every editable
            // view. Audited and rejected views get a coloured result line, and a forced read-only
            // unaudited document gets no tip.
            if (!IsViewOnly && CurrentAuditStatus == AuditStatus.NotAudited)
            {
                b.OpenElement(11, "span");
                b.AddAttribute(12, "class", "loss-card-tip");
                b.AddAttribute(13, CssScope);
                b.AddContent(14, IsGain ? "至少录入一种数量。点击保存仅暂存，需审核通过后才增加库存" : "至少录入一种数量。点击保存仅暂存，需审核通过后才扣减库存");
                b.CloseElement();
            }
            else if (CurrentAuditStatus == AuditStatus.Audited)
            {
                b.OpenElement(15, "span");
                b.AddAttribute(16, "class", "loss-card-tip");
                b.AddAttribute(17, "style", "color:#16a34a;");
                b.AddAttribute(18, CssScope);
                b.AddContent(19, IsGain ? "已审核通过，库存已增加" : "已审核通过，库存已扣减");
                b.CloseElement();
            }
            else if (CurrentAuditStatus == AuditStatus.Rejected)
            {
                b.AddMarkupContent(20, $"<span class=\"loss-card-tip\" style=\"color:#dc2626;\" {CssScope}>已审核拒绝，库存未变动</span>");
            }
            b.CloseElement();

            // Each row receives a setter, a binding expression and a fill action as closures over
            // its own field. For example, fill on the whole-package row with stock 7 sets
            // NormalQty to 7.
            RenderQtyRow(b, 21, "整包装", DispNormalStock, DispNormalUnit, NormalQty,
                value => NormalQty = value, () => NormalQty, () => NormalQty = DispNormalStock);
            RenderQtyRow(b, 22, "拆零", DispChaiLingStock, DispChaiLingUnit, ChaiLingQty,
                value => ChaiLingQty = value, () => ChaiLingQty, () => ChaiLingQty = DispChaiLingStock);

            b.CloseElement();
        }

        /// <summary>
        /// Renders one quantity row: in view mode the stored quantity as static text, otherwise a
        /// numeric input bound through the passed setter and expression.
        /// </summary>
        private void RenderQtyRow(RenderTreeBuilder b, int sequence, string label, int stock, string unit, int qty,
            Action<int> setQty, Expression<Func<int>> qtyExpression, Action fillAll)
        {
            b.OpenRegion(sequence);
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "loss-qty-row");
            b.AddAttribute(2, CssScope);

            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "loss-qty-label");
            b.AddAttribute(5, CssScope);
            b.AddMarkupContent(6, $"<span {CssScope}>{label}</span>\n");
            b.OpenElement(7, "small");
            b.AddAttribute(8, CssScope);
            b.AddContent(9, "当前库存 ");
            b.AddContent(10, stock);
            b.AddContent(11, " ");
            b.AddContent(12, unit);
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(13, "div");
            b.AddAttribute(14, "class", "loss-qty-input-group");
            b.AddAttribute(15, CssScope);
            if (IsViewOnly)
            {
                b.OpenElement(16, "div");
                b.AddAttribute(17, "class", "loss-detail-qty-value");
                b.AddAttribute(18, CssScope);
                b.OpenElement(19, "span");
                // The read-only display prefixes + for gain and - for loss, and zero shows without
                // a sign; a loss of 3 shows as -3.
                b.AddAttribute(20, "class", qty == 0 ? "" : IsGain ? "loss-qty-pos-num" : "loss-qty-neg-num");
                b.AddAttribute(21, CssScope);
                b.AddContent(22, qty == 0 ? "" : IsGain ? "+" : "-");
                b.AddContent(23, qty);
                b.CloseElement();
                b.OpenElement(24, "span");
                b.AddAttribute(25, "class", "loss-qty-unit");
                b.AddAttribute(26, CssScope);
                b.AddContent(27, unit);
                b.CloseElement();
                b.CloseElement();
            }
            else
            {
                b.OpenComponent<InputNumber<int>>(28);
                b.AddAttribute(29, "Min", 0);
                // For a loss with no stock the input is disabled unless a quantity is already set,
                // so a loaded non-zero value can still be lowered. For a gain the input is never
                // disabled, since stock may be zero or negative.
                b.AddAttribute(30, "Disabled", !IsGain && stock <= 0 && qty == 0);
                b.AddAttribute(31, "Size", "large");
                b.AddAttribute(32, "Style", "flex: 1;");
                b.AddAttribute(33, "Value", qty);
                b.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<int>(this, setQty));
                b.AddAttribute(35, "ValueExpression", qtyExpression);
                b.CloseComponent();

                b.OpenElement(36, "span");
                b.AddAttribute(37, "class", "loss-qty-unit");
                b.AddAttribute(38, CssScope);
                b.AddContent(39, unit);
                b.CloseElement();

                // The fill-all button exists only for a loss, where it copies the current stock
                // into the quantity; it is disabled at zero or negative stock.
                if (!IsGain)
                {
                    b.OpenElement(40, "button");
                    b.AddAttribute(41, "type", "button");
                    b.AddAttribute(42, "class", "loss-fill-btn");
                    b.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, fillAll));
                    b.AddAttribute(44, "disabled", stock <= 0);
                    b.AddAttribute(45, CssScope);
                    b.AddContent(46, "全部");
                    b.CloseElement();
                }
            }
            b.CloseElement();

            b.CloseElement();
            b.CloseRegion();
        }

        /// <summary>
        /// View mode shows the stored auditor name, time and remark from DetailData. Edit mode
        /// binds the selector and the text area to vAuditorId and vAuditRemark, which
        /// BuildSaveParam reads.
        /// </summary>
        private void RenderAuditCard(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "loss-card");
            b.AddAttribute(2, CssScope);
            b.AddMarkupContent(3, $"<div class=\"loss-card-head\" {CssScope}><span class=\"loss-card-title\" {CssScope}>审核信息</span></div>");

            // 审核人
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "loss-qty-row");
            b.AddAttribute(6, CssScope);
            b.AddMarkupContent(7,
                $"<div class=\"loss-qty-label\" {CssScope}><span {CssScope}>审核人</span>\n" +
                $"<small {CssScope}>选择负责审核此单据的人员</small></div>");
            b.OpenElement(8, "div");
            b.AddAttribute(9, "class", "loss-qty-input-group");
            b.AddAttribute(10, CssScope);
            if (IsViewOnly)
            {
                b.OpenElement(11, "span");
                b.AddAttribute(12, "class", "loss-static-value");
                b.AddAttribute(13, CssScope);
                b.AddContent(14, string.IsNullOrEmpty(DetailData?.AuditorName) ? "-" : DetailData!.AuditorName);
                b.CloseElement();
            }
            else
            {
                b.OpenComponent<UserDropListSelector>(15);
                b.AddAttribute(16, "Placeholder", "选择审核员");
                b.AddAttribute(17, "Disabled", IsAuditedReadonly);
                b.AddAttribute(18, "EditValue", vAuditorId);
                b.AddAttribute(19, "EditValueChanged", EventCallback.Factory.Create<string>(this, value => vAuditorId = value));
                b.CloseComponent();
            }
            b.CloseElement();
            b.CloseElement();

            // 审核时间（仅查看模式）
            if (IsViewOnly && DetailData?.AuditTime != null)
            {
                // The audit time row is shown only in view mode, and only when a time has been
                // recorded.
                b.OpenElement(20, "div");
                b.AddAttribute(21, "class", "loss-qty-row");
                b.AddAttribute(22, CssScope);
                b.AddMarkupContent(23, $"<div class=\"loss-qty-label\" {CssScope}><span {CssScope}>审核时间</span></div>\n");
                b.OpenElement(24, "div");
                b.AddAttribute(25, "class", "loss-qty-input-group");
                b.AddAttribute(26, CssScope);
                b.OpenElement(27, "span");
                b.AddAttribute(28, "class", "loss-static-value");
                b.AddAttribute(29, CssScope);
                // Formatted with a 24-hour clock down to the second.
                b.AddContent(30, DetailData.AuditTime?.ToString("yyyy-MM-dd HH:mm:ss"));
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }

            // 审核意见
            b.OpenElement(31, "div");
            b.AddAttribute(32, "class", "loss-qty-row");
            b.AddAttribute(33, CssScope);
            b.AddMarkupContent(34,
                $"<div class=\"loss-qty-label\" {CssScope}><span {CssScope}>审核意见</span>\n" +
                $"<small {CssScope}>选填，记录审核理由 / 拒绝原因</small></div>");
            b.OpenElement(35, "div");
            b.AddAttribute(36, "class", "loss-qty-input-group");
            b.AddAttribute(37, CssScope);
            if (IsViewOnly)
            {
                b.OpenElement(38, "span");
                b.AddAttribute(39, "class", "loss-static-value");
                b.AddAttribute(40, CssScope);
                b.AddContent(41, string.IsNullOrEmpty(DetailData?.AuditRemark) ? "-" : DetailData!.AuditRemark);
                b.CloseElement();
            }
            else
            {
                b.OpenComponent<TextArea>(42);
                b.AddAttribute(43, "Rows", 2u);
                b.AddAttribute(44, "Placeholder", "如：批次包装破损 / 拒绝原因");
                b.AddAttribute(45, "Disabled", IsAuditedReadonly);
                b.AddAttribute(46, "Value", vAuditRemark);
                b.AddAttribute(47, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vAuditRemark = value));
                b.AddAttribute(48, "ValueExpression", (Expression<Func<string>>)(() => vAuditRemark));
                b.CloseComponent();
            }
            b.CloseElement();
            b.CloseElement();

            b.CloseElement();
        }

        /// <summary>
        /// Shows the whole-unit cost price as the hint and EstimatedAmount as the value. Both are
        /// recalculated on every render, so changing a quantity updates the total at once.
        /// </summary>
        private void RenderSummary(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "loss-summary");
            b.AddAttribute(2, CssScope);

            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "loss-summary-left");
            b.AddAttribute(5, CssScope);
            b.OpenElement(6, "span");
            b.AddAttribute(7, "class", "loss-summary-label");
            b.AddAttribute(8, CssScope);
            b.AddContent(9, "本次" + ActionText + "金额估算");
            b.CloseElement();
            b.OpenElement(10, "small");
            b.AddAttribute(11, "class", "loss-summary-hint");
            b.AddAttribute(12, CssScope);
            b.AddContent(13, "按批次成本价 ¥" + DispCostPrice.ToString("N2") + " 估算");
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(14, "div");
            b.AddAttribute(15, "class", "loss-summary-value");
            b.AddAttribute(16, CssScope);
            b.AddContent(17, "¥ " + EstimatedAmount.ToString("N2"));
            b.CloseElement();

            b.CloseElement();
        }

        /// <summary>
        /// 批次搜索结果中一条候选：同一 (GoodCode, BatchNo) 的整包装 / 拆零记录合并为一行展示，
        /// 选中后落到 SelectedGroup 上。
        /// </summary>
        private class BatchGroup
        {
            /// <summary>
            /// Every group built by SearchBatch has at least one record, so at least one of Normal
            /// and ChaiLing is set.
            /// </summary>
            public GoodsBatchDto? Normal { get; set; }
            public GoodsBatchDto? ChaiLing { get; set; }
            /// <summary>
            /// Because Primary prefers the whole-package record, a group's displayed dates, price
            /// and sorting come from it whenever it exists.
            /// </summary>
            public GoodsBatchDto? Primary => Normal ?? ChaiLing; // 优先整包装；否则取拆零
            /// <summary>
            /// A missing side counts as zero stock.
            /// </summary>
            public int NormalStock => Normal?.StockQuantity ?? 0;
            public int ChaiLingStock => ChaiLing?.StockQuantity ?? 0;
        }
    }
}
