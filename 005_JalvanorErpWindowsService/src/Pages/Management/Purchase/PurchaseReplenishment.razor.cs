/*
 * Code-behind for a Blazor page that lists paged restocking suggestions for the current tenant and
 * acts on them. Every load goes through BindingDataSource, which reads the urgency, keyword,
 * lead-time and need-order filter fields and the shared pager, then replaces the table rows, the
 * stats and the total count. Saving per-item stock thresholds and searching both end by calling
 * that same loader, so the table reflects the new state. Export writes only the rows already
 * loaded, while batch ordering queries all rows that need ordering and sends them to the data
 * layer to create purchase orders.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;


namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    /// <summary>
    /// 智能补货建议页
    /// </summary>
    public partial class PurchaseReplenishment : ComponentBase
    {
        #region 依赖注入

        [Inject] private ICurrentUser CurrentUser { get; set; }
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        [Inject] private ReplenishmentDal ReplenishmentDal { get; set; }

        [Inject] private AntDesign.ModalService ModalService { get; set; }
        [Inject] private AppMessageService Message { get; set; }

        [Inject] private NavigationManager NavigationManager { get; set; }

        [Inject] private BootstrapBlazor.Components.DownloadService Download { get; set; }

        #endregion

        #region 字段与属性

        private bool Loading;
        /// <summary>
        /// Rows for the current page only; export reads this list, so it covers just what is on
        /// screen.
        /// </summary>
        private List<ReplenishmentSuggestionDto> TableData = new();
        private ReplenishmentSuggestionStatsDto Stats = new();
        private string vUrgencyFilter = "all";
        private string vKeyword = "";
        /// <summary>
        /// Lead time in days, passed both to the paged query and to the batch-order query.
        /// </summary>
        private int vLeadTimeDays = 3;
        /// <summary>
        /// Shared pager state: the loader reads PageIndex and PageSize and writes back TotalCount.
        /// </summary>
        private PagerInfo vPagerInfo = new PagerInfo
        {
            PageIndex = 1,
            PageSize = PagerInfo.DefaultListPageSize,
            TotalCount = 0
        };

        #endregion

        #region 页面初始化

        protected override async Task OnInitializedAsync()
        {
            await BindingDataSource();
        }

        #endregion

        #region 数据加载

        private async Task BindingDataSource()
        {
            try
            {
                Loading = true;
                // Pushes a render so the loading state shows before the query starts.
                await InvokeAsync(StateHasChanged);

                // 异步加载数据，避免阻塞 UI 渲染
                await Task.Delay(50);

                // Runs the synchronous data-layer call on a worker thread so the page stays
                // responsive; the filter fields are read at call time.
                var vResult = await Task.Run(() => ReplenishmentDal
                    .GetReplenishmentSuggestionsPaged(
                        tenantId: CurrentUser.TenantId,
                        leadTimeDays: vLeadTimeDays,
                        urgencyFilter: vUrgencyFilter,
                        keyword: vKeyword,
                        onlyNeedOrder: vOnlyNeedOrder,
                        pager: vPagerInfo));

                TableData = vResult.PageData;
                Stats = vResult.Stats;
                // Stores the full filtered count rather than the page length, so the pager can
                // compute the number of pages.
                vPagerInfo.TotalCount = vResult.TotalCount;
            }
            catch (Exception ex)
            {
                // Any load failure is shown as a message, and the previous rows and stats stay in
                // place.
                await Message.Error("计算补货建议失败: " + ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }

        #endregion

        #region 搜索

        private async Task OnSearchClick()
        {
            // Back to the first page so a narrower result set does not leave the pager beyond its
            // last page.
            vPagerInfo.PageIndex = 1;
            await BindingDataSource();
        }

        #endregion

        #region 算法解释折叠

        private bool vAlgoTipExpanded;
        /// <summary>
        /// Read by the loader as the need-order filter; the batch-order query passes true for it
        /// regardless of this value.
        /// </summary>
        private bool vOnlyNeedOrder;

        #endregion

        #region 单品安全库存设置

        private bool vSettingModalVisible;
        private bool SettingSaving;
        private ReplenishmentSuggestionDto vEditingItem;
        private int vSettingWarning;
        private int vSettingMin;
        private int vSettingMax;

        private void OnOpenSettingClick(ReplenishmentSuggestionDto item)
        {
            // Keeps the row for its GoodCode, but copies the three values into separate fields so
            // edits in the dialog leave the row unchanged until a save and reload.
            vEditingItem = item;
            vSettingWarning = item.WarningStock;
            vSettingMin = item.MinStock;
            vSettingMax = item.MaxStock;
            vSettingModalVisible = true;
        }

        private async Task OnSaveSettingClick()
        {
            if (vEditingItem == null)
            {
                vSettingModalVisible = false;
                return;
            }
            // Each value must be zero or more; on failure the dialog stays open.
            if (vSettingWarning < 0 || vSettingMin < 0 || vSettingMax < 0)
            {
                await Message.Warning("库存设置不能为负数");
                return;
            }
            // A maximum of 0 skips the range check: min 10 with max 0 passes, but min 10 with max
            // 5 is rejected.
            if (vSettingMax > 0 && vSettingMax < vSettingMin)
            {
                await Message.Warning("最大库存不能小于最小库存");
                return;
            }

            try
            {
                SettingSaving = true;
                var vGoodCode = vEditingItem.GoodCode;
                var vAffected = await Task.Run(() => ReplenishmentDal
                    .UpdateGoodsReplenishmentSettings(
                        tenantId: CurrentUser.TenantId,
                        goodCode: vGoodCode,
                        warningStockQuantity: vSettingWarning,
                        minStockQuantity: vSettingMin,
                        maxStockQuantity: vSettingMax));
                // Zero affected rows means no matching goods record was updated; the method
                // returns with the dialog still open, and finally still clears SettingSaving.
                if (vAffected == 0)
                {
                    await Message.Warning("商品不存在或已被禁用");
                    return;
                }
                await Message.Success("补货设置已保存，重新计算补货建议中...");
                vSettingModalVisible = false;
                // Reloads so the suggestions are recomputed with the new thresholds.
                await BindingDataSource();
            }
            catch (Exception ex)
            {
                await Message.Error("保存失败: " + ex.Message);
            }
            finally
            {
                SettingSaving = false;
            }
        }

        #endregion

        #region 导出

        private async Task OnExportClick()
        {
            try
            {
                // This check also guards vQuery.First() below, which needs at least one row.
                if (TableData.Count == 0)
                {
                    await Message.Warning("当前列表无数据可导出");
                    return;
                }

                var vExportPath = await Task.Run(() =>
                {
                    // Projects each row to a flat anonymous type and maps urgency codes:
                    // "Critical" and "Warning" get their own labels, and any other value gets the
                    // third label.
                    var vQuery = TableData.Select(x => new
                    {
                        x.GoodCode,
                        x.GoodName,
                        x.Spec,
                        x.Unit,
                        x.CurrentStock,
                        x.AvgDailySales,
                        x.DaysOfSupply,
                        x.InTransitQty,
                        x.SafetyStock,
                        x.SuggestedOrderQty,
                        x.LastBuyinPrice,
                        x.EstimatedCost,
                        Urgency = x.Urgency == "Critical" ? "紧急" : x.Urgency == "Warning" ? "建议补货" : "充足",
                        x.LastSupplierName
                    }).ToList();

                    // The file name carries a timestamp to the second, so exports made in
                    // different seconds get different temp files.
                    var vFilePath = Path.Combine(Path.GetTempPath(), $"智能补货建议_{DateTime.Now:yyyyMMddHHmmss}.xlsx");
                    using (var vWorkbook = new ClosedXML.Excel.XLWorkbook())
                    {
                        var vWorksheet = vWorkbook.Worksheets.Add("补货建议");
                        // Columns come from the anonymous type's properties found by reflection,
                        // and header cells use the property names.
                        var vProps = vQuery.First().GetType().GetProperties();

                        // 写表头
                        for (var i = 0; i < vProps.Length; i++)
                        {
                            vWorksheet.Cell(1, i + 1).Value = vProps[i].Name;
                        }

                        // 写数据
                        for (var row = 0; row < vQuery.Count; row++)
                        {
                            for (var col = 0; col < vProps.Length; col++)
                            {
                                // Data starts on row 2 because row 1 holds the header. Each value
                                // is written as text, and a null property gives null instead of
                                // throwing.
                                vWorksheet.Cell(row + 2, col + 1).Value = vProps[col].GetValue(vQuery[row])?.ToString();
                            }
                        }
                        vWorkbook.SaveAs(vFilePath);
                    }
                    return vFilePath;
                });
                // Streams the saved temp file to the browser; the stream is disposed once the
                // download call finishes.
                await using (var vStream = File.OpenRead(vExportPath))
                {
                    await Download.DownloadFromStreamAsync(new BootstrapBlazor.Components.DownloadOption { FileName = Path.GetFileName(vExportPath), FileStream = vStream });
                }

                await Message.Success("导出成功");
            }
            catch (Exception ex)
            {
                await Message.Error("导出失败: " + ex.Message);
            }
        }

        #endregion

        #region 一键生成采购单

        private async Task OnBatchCreateOrderClick()
        {
            try
            {
                // 重新加载当前所有需要补货的数据（不做分页）
                var vResult = await Task.Run(() => ReplenishmentDal
                    .GetReplenishmentSuggestionsPaged(
                        tenantId: CurrentUser.TenantId,
                        leadTimeDays: vLeadTimeDays,
                        urgencyFilter: "all",
                        keyword: "",
                        onlyNeedOrder: true,
                        pager: new PagerInfo { PageIndex = 1, PageSize = int.MaxValue }));
                // The batch query ignores the page's urgency and keyword filters but keeps the
                // lead time, with a page size of int.MaxValue so one page holds every row.
                var vNeedOrder = vResult.PageData;

                if (vNeedOrder.Count == 0)
                {
                    await Message.Warning("当前没有需要补货的商品（建议数量都为 0）");
                    return;
                }

                var vHasSupplier = vNeedOrder.Where(d => !string.IsNullOrEmpty(d.LastSupplierId)).ToList();
                var vNoSupplier = vNeedOrder.Where(d => string.IsNullOrEmpty(d.LastSupplierId)).ToList();

                // 计算生成数量
                var vCount = vHasSupplier
                    .GroupBy(d => d.LastSupplierId)
                    .Count() + (vNoSupplier.Count > 0 ? 1 : 0);
                var vConfirmContent = $"将根据上次供货商自动分组，生成 {vCount} 张采购单（共 {vNeedOrder.Count} 个品种）";
                if (vNoSupplier.Count > 0)
                {
                    vConfirmContent += $"，其中 {vNoSupplier.Count} 个商品无历史供货商，将合并为一张";
                }

                // Cancelling the dialog makes ConfirmAsync return false, and nothing is created.
                if (!await ModalService.ConfirmAsync(new AntDesign.ConfirmOptions
                {
                    Title = "确认生成采购单",
                    Content = vConfirmContent,
                    OkText = "确定生成",
                    CancelText = "取消",
                    Centered = true
                }))
                {
                    return;
                }

                // Items holds every row needing an order, including those without a supplier; the
                // purchaser is the current user's Id as a string.
                var vParam = new GenerateAutoPurchaseOrderParam
                {
                    TenantId = CurrentUser.TenantId,
                    PurchaserId = CurrentUser.Id.ToString(),
                    Items = vNeedOrder
                };

                var vResult2 = await ReplenishmentDal.GenerateAutoPurchaseOrdersAsync(vParam);

                await Message.Success($"已成功生成 {vResult2.CreatedCount} 张采购单！请到采购订单页面审核");

                // 跳转到采购订单列表页
                NavigationManager.NavigateTo("/management/purchase", false, false);
            }
            catch (Exception ex)
            {
                // This catch also covers failures of the bulk query and the confirm dialog, not
                // only order creation.
                await Message.Error("一键生成采购单失败: " + ex.Message);
            }
        }

        #endregion
    }
}
