/*
 * Runs the stock-count sheet page in view, edit or audit mode, chosen by the "mode" query value.
 * On start it caches the caller's IP and User-Agent for sign logs, then loads the header and
 * detail rows through InventoryApiDal. DetailList, AddedGoodCodes and AddedBatchKeys are kept in
 * step as rows are added, removed or counted. Rows change by hand, through the batch drawer, or
 * through text and voice commands parsed locally. Computed properties rebuild filters, counts and
 * gain/loss totals from DetailList on each render. Save, approve and reject send a Mapster copy of
 * the header plus the detail rows to TradeInventoryDal, write a sign log and return to the list;
 * cancel and emergency thaw go through the freeze endpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.CommonUtils.Ai;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Inventory
{
    /// <summary>
    /// 盘点单编辑/详情页 - 点击某一行后跳转到的详细页面
    /// </summary>
    [Microsoft.AspNetCore.Components.Route("/management/inventory/check-edit/{Id}")]
    public partial class InventoryCheckEdit : ComponentBase
    {
        /// <summary>
        /// Read only in OnInitializedAsync to capture IP and User-Agent; its HttpContext may be
        /// null, and the code then leaves both cached values empty.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject] private IHttpContextAccessor HttpCtx { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private IJSRuntime JS { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private ModelCreatorService ModelCreator { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private ConfirmService ConfirmSvc { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private AppMessageService Message { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private NavigationManager Navigation { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private ICurrentUser CurrentUser { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private GoodsBatchDal GoodsBatchDal { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private GoodsBaseinfoDal GoodsBaseinfoDal { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private WarehouseShelfDal WarehouseShelfDal { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private BatchShelfRelationBll BatchShelfRelationBll { get; set; }  // 批次-货位解析（读批次的库位用）
        [Microsoft.AspNetCore.Components.Inject] private TradeInventoryDal TradeInventoryDal { get; set; }
        [Microsoft.AspNetCore.Components.Inject] private InventoryApiDal InventoryApiDal { get; set; }

        /// <summary>
        /// Route value parsed as a Guid by LoadData, the batch resync, both audit actions and
        /// cancel; a value that does not parse makes each of them return without doing anything.
        /// </summary>
        [Parameter] public string Id { get; set; }

        /// <summary>
        /// Null until LoadData gets a header back; handlers that need it return early, and the
        /// computed flags use ?. so they still work before loading.
        /// </summary>
        private InventoryMainDto MainEntity;
        /// <summary>
        /// Single source of rows for the table, every counter and the saved payload; handlers
        /// change row objects in place rather than replacing them.
        /// </summary>
        private List<InventoryDetailDto> DetailList = new List<InventoryDetailDto>();
        /// <summary>
        /// Good codes of the loaded and added rows, rebuilt in LoadData and updated wherever a row
        /// is added or removed.
        /// </summary>
        private HashSet<string> AddedGoodCodes = new HashSet<string>();
        /// <summary>
        /// Guards OnBatchAdded against adding the same batch twice; keys must always be built with
        /// GoodsBatchDrawerSelect.BuildBatchKey so that adds and removes match.
        /// </summary>
        private HashSet<string> AddedBatchKeys = new HashSet<string>();  // GoodCode_BatchNo 或 GoodCode_BatchNo_Slice
        /// <summary>
        /// Any value other than "edit" or "audit", including a missing query value, leaves the page
        /// in read-only detail mode.
        /// </summary>
        private string vMode = ""; // edit | audit，默认查看
        /// <summary>
        /// Blocks a second save or audit while one is running; the save and audit handlers reset it
        /// in their finally blocks.
        /// </summary>
        private bool Saving = false;
        private bool IsRecording = false;
        /// <summary>
        /// IP and User-Agent cached once and copied into each sign log written by WriteSignAsync.
        /// </summary>
        private string CachedClientIp = string.Empty;
        private string CachedUserAgent = string.Empty;
        private bool vInfoCollapsed = false;     // 基本信息卡折叠
        private string vAiCommand = "";
        private string AiMessage = "";
        private string AiMessageType = "info";

        /// <summary>
        /// Title follows vMode; unknown modes fall to the detail title.
        /// </summary>
        private string PageTitle => vMode switch
        {
            "edit" => "编辑盘点单",
            "audit" => "审核盘点单",
            _ => "盘点单详情"
        };

        /// <summary>
        /// True only in edit mode while the sheet is not approved; with MainEntity still null the
        /// ?. comparison gives null != Approved, which is true.
        /// </summary>
        private bool IsEditable => vMode == "edit" && MainEntity?.AuditStatus != AuditStatus.Approved;
        /// <summary>
        /// Same as IsEditable but also allows audit mode, so an auditor can still change the
        /// responsible person before approving.
        /// </summary>
        private bool IsResponsibleEditable => (vMode == "edit" || vMode == "audit") && MainEntity?.AuditStatus != AuditStatus.Approved;
        /// <summary>盘点期冻结：冻结策略有值且不为 None，且冻结结束时间为空</summary>
        private bool IsFrozen => MainEntity != null && !string.IsNullOrEmpty(MainEntity.FreezePolicy) && MainEntity.FreezePolicy != "None" && MainEntity.FreezeEndTime == null;
        /// <summary>
        /// Policies other than the two listed, including "None" or null, give an empty label.
        /// </summary>
        private string FreezePolicyLabel => MainEntity?.FreezePolicy switch
        {
            "WholeStore" => "整店",
            "CategoryScope" => "分类",
            _ => ""
        };
        /// <summary>
        /// Tag color for the inventory type; unknown types use "default".
        /// </summary>
        private string InventoryTypeColor => MainEntity?.InventoryType switch
        {
            "全盘" => "blue",
            "分类盘点" => "geekblue",
            "循环盘点" => "orange",
            "临时清点" => "gold",
            _ => "default"
        };

        /// <summary>盘点明细过滤 - 关键词（按商品名/编码/批号子串匹配）</summary>
        private string vDetailKeyword = "";
        /// <summary>盘点明细过滤 - 状态（all / uncounted / counted / diff / expiry）</summary>
        private string vDetailFilter = "all";
        /// <summary>盘点明细过滤 - 分类（all 或 GoodsType 枚举名）</summary>
        private string vTypeFilter = "all";
        // ---- 追加商品抽屉：改走批次级 GoodsBatchDrawerSelect ----
        private GoodsBatchDrawerSelect UcBatchDrawerSelect;
        /// <summary>当前过滤后的明细列表；剩余过滤逻辑全部收敛在这里供表格使用。</summary>
        private List<InventoryDetailDto> FilteredDetails
        {
            // Recomputed on every access: the keyword, status, category and shelf filters are
            // applied in that order and a row must pass all of them.
            get
            {
                // AsEnumerable lets each filter wrap the query lazily; nothing runs until ToList.
                var q = DetailList.AsEnumerable();
                if (!string.IsNullOrEmpty(vDetailKeyword))
                {
                    // Keyword match is case-insensitive over name, code and batch number.
                    q = q.Where(d => MatchesDetailKeyword(d, vDetailKeyword));
                }
                // 状态过滤
                switch (vDetailFilter)
                {
                    // Values with no case, such as "all", apply no status filter.
                    case "uncounted":
                        q = q.Where(d => !IsCounted(d)); break;
                    case "counted":
                        q = q.Where(d => IsCounted(d)); break;
                    case "diff":
                        // Only counted rows can show a difference, so an uncounted row with stock
                        // never appears here.
                        q = q.Where(d => IsCounted(d) && GetDiffQty(d) != 0); break;
                    case "expiry":
                        // DateTime.MinValue means no expiry date; negative days also pass, so rows
                        // that are already expired stay in this filter (expired 10 days ago gives
                        // -10, which is ≤ 90).
                        q = q.Where(d => d.UsefulDate != DateTime.MinValue && (d.UsefulDate - DateTime.Today).Days <= 90); break;
                    case "loss":
                        q = q.Where(d => IsCounted(d) && GetDiffQty(d) < 0); break;
                    case "gain":
                        q = q.Where(d => IsCounted(d) && GetDiffQty(d) > 0); break;
                    // loss / gain 为 AI 指令内部状态，表格不提供对应 pill，避免界面出现无数据标签
                }
                // 类型过滤：vTypeFilter 取 GoodsType 枚举名
                if (vTypeFilter != "all" && Enum.TryParse<GoodsType>(vTypeFilter, out var filterType))
                {
                    q = q.Where(d => d.GoodType == filterType);
                }
                // 货位过滤（根据批次当前货位筛选）
                if (!string.IsNullOrEmpty(vFilterShelfId) && Guid.TryParse(vFilterShelfId, out var filterShelfGuid))
                {
                    // Looks up each row's shelf through GetResolvedShelf, which caches per code
                    // and batch, so only the first pass queries the BLL.
                    q = q.Where(d =>
                    {
                        var shelf = GetResolvedShelf(d.GoodCode, d.BatchNo);
                        return shelf != null && shelf.Id == filterShelfGuid;
                    });
                }
                // Materialized so the table iterates a fixed list instead of rerunning the
                // filters.
                return q.ToList();
            }
        }

        /// <summary>分类 pill 顺序（对应 GoodsType 枚举）</summary>
        private static readonly GoodsType[] GoodsTypePills = new[] {
            GoodsType.SafetyProtect, GoodsType.InVitroDiagnosticReagent, GoodsType.MedicalInstrument, GoodsType.KangDao,
            GoodsType.ProfessionalNursingSupplies, GoodsType.ProstheticOrthopedic, GoodsType.HealthProduct,
            GoodsType.PharmaceuticalPreparations, GoodsType.HealthDisinfectant, GoodsType.ConsumableSupplies, GoodsType.Other };
        /// <summary>
        /// Only CountStatus.Yes counts as counted; an AfterQuantity value alone does not.
        /// </summary>
        private static bool IsCounted(InventoryDetailDto d) => d.CountStatus == CountStatus.Yes;
        /// <summary>已盘品种数（已录入实盘数量的 SKU）</summary>
        private int CountedItems => DetailList.Count(IsCounted);
        /// <summary>未盘品种数（尚未录入实盘数量的 SKU）</summary>
        private int UncountedItems => DetailList.Count - CountedItems;
        /// <summary>盘点完成度 = 已盘品种 / 总品种</summary>
        private int CompletionRate => DetailList.Count == 0 ? 0 : (int)Math.Round((double)CountedItems / DetailList.Count * 100);
        /// <summary>行状态 - ok=已盘账实一致 / gain=盘盈 / loss=盘亏 / un=未盘（未盘不计入盈亏）。</summary>
        private static int GetDiffQty(InventoryDetailDto d) => d.AfterQuantity - d.PreQuantity;
        /// <summary>
        /// Difference times cost price: -2 × 3.50 gives -7.00.
        /// </summary>
        private static decimal GetDiffAmount(InventoryDetailDto d) => (d.AfterQuantity - d.PreQuantity) * d.CostPrice;
        /// <summary>
        /// Uncounted rows are "un" whatever their quantities; counted rows split by the sign of the
        /// difference.
        /// </summary>
        private static string RowState(InventoryDetailDto d)
        {
            if (!IsCounted(d)) return "un";
            var diff = GetDiffQty(d);
            return diff > 0 ? "gain" : diff < 0 ? "loss" : "ok";
        }
        /// <summary>
        /// Null name, code or batch number is treated as an empty string, so it never matches a
        /// non-empty keyword.
        /// </summary>
        private static bool MatchesDetailKeyword(InventoryDetailDto d, string keyword)
        {
            var kw = keyword.ToLower();
            return (d.GoodName ?? "").ToLower().Contains(kw) || (d.GoodCode ?? "").ToLower().Contains(kw) || (d.BatchNo ?? "").ToLower().Contains(kw);
        }
        /// <summary>已盘且有盘盈的品种数量（AfterQuantity &gt; PreQuantity）。</summary>
        private int GainItems => DetailList.Count(d => IsCounted(d) && GetDiffQty(d) > 0);
        /// <summary>已盘且有盘亏的品种数量（AfterQuantity &lt; PreQuantity）。</summary>
        private int LossItems => DetailList.Count(d => IsCounted(d) && GetDiffQty(d) < 0);
        /// <summary>已盘且账实一致的品种数量（两者相等）。</summary>
        private int OkItems => DetailList.Count(d => IsCounted(d) && GetDiffQty(d) == 0);
        /// <summary>已盘且存在差异（盘盈 + 盘亏）的品种总数，用于进度条差异段。</summary>
        private int DiffItems => DetailList.Count(d => IsCounted(d) && GetDiffQty(d) != 0);
        /// <summary>已盘品种的总盈亏数量（实盘总和 - 账面总和）；未盘品种不参与。</summary>
        private int TotalDiffQty => DetailList.Where(IsCounted).Sum(GetDiffQty);
        /// <summary>已盘品种的总盈亏金额 = Σ(差异数 × 成本价)；未盘品种不参与。</summary>
        private decimal TotalDiffAmount => DetailList.Where(IsCounted).Sum(GetDiffAmount);
        /// <summary>效期 90 天内的近效期品种数量（未过期、距过期 ≤ 90 天）。</summary>
        private int NearExpiryCount => DetailList.Count(d =>
        {
            // Rows without a date are left out; unlike the "expiry" filter, this count excludes
            // rows expiring today (0 days) and rows already expired.
            if (d.UsefulDate == DateTime.MinValue) return false;
            var days = (d.UsefulDate - DateTime.Today).Days;
            return days > 0 && days <= 90;
        });
        /// <summary>已过期（效期早于今天）的品种数量。</summary>
        private int ExpiredCount => DetailList.Count(d => d.UsefulDate != DateTime.MinValue && d.UsefulDate < DateTime.Today);
        /// <summary>按「商品大类」分类 pill 的品种数量统计。</summary>
        private int TypeCount(GoodsType t) => DetailList.Count(d => d.GoodType == t);

        /// <summary>表格行 class，仅用于左侧状态色条。</summary>
        private string InvRowClass(InventoryDetailDto d) => RowState(d) switch { "ok" => "inv-row-ok", "gain" => "inv-row-gain", "loss" => "inv-row-loss", _ => "inv-row-un" };

        /// <summary>
        /// Reads the mode from the current URI, caches the client IP and User-Agent, then loads
        /// data, so the sign logs already have their values.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var uri = new Uri(Navigation.Uri);
            var query = HttpUtility.ParseQueryString(uri.Query);
            // A missing mode gives "" and so the read-only view.
            vMode = query["mode"] ?? "";

            // 操作人 IP/UA 从 HttpCtx 取（写签名日志用）；拿不到时不影响主逻辑
            var httpCtx = HttpCtx?.HttpContext;
            if (httpCtx != null)
            {
                // RemoteIpAddress can be null, which leaves an empty string.
                CachedClientIp = httpCtx.Connection.RemoteIpAddress?.ToString() ?? string.Empty;
                // UA 截断至 250 字符，适配入库列长度
                if (httpCtx.Request.Headers.TryGetValue("User-Agent", out var ua))
                { var uaCheck = ua.ToString(); CachedUserAgent = uaCheck.Length > 250 ? uaCheck.Substring(0, 250) : uaCheck; }
            }
            await LoadData();
        }

        /// <summary>
        /// JS interop can only be used after the first render, so this is the fallback for a
        /// User-Agent the HTTP context did not provide.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // HttpCtx 拿不到 UA 时，首渲完成后用 JS 探测一次（已拿到不覆盖）
            if (firstRender && string.IsNullOrEmpty(CachedUserAgent))
            {
                // Reads navigator.userAgent through eval and applies the same 250-character cut;
                // any JS failure leaves the value empty.
                try { var ua = await JS.InvokeAsync<string>("eval", "navigator.userAgent"); if (!string.IsNullOrEmpty(ua)) CachedUserAgent = ua.Length > 250 ? ua.Substring(0, 250) : ua; }
                catch { /* 留空即可 */ }
            }
        }

        /// <summary>
        /// Fills MainEntity, the blind flag, DetailList and both key sets from the stored sheet; it
        /// is called on start, after a batch resync and after a thaw.
        /// </summary>
        private async Task LoadData()
        {
            // A non-Guid Id leaves the page empty without a message.
            if (!Guid.TryParse(Id, out var id))
                return;

            try
            {
                // The DAL call runs on the thread pool; it returns the header and the detail rows
                // as a tuple.
                var result = await Task.Run(() => InventoryApiDal.GetCheckDetailAsDto(id));
                // When no header comes back, the earlier state is kept and no message is shown.
                if (result.Item1 != null)
                {
                    MainEntity = result.Item1;
                    vBlind = MainEntity.IsBlindMode;      // 盲盘状态同步自主表
                    DetailList = result.Item2 ?? new List<InventoryDetailDto>();
                    foreach (var d in DetailList)
                    {
                        // 已有实盘数量但未标记已盘的明细补标已盘，保证盈亏统计正确
                        if (d.AfterQuantity != 0 && d.CountStatus == CountStatus.No) d.CountStatus = CountStatus.Yes;
                    }
                    // Null codes are skipped so the set never holds null.
                    AddedGoodCodes = new HashSet<string>(DetailList.Select(d => d.GoodCode).Where(c => c != null));
                    // Rebuilt with the same key builder that OnBatchAdded uses, so stored batches
                    // cannot be added a second time.
                    AddedBatchKeys = new HashSet<string>(DetailList.Select(d =>
                        GoodsBatchDrawerSelect.BuildBatchKey(d.GoodCode, d.BatchNo, d.IsChaiLing)));
                }
            }
            catch (Exception ex)
            {
                await Message.Error($"加载盘点详情失败: {ex.Message}");
            }
        }

        private void OnBackClick()
        {
            // Returns to the list without a full reload.
            Navigation.NavigateTo("/management/inventory/check", false, false);
        }

        /// <summary>从详情页进入编辑模式</summary>
        private void GoEditMode()
        {
            if (MainEntity == null) return;
            // forceLoad reloads the page, so OnInitializedAsync runs again and reads the new mode
            // from the query string.
            Navigation.NavigateTo($"/management/inventory/check-edit/{MainEntity.Id}?mode=edit", forceLoad: true);
        }

        /// <summary>从详情页进入审核模式</summary>
        private void GoAuditMode()
        {
            if (MainEntity == null) return;
            Navigation.NavigateTo($"/management/inventory/check-edit/{MainEntity.Id}?mode=audit", forceLoad: true);
        }


        /// <summary>AI 指令处理（Enter 键或按钮触发）— 内嵌本地 NLP 解析器执行。</summary>
        private async Task OnAiCommandClick()
        {
            // Blank commands are ignored and the input keeps its text.
            if (string.IsNullOrWhiteSpace(vAiCommand)) return;
            var cmd = vAiCommand.Trim();
            // The input is cleared before parsing, so it is empty even when the command fails.
            vAiCommand = "";

            try
            {
                // Row numbers given to the parser are 1-based positions in DetailList, not in the
                // filtered table, so "row 3" means the third stored row.
                var goodsContext = DetailList.Select((d, i) => new InventoryAiGoodsContext
                {
                    RowIndex = i + 1,
                    GoodCode = d.GoodCode,
                    GoodName = d.GoodName
                }).ToList();

                var action = AiParser.Parse(cmd, goodsContext);

                switch (action.Type)
                {
                    case InventoryAiActionType.DeleteRow:
                    {
                        InventoryDetailDto target = null;
                        // A valid row number wins over a keyword; an out-of-range number falls
                        // through to the keyword.
                        if (action.RowIndex.HasValue && action.RowIndex.Value >= 1 && action.RowIndex.Value <= DetailList.Count)
                        {
                            target = DetailList[action.RowIndex.Value - 1];
                        }
                        else if (!string.IsNullOrEmpty(action.GoodsKeyword))
                        {
                            // Case-sensitive substring match on code or name; only the first
                            // matching row is taken.
                            target = DetailList.FirstOrDefault(d =>
                                (d.GoodCode != null && d.GoodCode.Contains(action.GoodsKeyword)) ||
                                (d.GoodName != null && d.GoodName.Contains(action.GoodsKeyword)));
                        }

                        if (target != null)
                        {
                            DetailList.Remove(target);
                            if (!string.IsNullOrEmpty(target.GoodCode))
                            {
                                AddedGoodCodes.Remove(target.GoodCode);
                            }
                            // Dropping the batch key lets the same batch be added again from the
                            // drawer.
                            AddedBatchKeys.Remove(GoodsBatchDrawerSelect.BuildBatchKey(target.GoodCode, target.BatchNo, target.IsChaiLing));
                            ShowAiMessage($"已移除商品: {target.GoodName}", "success");
                        }
                        else
                        {
                            ShowAiMessage(action.ErrorMessage ?? "未找到匹配的商品", "error");
                        }
                        break;
                    }

                    case InventoryAiActionType.SetActual:
                    {
                        // Without a parsed quantity nothing changes.
                        if (!action.Quantity.HasValue)
                        {
                            ShowAiMessage(action.ErrorMessage ?? "无法解析数量", "error");
                            break;
                        }
                        int? targetIndex = null;
                        if (action.RowIndex.HasValue && action.RowIndex.Value >= 1 && action.RowIndex.Value <= DetailList.Count)
                        {
                            targetIndex = action.RowIndex.Value - 1;
                        }
                        else if (!string.IsNullOrEmpty(action.GoodsKeyword))
                        {
                            var idx = DetailList.FindIndex(d =>
                                (d.GoodCode != null && d.GoodCode.Contains(action.GoodsKeyword)) ||
                                (d.GoodName != null && d.GoodName.Contains(action.GoodsKeyword)));
                            if (idx >= 0) targetIndex = idx;
                        }
                        if (targetIndex.HasValue)
                        {
                            DetailList[targetIndex.Value].AfterQuantity = action.Quantity.Value;
                            DetailList[targetIndex.Value].CountStatus = CountStatus.Yes;
                            // The row is stamped with the current round; without a header the old
                            // round is kept.
                            DetailList[targetIndex.Value].LastModifyRound = MainEntity?.InventoryRound ?? DetailList[targetIndex.Value].LastModifyRound;
                            ShowAiMessage($"已设置 {DetailList[targetIndex.Value].GoodName} 实盘数量为 {action.Quantity.Value}", "success");
                        }
                        else
                        {
                            // Shown whenever neither the row number nor the keyword found a row.
                            ShowAiMessage($"行号 {action.RowIndex} 超出范围（共 {DetailList.Count} 行）", "error");
                        }
                        break;
                    }

                    case InventoryAiActionType.SetActualAll:
                    {
                        // Overwrites every row, including rows already counted with a different
                        // quantity; OnMarkRestSameClick touches only uncounted rows.
                        foreach (var d in DetailList)
                        {
                            d.AfterQuantity = d.PreQuantity;
                            d.CountStatus = CountStatus.Yes;
                            d.LastModifyRound = MainEntity?.InventoryRound ?? d.LastModifyRound;
                        }
                        ShowAiMessage($"已将所有商品实盘数量设为账面数量（{DetailList.Count}项）", "success");
                        break;
                    }

                    case InventoryAiActionType.SetFilter:
                    {
                        // "loss" and "gain" are handled in FilteredDetails and show only counted
                        // rows with a loss or a gain.
                        vDetailFilter = action.FilterKey ?? "all";
                        // Keys without a label here, such as "counted", still set the filter but
                        // report the fallback label.
                        var filterLabel = vDetailFilter switch
                        {
                            "diff" => "有差异",
                            "loss" => "盘亏",
                            "gain" => "盘盈",
                            "expiry" => "近效期",
                            _ => "全部"
                        };
                        ShowAiMessage($"已切换筛选模式: {filterLabel}", "success");
                        break;
                    }

                    // Adds nothing; it only points the user to the goods drawer.
                    case InventoryAiActionType.AddRow:
                    {
                        // 新增行：请使用「增加盘点商品」按钮
                        var hint = string.IsNullOrEmpty(action.GoodsKeyword)
                            ? "请使用 '添加 阿莫西林 3盒' 格式"
                            : $"请在'添加商品'抽屉中搜索 \"{action.GoodsKeyword}\" 后添加";
                        ShowAiMessage(hint, "info");
                        break;
                    }

                    // Unknown actions show the parser's error or a usage hint.
                    default:
                        ShowAiMessage(action.ErrorMessage ?? $"指令已收到: \"{cmd}\"。提示: 可使用 \"设置第N行实盘数量X\"、\"全部设为账面数量\"、\"删除XXX\"、\"筛选差异\" 等指令。", "info");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Parser or row errors are reported in the command banner instead of escaping the
                // handler.
                ShowAiMessage($"指令执行失败: {ex.Message}", "error");
            }

            StateHasChanged();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Stores the text and type for the inline banner and also shows a matching toast; types
        /// other than success and error show as info.
        /// </summary>
        private void ShowAiMessage(string msg, string type)
        {
            AiMessage = msg;
            AiMessageType = type;
            switch (type)
            {
                case "success": Message.Success(msg); break;
                case "error": Message.Error(msg); break;
                default: Message.Info(msg); break;
            }
        }

        /// <summary>
        /// Toggles recording: the first click starts browser recognition, the second stops it and
        /// puts the transcript into the command box without running it.
        /// </summary>
        private async Task OnVoiceInput()
        {
            if (IsRecording)
            {
                // The flag is cleared before the stop call, so a JS failure still leaves recording
                // off.
                IsRecording = false;
                try
                {
                    var transcript = await JS.InvokeAsync<string>("invStopVoiceRecognition");
                    if (!string.IsNullOrWhiteSpace(transcript))
                    {
                        vAiCommand = transcript;
                        ShowAiMessage($"语音识别结果: \"{transcript}\"，按回车执行", "info");
                    }
                }
                catch
                {
                    ShowAiMessage("语音识别结束。如浏览器不支持语音API，请使用文字输入。", "info");
                }
            }
            else
            {
                // The flag is set before the start call so the button shows recording at once; a
                // failed start resets it.
                IsRecording = true;
                ShowAiMessage("正在录音，请说出指令...（再次点击停止）", "info");
                try
                {
                    await JS.InvokeVoidAsync("invStartVoiceRecognition");
                }
                catch
                {
                    IsRecording = false;
                    ShowAiMessage("浏览器不支持语音识别，请使用文字输入指令", "error");
                }
            }
            StateHasChanged();
        }

        private void OnSearchLocateClick()
        {
            // 关键词输入框通过双向绑定隐式存储；这里触发重渲染使表格重新过滤。
            StateHasChanged();
        }

        /// <summary>打开「增加商品」商品抽屉 - 独立于关键词搜索框。</summary>
        private async Task OnOpenGoodsDrawerClick()
        {
            // The drawer reference is null until the component has rendered and bound it.
            if (UcBatchDrawerSelect != null)
            {
                await UcBatchDrawerSelect.OpenAsync();
            }
        }

        /// <summary>批次抽屉勾选提交的回调：把选中的批次行直接填成一条盘点行。</summary>
        private void OnBatchAdded(GoodsBatchDto batch)
        {
            // Turns one selected batch into an uncounted count row, skipping batches that are
            // already listed.
            if (batch == null) return;
            // Built the same way as in LoadData, so stored rows and rows added earlier both block
            // a duplicate.
            var batchKey = GoodsBatchDrawerSelect.BuildBatchKey(batch.GoodCode, batch.BatchNo, batch.IsChaiLing);
            if (AddedBatchKeys.Contains(batchKey))
            {
                ShowAiMessage($"该批次已存在：{batch.GoodName} / {batch.BatchNo}", "info");
                return;
            }
            // The book quantity and cost come from the batch snapshot at pick time; the counted
            // quantity starts at 0 with status No, so the row shows as uncounted.
            var item = new InventoryDetailDto
            {
                Id = Guid.NewGuid(),   // 新行标识
                GoodCode = batch.GoodCode,
                GoodName = batch.GoodName,
                Spec = batch.Spec,
                PackageSpec = batch.PackageSpec,
                Factory = batch.Factory,
                Unit = batch.Unit,            // 基本单位
                ChaiLingUnit = batch.ChaiLingUnit,  // 拆零单位
                BatchNo = batch.BatchNo ?? string.Empty,
                IsChaiLing = batch.IsChaiLing,
                TradingUnit = batch.GoodsUnit ?? string.Empty,  // 交易单位来自批次 GoodsUnit
                GoodsUnit = batch.GoodsUnit,  // 表格「单位」列所读
                SupplierId = batch.SupplierId,
                SupplierName = batch.SupplierName,
                MftDate = batch.MftDate,
                UsefulDate = batch.UsefulDate,
                PreQuantity = batch.StockQuantity,  // 账面数量 - 取批次快照
                AfterQuantity = 0,                  // 实盘数量 - 默认0
                CostPrice = batch.CostPrice,        // 成本价 - 取批次快照
                CountStatus = CountStatus.No,
                Round = MainEntity?.InventoryRound ?? 1,
                LastModifyRound = MainEntity?.InventoryRound ?? 1,
            };
            DetailList.Add(item);
            AddedBatchKeys.Add(batchKey);
            AddedGoodCodes.Add(batch.GoodCode);
            // Clears a keyword that would hide the new row, so the added row is visible in the
            // table.
            if (!string.IsNullOrEmpty(vDetailKeyword) && !MatchesDetailKeyword(item, vDetailKeyword))
            {
                vDetailKeyword = "";   // 新增商品用户未必能看到时，清空关键词避免误解
            }
            ShowAiMessage($"已添加批次: {batch.GoodName} / 批号 {batch.BatchNo}（账面 {batch.StockQuantity}，效期 {batch.UsefulDate:yyyy-MM-dd}）", "success");
            StateHasChanged();
        }

        /// <summary>移除明细行（经 ConfirmDeleteAsync 防误删）。</summary>
        private async Task OnRemoveDetailClick(InventoryDetailDto item)
        {
            // Does nothing if the user declines the confirmation.
            if (!await Message.ConfirmDeleteAsync($"确定移除商品「{item.GoodName ?? item.GoodCode}」？", "确认移除"))
                return;
            DetailList.Remove(item);
            if (item.GoodCode != null)
            {
                AddedGoodCodes.Remove(item.GoodCode);
            }
            // Frees the batch key so the batch can be picked again.
            AddedBatchKeys.Remove(GoodsBatchDrawerSelect.BuildBatchKey(item.GoodCode, item.BatchNo, item.IsChaiLing));
            StateHasChanged();
        }

        /// <summary>实盘数量编辑后的回调。约束：负数 → 0；任何实盘数量变更都视为「已盘」，CountStatus 升为 Yes。</summary>
        private void OnAfterQuantityChanged(InventoryDetailDto item)
        {
            // Negative input is clamped to 0 and the row still becomes counted: -3 becomes 0,
            // which shows as a full loss.
            if (item.AfterQuantity < 0) item.AfterQuantity = 0;
            item.CountStatus = CountStatus.Yes;
            // Records the round in which the row was last changed; without a header the old round
            // is kept.
            item.LastModifyRound = MainEntity?.InventoryRound ?? item.LastModifyRound;
            StateHasChanged();
        }

        /// <summary>「与账面一致」= 实盘数量置为账面数量 + 标记已盘，用于快速确认账实一致。</summary>
        private void OnSetSameClick(InventoryDetailDto item)
        {
            // Sets counted equal to book, so the difference is 0 and the row shows as ok.
            item.AfterQuantity = item.PreQuantity;
            item.CountStatus = CountStatus.Yes;
            item.LastModifyRound = MainEntity?.InventoryRound ?? item.LastModifyRound;
            StateHasChanged();
        }

        /// <summary>「置为 0」= 实盘数量清零 + 标记已盘（零库存盘点记录）。</summary>
        private void OnSetZeroClick(InventoryDetailDto item)
        {
            // A counted zero differs from an uncounted row: it shows as a loss of the whole book
            // quantity.
            item.AfterQuantity = 0;
            item.CountStatus = CountStatus.Yes;
            item.LastModifyRound = MainEntity?.InventoryRound ?? item.LastModifyRound;
            StateHasChanged();
        }

        /// <summary>撤销 = 重置录入状态（实盘数量归 0、扫码计数归 0、改回未盘）。</summary>
        private void OnResetCountClick(InventoryDetailDto item)
        {
            // Returns the row to uncounted; LastModifyRound is left as it was.
            item.AfterQuantity = 0;
            item.CountStatus = CountStatus.No;
            item.ScanCount = 0;
            StateHasChanged();
        }

        /// <summary>「剩余未盘 → 一致」= 编辑模式收尾动作：把所有还没录入实盘数量的商品（CountStatus=No）
        /// 的实盘数量设为账面数量（视为账实一致）。</summary>
        private async Task OnMarkRestSameClick()
        {
            // The uncounted rows are taken before the confirmation, and only they are changed.
            var pend = DetailList.Where(d => !IsCounted(d)).ToList();
            if (pend.Count == 0)
            {
                await Message.Info("没有未盘商品");
                return;
            }
            // Any answer other than Yes leaves the rows untouched.
            if (await ConfirmSvc.Show($"把剩余 {pend.Count} 项未盘商品的实盘数量设为各自账面数量（视为账实一致）？\n适用于「已逐一核对、剩下的都对得上」的收尾场景。", "批量标记", ConfirmButtons.YesNo) != ConfirmResult.Yes) return;
            foreach (var d in pend)
            {
                d.AfterQuantity = d.PreQuantity;
                d.CountStatus = CountStatus.Yes;
                d.LastModifyRound = MainEntity?.InventoryRound ?? d.LastModifyRound;
            }
            await Message.Success($"已把 {pend.Count} 项标记为账实一致");
            StateHasChanged();
        }

        /// <summary>重新同步批次库存（审核时批次库存校验失败所指的一步）：商品级明细（无批号）换成这些商品现有库存的批次明细，
        /// 如新建盘点单所展开，随即存入盘点单；换上的批次需重新盘点。</summary>
        private async Task OnResyncBatchClick()
        {
            // Needs a valid Id because the resync works on the stored sheet, not on the page's
            // rows.
            if (!Guid.TryParse(Id, out var id)) return;
            if (await ConfirmSvc.Show("把商品级明细（无批号）换成这些商品现有库存的批次明细？\n换上的批次需重新盘点，无库存商品的商品级明细将去掉。", "重新同步批次库存", ConfirmButtons.YesNo) != ConfirmResult.Yes) return;
            try
            {
                // Returns the number of item-level rows replaced; LoadData then replaces
                // DetailList with the stored rows, so unsaved edits on the page are lost.
                var n = await Task.Run(() => InventoryApiDal.ResyncCheckBatches(id));
                await Message.Success($"已把 {n} 行商品级明细同步为批次明细");
                await LoadData();
            }
            catch (Exception ex)
            {
                await Message.Error("同步失败: " + ex.Message);
            }
        }

        /// <summary>盲盘开关：开启后账面数量/成本价/盘盈亏统一脱敏，防止照抄账面。不调保存。</summary>
        private bool vBlind;
        /// <summary>
        /// Only flips the local flag; nothing is saved, and the next LoadData resets it from the
        /// header's IsBlindMode.
        /// </summary>
        private void OnBlindToggle()
        {
            vBlind = !vBlind;
            StateHasChanged();
        }

        #region 工具栏 / 操作按钮事件

        /// <summary>
        /// Checks run in order: busy or missing header, no rows, no responsible person, rows
        /// without a trading unit, then confirmation for uncounted rows; any failed check stops the
        /// save.
        /// </summary>
        private async Task OnSaveClick()
        {
            // Saving blocks a repeated click while a save is running.
            if (Saving || MainEntity == null) return;
            // 空保存守卫：明细 0 行时不触发保存
            if (DetailList.Count == 0)
            {
                await Message.Warning("盘点单还没有任何明细，请先扫码或「从库存选批次」添加盘点商品");
                return;
            }
            // 盘点负责人必填
            if (string.IsNullOrEmpty(MainEntity.ResponsiblePersonId))
            {
                await Message.Warning("请先选择盘点负责人");
                return;
            }
            // 单位兜底防护：交易单位必须有值，否则审核调整库存时无法识别交易单位与拆零档位。
            var noUnitDetails = DetailList.Where(d => string.IsNullOrEmpty(d.TradingUnit)).ToList();
            if (noUnitDetails.Count > 0)
            {
                var codes = string.Join("、", noUnitDetails.Select(d => d.GoodCode).Distinct().Take(5));
                await Message.Error($"存在 {noUnitDetails.Count} 行明细缺少交易单位（商品编码：{codes}），请移除后重新从商品抽屉添加");
                return;
            }
            // 未盘项保存确认：保存本身不拦截（盘点可分批进行、剩余项下次再盘），但需让操作人知情
            var uncountedCount = DetailList.Count(d => !IsCounted(d));
            // Uncounted rows may be saved, but the user must confirm.
            if (uncountedCount > 0)
            {
                var resp = await ConfirmSvc.Show($"仍有 {uncountedCount} 个品种未盘（未录入实盘数量）。\n未盘项不计入盈亏、审核时也不会调整库存。是否继续保存？",
                    "保存确认", ConfirmButtons.YesNo);
                if (resp != ConfirmResult.Yes) return;
            }
            try
            {
                // The busy flag is rendered before the long call so the button shows the saving
                // state.
                Saving = true;
                StateHasChanged();

                // ModelCreator builds the param; the header is copied with Mapster and the detail
                // list is a new list holding the same row objects.
                var param = ModelCreator.Create<CreateInventoryParam>();
                param.Info = new InventoryInfoDto
                {
                    Main = Mapster.TypeAdapter.Adapt<InventoryMainDto>(MainEntity),
                    Details = DetailList.ToList()
                };

                // 保存盘点单主表 + 明细
                var result = await Task.Run(() =>
                    TradeInventoryDal.CreateInventoryMain(param));

                // A null result is treated as a failed save and the page stays open.
                if (result != null)
                {
                    // 写盘点人签名日志
                    await WriteSignAsync("Counter", $"保存盘点单（共 {DetailList.Count} 行明细）");
                    await Message.Success("保存成功！");
                    // Navigates only after the sign log, so the log uses the page's MainEntity and
                    // cached IP/User-Agent.
                    Navigation.NavigateTo("/management/inventory/check", false, false);
                }
                else
                {
                    await Message.Error("保存失败，请重试");
                }
            }
            catch (Exception ex)
            {
                await Message.Error($"保存失败: {ex.Message}");
            }
            finally
            {
                // Runs on every path, including exceptions, so the buttons become active again.
                Saving = false;
            }
        }

        /// <summary>审核入口统一填充审核人 + 审核时间（取当前用户）</summary>
        private void FillAuditor(InventoryMainDto main)
        {
            // Writes into the copy passed in, not into MainEntity; AuditTime uses local time.
            if (main == null) return;
            main.AuditorId = CurrentUser.Id?.ToString() ?? string.Empty;
            main.AuditorName = CurrentUser.UserName;
            main.AuditTime = DateTime.Now;
        }

        /// <summary>写盘点签名日志（带客户端 IP/UA 与当前用户）；失败不阻断主流程</summary>
        private async Task WriteSignAsync(string signRole, string remark = null)
        {
            // No sign log is written when there is no header or order number.
            if (MainEntity == null || string.IsNullOrEmpty(MainEntity.OrderNo)) return;
            try
            {
                var sign = new SignInventoryParam
                {
                    TenantId = CurrentUser.TenantId,
                    CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                    CreatorName = CurrentUser.UserName,
                    LastModifierId = CurrentUser.Id?.ToString() ?? string.Empty,
                    OrderNo = MainEntity.OrderNo,
                    SignRole = signRole,
                    ClientIp = CachedClientIp,
                    DeviceInfo = CachedUserAgent,
                    Remark = remark,
                };
                // Any failure while writing the log is swallowed so the save or audit result
                // stands.
                await TradeInventoryDal.SignAsync(sign);
            }
            catch
            {
                // 签名日志失败不阻断主流程
            }
        }

        /// <summary>
        /// Approves the sheet: confirm, check for suspect stock movements during the freeze, send
        /// the approval with auditor data, write the sign log, then return to the list.
        /// </summary>
        private async Task OnAuditPassClick()
        {
            if (Saving || MainEntity == null) return;
            var resp = await ConfirmSvc.Show($"确定审核通过盘点单【{MainEntity.OrderNo}】吗？\n审核通过后将自动调整库存。",
                "审核确认", ConfirmButtons.YesNo);
            if (resp != ConfirmResult.Yes) return;

            // 冻结期内回扫可疑交易（盘点之外对账面有影响的流水）
            string suspectRemark = null;
            // The suspect check runs only for sheets with a freeze start time.
            if (MainEntity.FreezeStartTime != null)
            {
                try
                {
                    var detectParam = new DetectSuspectParam
                    {
                        TenantId = CurrentUser.TenantId,
                        CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                        CreatorName = CurrentUser.UserName,
                        LastModifierId = CurrentUser.Id?.ToString() ?? string.Empty,
                        MainId = MainEntity.Id
                    };
                    // Asks the DAL for stock movements that are not part of the count and touched
                    // this sheet's goods during the freeze.
                    var suspects = await TradeInventoryDal.DetectSuspectTxnAsync(detectParam);
                    if (suspects != null && suspects.Count > 0)
                    {
                        // 分类型汇总,便于对账核实
                        var typeSummary = string.Join("、", suspects.GroupBy(s => s.TxnType).Select(g => $"{g.Key} {g.Count()} 笔"));
                        // Shows at most five movements; 746 adds the remaining count, e.g. 8
                        // suspects gives 3 more.
                        var top = string.Join("\n", suspects.Take(5).Select(s => $"• {s.TxnTime:MM-dd HH:mm} {s.TxnType} {s.GoodCode} 批 {s.BatchNo} 数量{s.Quantity} 单号 {s.TxnOrderNo}"));
                        var more = suspects.Count > 5 ? $"\n…还有 {suspects.Count - 5} 笔" : "";
                        var resp2 = await ConfirmSvc.Show(
                            $"检测到冻结期间有 {suspects.Count} 笔非盘点库存流水（{typeSummary}），" +
                            $"这些流水可能导致账面差异，是否已核对无误？\n\n{top}{more}\n\n【是】继续审核，【否】取消审核。",
                            "冻结期间交易确认", ConfirmButtons.YesNo);
                        // Answering No cancels the approval before anything is sent.
                        if (resp2 != ConfirmResult.Yes)
                        {
                            await Message.Info("已取消审核");
                            return;
                        }
                        // Records that the auditor confirmed the suspects; it is added to the
                        // audit remark and to the sign log.
                        suspectRemark = $"冻结期内 {suspects.Count} 笔可疑流水已由审核人核对（{typeSummary}）";
                    }
                }
                catch (Exception detEx)
                {
                    // 回扫失败不阻断审核，仅提示
                    await Message.Warning("可疑流水回扫失败，将直接审核：" + detEx.Message);
                }
            }

            // Set only after both confirmations, so cancelling a dialog never leaves the page
            // busy.
            Saving = true;
            StateHasChanged();
            try
            {
                // Returning here still runs the finally block, which clears Saving.
                if (!Guid.TryParse(Id, out var id)) return;

                var param = ModelCreator.Create<AuditInventoryParam>();
                param.Info = new InventoryInfoDto
                {
                    Main = Mapster.TypeAdapter.Adapt<InventoryMainDto>(MainEntity),
                    Details = DetailList.ToList()
                };
                // The approval status goes in the param; the DAL call applies it.
                param.AuditStatus = AuditStatus.Approved;
                FillAuditor(param.Info.Main);
                // 可疑流水核查结果写入审核备注
                if (!string.IsNullOrEmpty(suspectRemark))
                {
                    // Appended after any existing remark with " | " instead of replacing it.
                    param.Info.Main.AuditRemark = string.IsNullOrEmpty(param.Info.Main.AuditRemark)
                        ? suspectRemark : param.Info.Main.AuditRemark + " | " + suspectRemark;
                }

                await Task.Run(() =>
                    TradeInventoryDal.AuditInventoryMain(param));

                // 审核通过签名日志
                await WriteSignAsync("Auditor", string.IsNullOrEmpty(suspectRemark) ? "审核通过，库存已自动调整" : "审核通过；" + suspectRemark);

                await Message.Success("审核通过，库存已自动调整！");
                Navigation.NavigateTo("/management/inventory/check", false, false);
            }
            catch (Exception ex)
            {
                await Message.Error($"审核失败: {ex.Message}");
            }
            finally
            {
                Saving = false;
            }
        }

        /// <summary>
        /// Rejects the sheet the same way as approval but without the suspect check and without a
        /// remark; the rejection status is set on the param.
        /// </summary>
        private async Task OnAuditFailClick()
        {
            if (Saving) return;
            var resp = await ConfirmSvc.Show("确定要审核拒绝此盘点单？",
                "审核拒绝", ConfirmButtons.YesNo);
            if (resp != ConfirmResult.Yes) return;

            Saving = true;
            StateHasChanged();
            try
            {
                // An invalid Id returns inside try, and finally still clears Saving.
                if (!Guid.TryParse(Id, out var id)) return;

                var param = ModelCreator.Create<AuditInventoryParam>();
                param.Info = new InventoryInfoDto
                {
                    Main = Mapster.TypeAdapter.Adapt<InventoryMainDto>(MainEntity),
                    Details = DetailList.ToList()
                };
                param.AuditStatus = AuditStatus.Rejected;
                FillAuditor(param.Info.Main);

                await Task.Run(() =>
                    TradeInventoryDal.AuditInventoryMain(param));

                await WriteSignAsync("Auditor", "审核拒绝");

                await Message.Success("已审核拒绝");
                Navigation.NavigateTo("/management/inventory/check", false, false);
            }
            catch (Exception ex)
            {
                await Message.Error($"操作失败: {ex.Message}");
            }
            finally
            {
                Saving = false;
            }
        }

        /// <summary>
        /// Cancels the sheet after confirmation, thawing it first if it is frozen; this handler
        /// does not use the Saving flag.
        /// </summary>
        private async Task OnCancelClick()
        {
            var resp = await ConfirmSvc.Show("确定要取消此盘点单？取消后将无法恢复。",
                "取消盘点", ConfirmButtons.YesNo);
            if (resp != ConfirmResult.Yes) return;

            try
            {
                if (!Guid.TryParse(Id, out var id)) return;
                // 冻结中先解冻再取消，避免取消后库存长期冻结
                if (IsFrozen)
                {
                    try
                    {
                        var thawParam = new Jalvanor.Erp.Models.Params.Common.BaseParam
                        {
                            TenantId = CurrentUser.TenantId,
                            CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                            CreatorName = CurrentUser.UserName,
                            LastModifierId = CurrentUser.Id?.ToString() ?? string.Empty
                        };
                        await TradeInventoryDal.ThawAsync(MainEntity.OrderNo, thawParam);
                    }
                    catch { /* 解冻失败不阻断取消 */ }
                }
                // The cancel runs on the thread pool; on success the page returns to the list.
                await Task.Run(() =>
                    InventoryApiDal.CancelCheck(id));

                await Message.Success("已取消盘点单");
                Navigation.NavigateTo("/management/inventory/check", false, false);
            }
            catch (Exception ex)
            {
                await Message.Error($"取消失败: {ex.Message}");
            }
        }

        /// <summary>应急解冻：强制解除该盘点单的冻结，解冻后快照失效，完成后重新加载。</summary>
        private async Task OnThawClick()
        {
            // Force-thaws a frozen sheet and reloads it, so FreezeEndTime and IsFrozen reflect the
            // new state.
            if (MainEntity == null) return;
            var resp = await ConfirmSvc.Show($"确定对盘点单【{MainEntity.OrderNo}】执行应急解冻？" +
                "解冻后快照失效，可疑交易回扫区间会以当前时间为结束时间。",
                "应急解冻", ConfirmButtons.YesNo);
            if (resp != ConfirmResult.Yes) return;
            try
            {
                var param = new Jalvanor.Erp.Models.Params.Common.BaseParam
                {
                    TenantId = CurrentUser.TenantId,
                    CreatorId = CurrentUser.Id?.ToString() ?? string.Empty,
                    CreatorName = CurrentUser.UserName,
                    LastModifierId = CurrentUser.Id?.ToString() ?? string.Empty
                };
                // Returns the number of snapshots released, shown in the success message.
                int n = await TradeInventoryDal.ThawAsync(MainEntity.OrderNo, param);
                await Message.Success($"已解冻 {n} 条快照");
                await LoadData();
            }
            catch (Exception ex)
            {
                await Message.Error("解冻失败: " + ex.Message);
            }
        }

        #endregion

        #region 货位显示（批次级库位接口）

        /// <summary>
        /// One static parser is shared by every page instance.
        /// </summary>
        private static readonly InventoryAiCommandParser AiParser = new InventoryAiCommandParser();
        /// <summary>货位过滤的货位 Id（为空时不过滤）</summary>
        private string vFilterShelfId = "";
        /// <summary>货位查询缓存：key=GoodCode_BatchNo → WarehouseShelfDto，避免表格多次渲染重复查询</summary>
        private Dictionary<string, Jalvanor.Erp.Models.Dtos.WarehouseShelfDto> ShelfCache = new Dictionary<string, Jalvanor.Erp.Models.Dtos.WarehouseShelfDto>();

        /// <summary>查询商品批次对应的货位；查询失败时缓存为空。</summary>
        private Jalvanor.Erp.Models.Dtos.WarehouseShelfDto GetResolvedShelf(string goodCode, string batchNo)
        {
            // Rows without a code get no shelf, and nothing is cached for them.
            if (string.IsNullOrEmpty(goodCode)) return null;
            // Code and batch number joined by "_": a null batch gives the same key as an empty
            // one, e.g. "A01_".
            var cacheKey = goodCode + "_" + batchNo;
            // Null results are cached too, so a failed or empty lookup is not retried while the
            // page is open.
            if (ShelfCache.ContainsKey(cacheKey)) return ShelfCache[cacheKey];
            try
            {
                // Uses the header's tenant; before loading the tenant is an empty string.
                var shelfParam = new Jalvanor.Erp.Models.Params.Common.BaseGetParam { TenantId = MainEntity?.TenantId ?? "" };
                var shelf = BatchShelfRelationBll.ResolveShelf(shelfParam, goodCode, batchNo ?? "");   // 批次-货位关系查询（按租户，BatchNo 可空）
                ShelfCache[cacheKey] = shelf;
                return shelf;
            }
            catch { ShelfCache[cacheKey] = null; return null; }
        }

        /// <summary>返回 "仓库/库区/货位" 格式的货位短名，找不到时返回 null（模板中渲染「未设置」）</summary>
        private string GetResolvedShelfName(string goodCode, string batchNo)
        {
            // Uses the same cached lookup as the shelf filter.
            var shelf = GetResolvedShelf(goodCode, batchNo);
            // Joins warehouse, zone and shelf names with "/", e.g. "Main/A/03"; null when no shelf
            // was found.
            return shelf == null ? null : $"{shelf.WarehouseName}/{shelf.ZoneName}/{shelf.ShelfName}";
        }

        #endregion
    }
}
