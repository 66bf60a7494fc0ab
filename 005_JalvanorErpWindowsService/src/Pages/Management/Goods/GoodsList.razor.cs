using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Goods
{
    /// <summary>
    /// All UI state sits in private fields, and each render rebuilds the tree from them. A change
    /// only shows after the framework re-renders following an event handler, or after an explicit
    /// StateHasChanged.
    /// </summary>
    [Route("/management/goods")]
    public class GoodsList : ComponentBase
    {
        /// <summary>
        /// Used only by OnStartSyncClick, which runs the bulk sync and feeds progress back through
        /// a callback.
        /// </summary>
        [Inject]
        private GoodsYaojianSyncService DrugSyncService { get; set; } = null!;

        /// <summary>
        /// Supplies the column metadata for the export drawer. OnExportClick loads it lazily the
        /// first time export is opened.
        /// </summary>
        [Inject]
        private DataImportService DpImportService { get; set; } = null!;
        /// <summary>
        /// Creates the query parameter object in BindingDataSource. The export loader does not use
        /// it and instead builds its parameter directly.
        /// </summary>
        [Inject]
        private ModelCreatorService ModelCreator { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;
        /// <summary>
        /// Its list and delete calls are synchronous. Every call site runs them through Task.Run.
        /// </summary>
        [Inject]
        GoodsBaseinfoDal GoodsBaseinfoDal { get; set; } = null!;
        [Inject]
        private ModalService Modal { get; set; } = null!;

        /// <summary>
        /// Shows error, warning and success messages, and the delete confirmation dialog.
        /// </summary>
        [Inject]
        private AppMessageService Message { get; set; } = null!;

        /// <summary>
        /// Used by the add and edit handlers to move to the type-specific detail page.
        /// </summary>
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;
        /// <summary>
        /// The text filters are bound two-way to the search inputs. They are read only when
        /// BindingDataSource runs, so typing does not query until Search is clicked.
        /// </summary>
        private string vKeyword = "";

        private string vAprvno = "";

        private string vFactory = "";

        /// <summary>
        /// A null value means all types. Zero means goods without a category. Any other value is
        /// cast directly to GoodsType in BindingDataSource.
        /// </summary>
        private int? vGoodType;

        /// <summary>
        /// When true, the query restricts status to Available and Created, which leaves disabled
        /// goods out.
        /// </summary>
        private bool vNoDisable = false;

        /// <summary>
        /// This field is inverted into ContainsZeroStock. True here means rows with zero stock are
        /// excluded.
        /// </summary>
        private bool vNoZeroStock = false;

        /// <summary>
        /// Replaced as a whole after each successful query. It is also the source for the row
        /// numbers and for the export drawer's current data.
        /// </summary>
        List<GoodsBaseinfoDto> TableData { get; set; } = new List<GoodsBaseinfoDto>();

        /// <summary>
        /// Comes back from the same query as the rows, so the counts in the type selector follow
        /// the active filters.
        /// </summary>
        private List<GoodsTypeStatItem> typeStats { get; set; } = new();

        /// <summary>
        /// Assigned by the component reference capture in BuildTableContent.
        /// </summary>
        private BootstrapBlazor.Components.Table<GoodsBaseinfoDto> dgvList { get; set; } = null!;

        /// <summary>
        /// This one instance is passed by reference as the query's PagerInfo. The query writes
        /// TotalCount back into it, and the pagination and sort callbacks change its fields in
        /// place.
        /// </summary>
        private PagerInfo vPagerInfo { get; set; } = new()
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        }; // 初始化PagerInfo对象

        /// <summary>
        /// Drives the loading overlay that BuildTableContent draws on top of the table.
        /// </summary>
        private bool loading = false;

        /// <summary>
        /// Replaced by the table's SelectedRowsChanged callback. The correction button is enabled
        /// only while it has rows, and it is also passed to the export drawer.
        /// </summary>
        private List<GoodsBaseinfoDto> SelectedRows = new();

        /// <summary>
        /// Set by the layout's selection-mode switch. It turns on multi-row selection in the table
        /// and chooses Single or Multiple correction.
        /// </summary>
        private bool vMultiSelect = false;

        /// <summary>
        /// Controls whether the correction modal is visible. While it is false,
        /// BuildCorrectionModalContent renders nothing inside the modal.
        /// </summary>
        private bool vCorrectionModalVisible = false;

        private InventoryCorrectionType vCorrectionType = InventoryCorrectionType.Single;

        /// <summary>
        /// Null for a full correction. For single or multiple correction it holds the distinct,
        /// non-blank codes of the selected goods.
        /// </summary>
        private List<string>? vCorrectionGoodCodes = null;

        private string vCorrectionModalTitle = "库存校正比对";

        /// <summary>
        /// Reported by the correction panel through OnApplyingChanged. While true, the modal cannot
        /// be closed by its close button, the Escape key or the cancel handler.
        /// </summary>
        private bool vIsApplying = false;

        private bool ExportVisible = false;

        /// <summary>
        /// Cached after the first load, so the metadata is fetched once per page instance unless
        /// the fetch returns an empty list.
        /// </summary>
        private List<ImportFieldMeta> ExportFields = new();

        /// <summary>
        /// Shows the export drawer, fetching the field metadata first if it has not been loaded
        /// yet.
        /// </summary>
        private void OnExportClick()
        {
            // An empty list works as the "not loaded" marker, so an empty metadata result is
            // fetched again on every click.
            if (ExportFields.Count == 0)
                ExportFields = DpImportService.GetFieldMetadata("Goods");
            ExportVisible = true;
        }

        /// <summary>
        /// The drawer calls this as AllDataLoader. It asks for one page of up to 999999 rows, which
        /// in practice means everything.
        /// </summary>
        private async Task<List<GoodsBaseinfoDto>> LoadAllGoodsForExport()
        {
            // This parameter is new and carries only paging, so the keyword, type, status, stock
            // and sort settings from the page are not applied to the export.
            var allParam = new GetGoodsBaseinfoListParam
            {
                PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 999999 }
            };
            var result = await Task.Run(() => GoodsBaseinfoDal.GetGoodsBaseinfoListWithStats(allParam));
            // A null result or a null page both give an empty list, so the drawer always receives
            // a list.
            return result?.Page?.Values ?? new List<GoodsBaseinfoDto>();
        }
        // 一键同步药品信息（西药 + 中成药）交互状态
        private bool vSyncModalVisible = false;
        /// <summary>
        /// SyncRunning and SyncDone pick the sync modal view. Neither set shows the intro,
        /// SyncRunning shows the progress bar, and SyncDone with a result shows the summary.
        /// </summary>
        private bool SyncRunning = false;
        private bool SyncDone = false;
        private int SyncPercent = 0;
        private string SyncStatusText = "";
        /// <summary>
        /// Holds the counts and error messages from the last finished sync. It is cleared each time
        /// the modal is opened.
        /// </summary>
        private BulkYaojianSyncResult? SyncResult = null;



        /// <summary>
        /// Called back by the type selector. It goes through OnSearchClick, so changing the type
        /// also returns to page one.
        /// </summary>
        private async Task OnGoodTypeSelected(int? type)
        {
            vGoodType = type;
            // 切换分类时立即触发查询
            await OnSearchClick();
        }

        /// <summary>
        /// The first page is loaded before OnInit runs, so an override of OnInit can rely on
        /// TableData, typeStats and the total count being filled.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await BindingDataSource();
            await OnInit();
        }
        /// <summary>
        /// The single query path for the page. It reads every filter field and vPagerInfo, then
        /// replaces TableData, the total count and typeStats when the query succeeds.
        /// </summary>
        private async Task BindingDataSource()
        {

            // The loading flag is raised and a render is forced before the query, so the overlay
            // appears before the blocking data call starts.
            loading = true;
            
            await InvokeAsync(StateHasChanged);
            // 先等待 UI 渲染完成（确保 loading 状态显示）
            await Task.Delay(50);
            
            // After clearing loading, this method does not render again itself. Callers depend on
            // the framework's render after a handler, or call StateHasChanged themselves, as the
            // sort and correction callbacks do.
            try
            {

                // A fresh parameter object is built for each query, so a filter that was cleared
                // does not carry over from the previous search.
                var param = ModelCreator.Create<GetGoodsBaseinfoListParam>();
                param.Keyword = vKeyword;
                param.Aprvno = vAprvno;
                param.Factory = vFactory;
                param.PagerInfo = vPagerInfo;
                // For example, vGoodType 0 sets only IsNoneGoodsCategory and leaves GoodType
                // unset. A value of 3 leaves the flag unset and sets GoodType to (GoodsType)3. A
                // null value sets neither.
                if (vGoodType.HasValue)
                {
                    if (vGoodType.Value == 0)
                    {
                        // 无分类
                        param.IsNoneGoodsCategory = true;
                    }
                    else
                    {
                        param.GoodType = (GoodsType)vGoodType.Value;
                    }
                }
                if (vNoDisable)
                {
                    param.GoodsStatus = new[] { GoodsStatus.Available, GoodsStatus.Created };
                }
                // For example, the default vNoZeroStock of false gives ContainsZeroStock true, so
                // goods with no stock are listed.
                param.ContainsZeroStock = !vNoZeroStock;

                // 查询时一起获取分类统计
                var result = await Task.Run(() =>
                    GoodsBaseinfoDal.GetGoodsBaseinfoListWithStats(param));

                // When the result is null, the previous rows, count and stats stay on screen.
                if (result != null)
                {
                    TableData = result.Page.Values;
                    // The total count is narrowed to int, and the pagination component takes it as
                    // an int.
                    vPagerInfo.TotalCount = (int)result.Page.TotalCount;
                    typeStats = result.TypeStats;
                }
            }
            catch (Exception ex)
            {
                // When the query fails, only a message is shown. TableData and the counts keep
                // their earlier values.
                await Message.Error($"加载列表失败: {ex.Message}");
            }
            finally
            {
                loading = false;
            }
        }

        /// <summary>
        /// An overridable hook that runs once after the first load. The base version does nothing.
        /// </summary>
        protected virtual Task OnInit()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns to page one before querying, because a narrower result may have fewer pages. For
        /// example, page 5 at size 20 would be empty if the new filter matches only 30 rows.
        /// </summary>
        private async Task OnSearchClick()
        {
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// Clears every filter, the type and the sort order, then reloads page one. The page size
        /// stays as the user last set it.
        /// </summary>
        private async Task OnResetClick()
        {
            // 重置筛选条件
            vKeyword = "";
            vAprvno = "";
            vFactory = "";
            vGoodType = null;
            vNoDisable = false;
            vNoZeroStock = false;

            vPagerInfo.SortFieldName = null;
            vPagerInfo.SortOrder = SortOrder.None;

            // 重置分页到第一页
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        /// <summary>
        /// 表格列标题点击排序回调：把 BootstrapBlazor 的排序语义翻译成
        /// PagerInfo.SortFieldName / SortOrder。
        /// 排序变更后重查并回到第一页。
        /// </summary>
        private string OnSortColumnChanged(string sortName, BootstrapBlazor.Components.SortOrder sortOrder)
        {
            // Clearing the sort sets the field name to null, so the query falls back to its
            // default ordering.
            vPagerInfo.SortFieldName = sortOrder == BootstrapBlazor.Components.SortOrder.Unset ? null : sortName;
            vPagerInfo.SortOrder = sortOrder switch
            {
                BootstrapBlazor.Components.SortOrder.Asc => SortOrder.Asc,
                BootstrapBlazor.Components.SortOrder.Desc => SortOrder.Desc,
                _ => SortOrder.None,
            };
            vPagerInfo.PageIndex = 1; // 排序后回到第一页

            // BootstrapBlazor 的排序回调是同步的，这里用 fire-and-forget 触发异步重查，
            // 查询结束后再 StateHasChanged 刷新表格
            _ = InvokeAsync(async () =>
            {
                await BindingDataSource();
                StateHasChanged();
            });

            // The Func signature of the table's OnSort requires a string return. The value is not
            // used for the query.
            return string.Empty;
        }

        /// <summary>
        /// 点击「增加XXX」按钮：按商品类型直接跳转到对应的新增页（见 GoodsRouteHelper）。
        /// </summary>
        private void OnAddByTypeClick(GoodsType type)
        {
            // Without forceLoad the page stays in the running app, so a Blazor route changes
            // rather than a full reload.
            Navigation.NavigateTo(Services.GoodsRouteHelper.RouteOf(type), forceLoad: false);
        }

        /// <summary>
        /// 编辑按钮点击事件
        /// </summary>
        private void OnEditClick(GoodsBaseinfoDto item)
        {
            // The edit route is built from the row's type and id, so each type opens its own
            // detail page.
            Navigation.NavigateTo(Services.GoodsRouteHelper.RouteOf(item.GoodType, item.Id), forceLoad: false);
        }

        /// <summary>
        /// 删除按钮点击事件
        /// </summary>
        private async Task OnDeleteClick(GoodsBaseinfoDto item)
        {
            // Nothing is deleted unless the user confirms in the dialog.
            var confirmed = await Message.ConfirmDeleteAsync($"确定删除「{item.GoodName}」？", "确认删除");
            if (!confirmed) return;

            try
            {
                // This is a soft delete. The reload keeps the current filters and page index.
                await Task.Run(() => GoodsBaseinfoDal.SoftDeleteGoodsBaseinfo(item.Id));
                await Message.Success("删除成功");
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error($"删除失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 获取商品状态颜色
        /// </summary>
        private string GetStateColor(GoodsStatus state)
        {
            // Any status not listed falls back to the default grey tag color.
            return state switch
            {
                GoodsStatus.Available => "green",   // 使用中 - 绿色
                GoodsStatus.Created => "orange",    // 新商品 - 橙色
                GoodsStatus.Disabled => "default",  // 禁止使用 - 灰色
                _ => "default",
            };
        }

        /// <summary>
        /// 获取商品状态名称
        /// </summary>
        private string GetStateName(GoodsStatus state)
        {
            // Any status not listed is shown as 未知.
            return state switch
            {
                GoodsStatus.Available => "使用中",
                GoodsStatus.Created => "新商品",
                GoodsStatus.Disabled => "禁止使用",
                _ => "未知",
            };
        }

        /// <summary>
        /// 获取商品类型对应的 Ant Design Tag 颜色
        /// </summary>
        private string GetGoodTypeColor(GoodsType type)
        {
            // 其他, 无分类 and any unlisted value all share the default color.
            return type switch
            {
                GoodsType.西药 => "blue",
                GoodsType.中成药 => "green",
                GoodsType.中药饮片 => "orange",
                GoodsType.保健品 => "pink",
                GoodsType.消毒用品 => "magenta",
                GoodsType.医疗服务 => "gold",
                GoodsType.保健食品 => "lime",
                GoodsType.中药材 => "cyan",
                GoodsType.医疗器械 => "purple",
                GoodsType.其他 => "default",
                GoodsType.无分类 => "default",
                _ => "default"
            };
        }

        /// <summary>
        /// 打印按钮点击事件
        /// </summary>
        private Task OnPrint()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// 商品库存校正：单选 / 多选比对（受顶部「多选状态」勾选开关控制）。
        /// 按当前选中的商品编码打开校正 Modal，复用 InventoryCorrectionPreviewPanel 组件；
        /// 确认应用后刷新商品表格即可看到最新库存。
        /// </summary>
        private void OnBatchCorrectionClick()
        {
            // SelectedRows is guarded against null as well as empty before codes are collected.
            if (SelectedRows == null || SelectedRows.Count == 0)
            {
                Message.Warning("请先选中或勾选要校正的商品行");
                return;
            }
            // Blank codes are dropped and duplicates merged. For example, selected codes "A", "A"
            // and "" give the single code "A".
            var codes = SelectedRows
                .Select(r => r.GoodCode)
                .Where(c => !string.IsNullOrWhiteSpace(c))!
                .Distinct()
                .ToList();
            if (codes.Count == 0)
            {
                Message.Warning("选中的行没有有效商品编码");
                return;
            }
            // 顶部「多选状态」勾选决定单选 / 多选
            vCorrectionType = vMultiSelect ? InventoryCorrectionType.Multiple : InventoryCorrectionType.Single;
            vCorrectionGoodCodes = codes;
            // For example, Multiple with three codes gives the title 库存校正比对（多选：3 个商品）.
            vCorrectionModalTitle = $"库存校正比对（{(vCorrectionType == InventoryCorrectionType.Multiple ? "多选" : "单选")}：{codes.Count} 个商品）";
            vCorrectionModalVisible = true;
            // An explicit render is needed because a synchronous handler has changed the modal
            // visibility and title.
            StateHasChanged();
        }

        /// <summary>
        /// 全部商品库存一键校正：
        /// 与「商品库存校正」共用同一个 Modal 和比对子组件。
        /// </summary>
        private void OnAllCorrectionClick()
        {
            // A full correction has no code list. The panel receives null for GoodCodes together
            // with the Full type.
            vCorrectionType = InventoryCorrectionType.Full;
            vCorrectionGoodCodes = null;
            vCorrectionModalTitle = "库存校正比对（全部商品）";
            vCorrectionModalVisible = true;
            StateHasChanged();
        }

        /// <summary>
        /// 校正 Modal 的取消/关闭回调：执行中拒绝关闭，避免半截状态。
        /// </summary>
        private void OnCorrectionModalCancel()
        {
            // Both the modal's own cancel and the panel's cancel callback come here, so both
            // honour the applying lock.
            if (vIsApplying)
            {
                Message.Warning("库存校正正在执行，请等待完成后再关闭");
                return;
            }
            vCorrectionModalVisible = false;
            StateHasChanged();
        }

        /// <summary>
        /// 应用完成后刷新商品表格
        /// </summary>
        private async Task OnCorrectionConfirmed(int affected)
        {
            // The applying lock is cleared here along with closing the modal, so that reopening
            // starts unlocked.
            vCorrectionModalVisible = false;
            vIsApplying = false;
            await BindingDataSource();
            StateHasChanged();
        }

        /// <summary>
        /// 校正阶段变化：applying=true 时锁住关闭按钮。
        /// </summary>
        private void OnCorrectionApplyingChanged(bool applying)
        {
            // Called by the correction panel at each change of phase. The render updates Closable
            // and Keyboard on the modal.
            vIsApplying = applying;
            StateHasChanged();
        }

        /// <summary>
        /// 「一键同步药品信息」：打开同步弹窗，由用户在弹窗内点击「开始同步」。
        /// </summary>
        private void OnSyncDrugInfoClick()
        {
            // 直接打开对话框（不做 Yes/No 确认）
            SyncRunning = false;
            // Every open starts from the intro view and clears the result of any earlier run.
            SyncDone = false;
            SyncPercent = 0;
            SyncStatusText = "";
            SyncResult = null;
            vSyncModalVisible = true;
        }

        private void OnSyncModalCancel()
        {
            // While a run is in progress the modal refuses to close. The modal's Closable and
            // Keyboard settings are also off in that state.
            if (SyncRunning)
            {
                Message.Warning("同步正在执行，请等待完成后再关闭");
                return;
            }
            vSyncModalVisible = false;
            StateHasChanged();
        }

        /// <summary>
        /// 开始同步：在后台线程跑 BulkSyncDrugInfoAsync，
        /// 回调里 InvokeAsync 回 UI 线程刷新进度条（跨线程访问 Blazor 状态必须这么做）。
        /// 完成后刷新商品表格。
        /// </summary>
        private async Task OnStartSyncClick()
        {
            // Stops a second click from starting a parallel run while one is still active.
            if (SyncRunning) return;
            SyncRunning = true;
            SyncDone = false;
            SyncPercent = 0;
            SyncStatusText = "正在准备…";
            StateHasChanged();

            try
            {
                // The sync runs off the render context. Each progress report, which carries a
                // percent and a message, is sent back through InvokeAsync before it touches
                // component state and renders.
                SyncResult = await Task.Run(() => DrugSyncService.BulkSyncDrugInfoAsync(async p =>
                {
                    await InvokeAsync(() =>
                    {
                        SyncPercent = p.Percent;
                        SyncStatusText = p.Message;
                        StateHasChanged();
                    });
                }));
                // The bar is forced to 100 in case the last reported percent was lower. The table
                // is then reloaded so it shows the updated goods.
                SyncPercent = 100;
                SyncDone = true;
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                // After a failure SyncDone stays false, so once SyncRunning is cleared the modal
                // shows the intro view again and the user can retry.
                await Message.Error($"同步失败: {ex.Message}");
            }
            finally
            {
                // Always clears the running flag and renders, so the view leaves the progress
                // state whether the run succeeded or failed.
                SyncRunning = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// 把追溯标识码字符串（逗号 / 竖线 / 分号分隔）拆成去重后的列表
        /// </summary>
        private static List<string> SplitDICodes(string? raw)
        {
            // Null, empty or whitespace-only input gives an empty list.
            if (string.IsNullOrWhiteSpace(raw))
                return new List<string>();
            // Pieces are trimmed and then deduplicated without regard to case, keeping the first
            // spelling. For example, "A, b|B;;C" gives A, b and C.
            return raw.Split(new[] { ',', '|', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The list frame, the export drawer and both modals are always in the tree. Their
            // Visible parameters, not their presence, decide what is shown.
            builder.OpenComponent<Shared.FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildFrameContent);
            builder.CloseComponent();

            // 导出抽屉
            builder.OpenComponent<Shared.DataPort.DataPortExportDrawer<GoodsBaseinfoDto>>(2);
            builder.AddAttribute(3, "Title", "导出商品资料");
            builder.AddAttribute(4, "FileNameBase", "商品资料");
            // The current rows and the selection are passed by reference, as they are at render
            // time. The drawer also gets the all-rows loader for a full export.
            builder.AddAttribute(5, "CurrentData", TableData);
            builder.AddAttribute(6, "SelectedRows", SelectedRows);
            builder.AddAttribute(7, "AllDataLoader", (Func<Task<List<GoodsBaseinfoDto>>>)LoadAllGoodsForExport);
            builder.AddAttribute(8, "Fields", ExportFields);
            builder.AddAttribute(9, "Visible", ExportVisible);
            // The drawer reports its close through VisibleChanged, which writes the flag back so
            // the next render keeps it hidden.
            builder.AddAttribute(10, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => ExportVisible = v));
            builder.CloseComponent();

            // 库存校正 Modal
            builder.OpenComponent<AntDesign.Modal>(11);
            builder.AddAttribute(12, "Title", vCorrectionModalTitle);
            builder.AddAttribute(13, "Visible", vCorrectionModalVisible);
            // The modal's Width parameter has a OneOf type, so the number is converted explicitly.
            builder.AddAttribute(14, "Width", (OneOf.OneOf<string, double>)1200d);
            builder.AddAttribute(15, "Centered", true);
            // The default footer is replaced by null. The buttons come from the correction panel
            // inside the modal.
            builder.AddAttribute(16, "Footer", (object?)null);
            builder.AddAttribute(17, "MaskClosable", false);
            // Both the close button and Escape are turned off while a correction is being applied.
            builder.AddAttribute(18, "Closable", !vIsApplying);
            builder.AddAttribute(19, "Keyboard", !vIsApplying);
            builder.AddAttribute(20, "WrapClassName", "inv-corr-modal-wrap");
            builder.AddAttribute(21, "BodyStyle", "height: calc(80vh - 110px); padding: 16px; overflow: hidden; display: flex; flex-direction: column;");
            builder.AddAttribute(22, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, OnCorrectionModalCancel));
            builder.AddAttribute(23, "ChildContent", (RenderFragment)BuildCorrectionModalContent);
            builder.CloseComponent();

            // 一键同步药品信息 Modal
            builder.OpenComponent<AntDesign.Modal>(24);
            builder.AddAttribute(25, "Title", "一键同步药品信息");
            builder.AddAttribute(26, "Visible", vSyncModalVisible);
            builder.AddAttribute(27, "Width", (OneOf.OneOf<string, double>)560d);
            builder.AddAttribute(28, "Centered", true);
            builder.AddAttribute(29, "Footer", (object?)null);
            builder.AddAttribute(30, "MaskClosable", false);
            builder.AddAttribute(31, "Closable", !SyncRunning);
            builder.AddAttribute(32, "Keyboard", !SyncRunning);
            builder.AddAttribute(33, "OnCancel", EventCallback.Factory.Create<MouseEventArgs>(this, OnSyncModalCancel));
            builder.AddAttribute(34, "ChildContent", (RenderFragment)BuildSyncModalContent);
            builder.CloseComponent();
        }

        private void BuildFrameContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "goods-category-bar");
            // The selector shows the active type, takes its counts from the last query, and
            // reports selections to OnGoodTypeSelected.
            builder.OpenComponent<Shared.GoodsTypeSelector>(2);
            builder.AddAttribute(3, "SelectedType", vGoodType);
            builder.AddAttribute(4, "ExternalStats", typeStats);
            builder.AddAttribute(5, "OnTypeSelected", EventCallback.Factory.Create<int?>(this, OnGoodTypeSelected));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<Shared.ListPageLayout>(6);
            // Switching selection mode only stores the flag. The table and the correction type
            // read it on the next render or click.
            builder.AddAttribute(7, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
            builder.AddAttribute(8, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
            builder.AddAttribute(9, "SearchContent", (RenderFragment)BuildSearchContent);
            builder.AddAttribute(10, "ButtonContent", (RenderFragment)BuildButtonContent);
            builder.AddAttribute(11, "TableContent", (RenderFragment)BuildTableContent);
            builder.AddAttribute(12, "PaginationContent", (RenderFragment)BuildPaginationContent);
            builder.CloseComponent();
        }

        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "goods-search-row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "goods-search-keyword");
            // Each input gets a setter and a matching expression, as bound Ant Design inputs
            // expect.
            AddTextInput(builder, 4, "搜索商品名称 / 编码", null, vKeyword, v => vKeyword = v, () => vKeyword);
            builder.CloseElement();
            AddTextInput(builder, 5, "批准文号", "width: 130px; flex: 0 0 130px;", vAprvno, v => vAprvno = v, () => vAprvno);
            AddTextInput(builder, 6, "生产厂家", "width: 150px; flex: 0 0 150px;", vFactory, v => vFactory = v, () => vFactory);
            // Clicking a pill only flips its flag. The new filter applies on the next search or on
            // any other reload.
            AddFilterPill(builder, 7, "不显示禁用", vNoDisable, () => vNoDisable = !vNoDisable);
            AddFilterPill(builder, 8, "不显示无库存", vNoZeroStock, () => vNoZeroStock = !vNoZeroStock);
            AddButton(builder, 9, "查询", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick), type: "primary");
            AddButton(builder, 10, "重置", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.CloseElement();
        }

        private void BuildButtonContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex justify-start");
            builder.AddAttribute(2, "style", "gap: 8px;");
            // Each button passes one GoodsType to the route helper. The tooltip lists the kinds of
            // goods that page covers.
            AddAddButton(builder, 3, "西药 / 中成药 / 中药饮片 / 中草药", "增加药品", GoodsType.西药);
            AddAddButton(builder, 4, "医疗器械（Ⅰ / Ⅱ / Ⅲ 类）", "增加器械", GoodsType.医疗器械);
            AddAddButton(builder, 5, "保健品 / 食品 / 化妆品 / 消毒用品 / 医疗服务 / 其他", "增加其它类型商品", GoodsType.其他);

            builder.OpenComponent<AntDesign.Tooltip>(6);
            // The tooltip explains why the button is disabled when nothing is selected. It is
            // empty otherwise.
            builder.AddAttribute(7, "Title", SelectedRows.Count == 0 ? "请先选中或勾选行" : "");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(tooltip =>
                AddButton(tooltip, 0, "商品库存校正", EventCallback.Factory.Create<MouseEventArgs>(this, OnBatchCorrectionClick), disabled: SelectedRows.Count == 0)));
            builder.CloseComponent();

            AddButton(builder, 9, "全部商品库存一键校正", EventCallback.Factory.Create<MouseEventArgs>(this, OnAllCorrectionClick));
            // The sync and export buttons are shown through PermView under the Edit and Export
            // actions.
            AddPermitted(builder, 10, "Edit", perm =>
                AddButton(perm, 0, "一键同步药品信息", EventCallback.Factory.Create<MouseEventArgs>(this, OnSyncDrugInfoClick), icon: "sync"));
            AddPermitted(builder, 11, "Export", perm =>
                AddButton(perm, 0, "导出", EventCallback.Factory.Create<MouseEventArgs>(this, OnExportClick), icon: "export"));
            builder.CloseElement();
        }

        private void BuildTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<GoodsBaseinfoDto>>(0);
            // The table's own paging is turned off because ListPagePagination drives paging. Rows
            // are virtualized at a fixed height of 36.
            builder.AddAttribute(1, "Items", (IEnumerable<GoodsBaseinfoDto>)TableData);
            builder.AddAttribute(2, "IsBordered", true);
            builder.AddAttribute(3, "ShowEmpty", true);
            builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(5, "IsMultipleSelect", vMultiSelect);
            builder.AddAttribute(6, "ShowToolbar", false);
            builder.AddAttribute(7, "ShowSearch", false);
            builder.AddAttribute(8, "ShowExtendButtons", false);
            builder.AddAttribute(9, "ShowDefaultButtons", false);
            builder.AddAttribute(10, "IsPagination", false);
            builder.AddAttribute(11, "ClickToSelect", true);
            builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(13, "RowHeight", 36f);
            // Header clicks go to OnSortColumnChanged, which turns them into server-side sorting.
            builder.AddAttribute(14, "OnSort", (Func<string, BootstrapBlazor.Components.SortOrder, string>)OnSortColumnChanged);
            builder.AddAttribute(15, "SelectedRows", SelectedRows);
            // The selection list is replaced, not changed in place, whenever the table reports new
            // selected rows.
            builder.AddAttribute(16, "SelectedRowsChanged", EventCallback.Factory.Create<List<GoodsBaseinfoDto>>(this, rows => SelectedRows = rows));
            // The column definitions are rebuilt for each row context, using the helpers below.
            builder.AddAttribute(17, "TableColumns", (RenderFragment<GoodsBaseinfoDto>)(context => columns => BuildTableColumns(columns, context)));
            builder.AddComponentReferenceCapture(18, component => dgvList = (BootstrapBlazor.Components.Table<GoodsBaseinfoDto>)component);
            builder.CloseComponent();
            // The overlay is drawn after the table, on top of it, only while a query is running.
            if (loading)
            {
                builder.AddMarkupContent(19, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div><span>数据加载中...</span></div></div>");
            }
        }

        private void BuildTableColumns(RenderTreeBuilder builder, GoodsBaseinfoDto context)
        {
            // The row number is based on the page. For example, the fifth row (index 4) on page 3
            // at size 20 shows 4 + 1 + 40 = 45.
            AddColumn(builder, 0, "序号", 60, context.Id, v => context.Id = v, () => context.Id,
                item => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "text-center");
                    cell.AddContent(2, TableData.IndexOf(item.Row) + 1 + (vPagerInfo.PageIndex - 1) * vPagerInfo.PageSize);
                    cell.CloseElement();
                },
                align: BootstrapBlazor.Components.Alignment.Center);
            AddColumn(builder, 1, "商品类型", 130, context.GoodType, v => context.GoodType = v, () => context.GoodType,
                item => cell => AddTag(cell, 0, GetGoodTypeColor(item.Row.GoodType), item.Row.GoodType.ToChineseName()));
            // Only the code column is marked sortable. Its header click reaches
            // OnSortColumnChanged.
            AddColumn(builder, 2, "商品编码", 200, context.GoodCode, v => context.GoodCode = v, () => context.GoodCode, sortable: true);
            AddColumn(builder, 3, "商品名称", 200, context.GoodName, v => context.GoodName = v, () => context.GoodName);
            AddColumn(builder, 4, "批准文号", 150, context.Aprvno, v => context.Aprvno = v, () => context.Aprvno);
            AddColumn(builder, 5, "生产厂家", 300, context.Factory, v => context.Factory = v, () => context.Factory);
            AddColumn(builder, 6, "包装规格", 120, context.PackageSpec, v => context.PackageSpec = v, () => context.PackageSpec);
            AddColumn(builder, 7, "追溯标识码", 200, context.DICode, v => context.DICode = v, () => context.DICode,
                item => cell =>
                {
                    // Codes are parsed again on every render of the cell from the raw delimited
                    // string.
                    var codes = SplitDICodes(item.Row.DICode);
                    if (codes.Count == 0)
                    {
                        // A grey dash marks a row with no usable code.
                        cell.AddMarkupContent(0, "<span style=\"color:#bfbfbf;\">—</span>");
                        return;
                    }
                    // 最多显示两个，其余放到提示里
                    foreach (var di in codes.Take(2))
                    {
                        AddTag(cell, 1, "blue", di, "margin:1px 4px 1px 0; font-family:Consolas,'Courier New',monospace;");
                    }
                    // For example, with five codes the cell shows two tags plus a "+3" tag whose
                    // tooltip lists all five.
                    if (codes.Count > 2)
                    {
                        cell.OpenComponent<AntDesign.Tooltip>(2);
                        cell.AddAttribute(3, "Title", string.Join(", ", codes));
                        cell.AddAttribute(4, "ChildContent", (RenderFragment)(tip =>
                            AddTag(tip, 0, "default", "+" + (codes.Count - 2), "margin:1px 0; cursor:help;")));
                        cell.CloseComponent();
                    }
                });
            AddColumn(builder, 8, "剂型", 120, context.Dosform, v => context.Dosform = v, () => context.Dosform);
            AddColumn(builder, 9, "单位", 120, context.Unit, v => context.Unit = v, () => context.Unit);
            AddColumn(builder, 10, "零售价格", 100, context.SalePrice, v => context.SalePrice = v, () => context.SalePrice,
                item => cell =>
                {
                    cell.AddContent(0, "¥");
                    // Prices use two decimals, so 12.5 shows as ¥12.50.
                    cell.AddContent(1, item.Row.SalePrice.ToString("F2"));
                });
            AddColumn(builder, 11, "当前库存", 100, context.StockQuantity, v => context.StockQuantity = v, () => context.StockQuantity);
            AddColumn(builder, 12, "当前拆零库存", 100, context.ChaiLingStockQuantity, v => context.ChaiLingStockQuantity = v, () => context.ChaiLingStockQuantity);
            AddColumn(builder, 13, "最新进价", 100, context.LastBuyinPrice, v => context.LastBuyinPrice = v, () => context.LastBuyinPrice,
                item => cell =>
                {
                    cell.AddContent(0, "¥");
                    cell.AddContent(1, item.Row.LastBuyinPrice.ToString("F2"));
                });
            AddColumn(builder, 14, "国家医保标准代码", 150, context.MedicalInsuranceCode, v => context.MedicalInsuranceCode = v, () => context.MedicalInsuranceCode);
            AddColumn(builder, 15, "上市许可持有人", 210, context.Holder, v => context.Holder = v, () => context.Holder);
            AddColumn(builder, 16, "商品可用状态", 100, context.State, v => context.State = v, () => context.State,
                item => cell => AddTag(cell, 0, GetStateColor(item.Row.State), GetStateName(item.Row.State)));
            AddColumn(builder, 17, "是否完成医保对码", 100, context.IsMedicalInsuranceMapped, v => context.IsMedicalInsuranceMapped = v, () => context.IsMedicalInsuranceMapped,
                item => cell => AddTag(cell, 0,
                    item.Row.IsMedicalInsuranceMapped ? "green" : "default",
                    item.Row.IsMedicalInsuranceMapped ? "已对码" : "未对码"));
            // The action column is fixed in place. Its edit and delete links are shown through
            // PermView under the Edit and Delete actions.
            AddColumn(builder, 18, "操作", 110, context.Id, v => context.Id = v, () => context.Id,
                item => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "action-btns");
                    AddPermitted(cell, 2, "Edit", perm =>
                        AddActionLink(perm, "btn-action-edit", "编辑", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row))));
                    AddPermitted(cell, 3, "Delete", perm =>
                        AddActionLink(perm, "btn-action-delete", "删除", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row))));
                    cell.CloseElement();
                },
                isFixed: true);
        }

        private void BuildPaginationContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Shared.ListPagePagination>(0);
            builder.AddAttribute(1, "Total", (int)vPagerInfo.TotalCount);
            // The index and size callbacks write straight into vPagerInfo. OnPageChanged then
            // reruns BindingDataSource, which reads those fields.
            builder.AddAttribute(2, "OnPageChanged", EventCallback.Factory.Create(this, BindingDataSource));
            builder.AddAttribute(3, "PageIndex", vPagerInfo.PageIndex);
            builder.AddAttribute(4, "PageIndexChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageIndex = v));
            builder.AddAttribute(5, "PageSize", vPagerInfo.PageSize);
            builder.AddAttribute(6, "PageSizeChanged", EventCallback.Factory.Create<int>(this, v => vPagerInfo.PageSize = v));
            builder.CloseComponent();
        }

        private void BuildCorrectionModalContent(RenderTreeBuilder builder)
        {
            // Rendering nothing while hidden removes the panel from the tree, so each open creates
            // a new panel with the current type and codes.
            if (!vCorrectionModalVisible)
                return;
            builder.OpenComponent<Inventory.Components.InventoryCorrectionPreviewPanel>(0);
            builder.AddAttribute(1, "Type", vCorrectionType);
            builder.AddAttribute(2, "GoodCodes", vCorrectionGoodCodes);
            builder.AddAttribute(3, "OnConfirmed", EventCallback.Factory.Create<int>(this, OnCorrectionConfirmed));
            builder.AddAttribute(4, "OnCancel", EventCallback.Factory.Create(this, OnCorrectionModalCancel));
            builder.AddAttribute(5, "OnApplyingChanged", EventCallback.Factory.Create<bool>(this, OnCorrectionApplyingChanged));
            builder.CloseComponent();
        }

        private void BuildSyncModalContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "padding: 8px 4px;");
            // Intro text and a start button appear only before a run. The progress view and the
            // summary view follow from the flags.
            if (!SyncRunning && !SyncDone)
            {
                builder.AddMarkupContent(2, "<p style=\"margin-bottom: 12px;\">将对<strong>所有西药 / 中成药</strong>商品按<strong>批准文号</strong>自动匹配药监信息：</p>");
                builder.AddMarkupContent(3, "<ul style=\"margin: 0 0 16px 18px; color: #595959; line-height: 1.9;\"><li>批准文号<strong>唯一命中</strong>药监记录 → 自动替换商品信息</li><li>命中<strong>多条</strong>或<strong>未命中</strong> → 跳过不动</li><li>仅覆盖药监侧<strong>非空</strong>字段，不会清空已有内容</li></ul>");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "style", "display:flex; justify-content:flex-end; gap:8px;");
                AddButton(builder, 6, "取消", EventCallback.Factory.Create<MouseEventArgs>(this, OnSyncModalCancel));
                AddButton(builder, 7, "开始同步", EventCallback.Factory.Create<MouseEventArgs>(this, OnStartSyncClick), type: "primary");
                builder.CloseElement();
            }
            else if (SyncRunning)
            {
                builder.OpenComponent<AntDesign.Progress>(8);
                builder.AddAttribute(9, "Percent", (double)SyncPercent);
                builder.AddAttribute(10, "Status", AntDesign.ProgressStatus.Active);
                builder.CloseComponent();
                builder.OpenElement(11, "p");
                builder.AddAttribute(12, "style", "margin-top: 12px; color: #595959;");
                builder.AddContent(13, SyncStatusText);
                builder.CloseElement();
            }
            else if (SyncDone && SyncResult != null)
            {
                builder.OpenComponent<AntDesign.Progress>(14);
                builder.AddAttribute(15, "Percent", 100d);
                builder.AddAttribute(16, "Status", AntDesign.ProgressStatus.Success);
                builder.CloseComponent();

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "style", "margin-top: 16px; line-height: 2;");
                // Each count is its own line. Replacements are shown in green, multiple matches in
                // amber, and the other skip reasons in grey.
                AddSyncStat(builder, 19, null, "参与商品（西药 + 中成药）：", SyncResult.Total);
                AddSyncStat(builder, 20, "color:#52c41a;", "成功替换：", SyncResult.Replaced);
                AddSyncStat(builder, 21, "color:#8c8c8c;", "已是最新（无变化）：", SyncResult.Unchanged);
                AddSyncStat(builder, 22, "color:#faad14;", "命中多条已跳过：", SyncResult.SkippedMultiple);
                AddSyncStat(builder, 23, "color:#8c8c8c;", "未匹配已跳过：", SyncResult.SkippedNone);
                AddSyncStat(builder, 24, "color:#8c8c8c;", "无批准文号已跳过：", SyncResult.NoApproval);
                // The failed line is added only when at least one item failed.
                if (SyncResult.Failed > 0)
                {
                    AddSyncStat(builder, 25, "color:#ff4d4f;", "处理失败：", SyncResult.Failed);
                }
                builder.CloseElement();

                // Error messages are listed in a scrollable box that is capped in height.
                if (SyncResult.Errors.Count > 0)
                {
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "style", "margin-top:12px; max-height:140px; overflow:auto; background:#fff2f0; border:1px solid #ffccc7; border-radius:4px; padding:8px; font-size:12px; color:#a8071a;");
                    foreach (var error in SyncResult.Errors)
                    {
                        builder.OpenElement(28, "div");
                        builder.AddContent(29, error);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "style", "display:flex; justify-content:flex-end; margin-top:16px;");
                // The close button goes through OnSyncModalCancel, which is not blocked here
                // because the run has already finished.
                AddButton(builder, 32, "关闭", EventCallback.Factory.Create<MouseEventArgs>(this, OnSyncModalCancel), type: "primary");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// 带权限控制的「增加XXX」按钮（含类型说明提示）
        /// </summary>
        private void AddAddButton(RenderTreeBuilder builder, int sequence, string tooltip, string text, GoodsType goodsType)
        {
            // The tooltip and button are wrapped in PermView under the Add action. The captured
            // goodsType fixes which route the click opens.
            AddPermitted(builder, sequence, "Add", perm =>
            {
                perm.OpenComponent<AntDesign.Tooltip>(0);
                perm.AddAttribute(1, "Title", tooltip);
                perm.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
                    AddButton(content, 0, text, EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddByTypeClick(goodsType)), type: "primary", icon: "plus")));
                perm.CloseComponent();
            });
        }

        /// <summary>
        /// Regions start their own sequence numbering, so every helper can use 0-based numbers no
        /// matter how many times it is called.
        /// </summary>
        private void AddTextInput(RenderTreeBuilder builder, int sequence, string placeholder, string? style, string value, Action<string> valueChanged, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<AntDesign.Input<string>>(0);
            builder.AddAttribute(1, "Placeholder", placeholder);
            if (style != null)
                builder.AddAttribute(2, "Style", style);
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.AddAttribute(5, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void AddFilterPill(RenderTreeBuilder builder, int sequence, string text, bool active, Action toggle)
        {
            // The active flag adds the "active" class to the pill, which is how the filter state
            // is shown.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "filter-pill " + (active ? "active" : ""));
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggle));
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each column binds to a row property through a value, a change callback and an
        /// expression. The alignment, sortable, fixed and template settings are added only when
        /// given.
        /// </summary>
        private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int width,
            TType field, Action<TType> fieldChanged, Expression<Func<TType>> fieldExpression,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<GoodsBaseinfoDto, TType>>? template = null,
            BootstrapBlazor.Components.Alignment? align = null, bool? sortable = null, bool isFixed = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<GoodsBaseinfoDto, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            if (align.HasValue)
                builder.AddAttribute(3, "Align", align);
            if (sortable.HasValue)
                builder.AddAttribute(4, "Sortable", sortable);
            if (isFixed)
                builder.AddAttribute(5, "Fixed", true);
            builder.AddAttribute(6, "Field", field);
            builder.AddAttribute(7, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
            builder.AddAttribute(8, "FieldExpression", fieldExpression);
            if (template != null)
                builder.AddAttribute(9, "Template", template);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A type or icon is added only when one is passed. Disabled is always set explicitly.
        /// </summary>
        private static void AddButton(RenderTreeBuilder builder, int sequence, string text, EventCallback<MouseEventArgs> onClick,
            string? type = null, string? icon = null, bool disabled = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<AntDesign.Button>(0);
            if (type != null)
                builder.AddAttribute(1, "Type", type);
            if (icon != null)
                builder.AddAttribute(2, "Icon", icon);
            builder.AddAttribute(3, "OnClick", onClick);
            builder.AddAttribute(4, "Disabled", disabled);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The content is handed to PermView together with the action name, inside its own region.
        /// </summary>
        private static void AddPermitted(RenderTreeBuilder builder, int sequence, string action, RenderFragment childContent)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<Shared.Components.PermView>(0);
            builder.AddAttribute(1, "Action", action);
            builder.AddAttribute(2, "ChildContent", childContent);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A style is added only when one is given. The text becomes the tag's child content.
        /// </summary>
        private static void AddTag(RenderTreeBuilder builder, int sequence, string color, string text, string? style = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<AntDesign.Tag>(0);
            builder.AddAttribute(1, "Color", color);
            if (style != null)
                builder.AddAttribute(2, "Style", style);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// No region is opened here. Callers place it inside a PermView child fragment, which has
        /// its own sequence numbering.
        /// </summary>
        private static void AddActionLink(RenderTreeBuilder builder, string cssClass, string text, EventCallback<MouseEventArgs> onClick)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "onclick", onClick);
            builder.AddContent(3, text);
            builder.CloseElement();
        }

        /// <summary>
        /// The value is taken as object, so any count type can be written into the bold element
        /// after the label.
        /// </summary>
        private static void AddSyncStat(RenderTreeBuilder builder, int sequence, string? style, string label, object value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            if (style != null)
                builder.AddAttribute(1, "style", style);
            builder.AddContent(2, label);
            builder.OpenElement(3, "strong");
            builder.AddContent(4, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
