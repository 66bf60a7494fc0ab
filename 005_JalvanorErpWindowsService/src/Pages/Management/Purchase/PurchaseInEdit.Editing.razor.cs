/*
 * Code-behind for the purchase-in order editor page. It loads or creates an order, holds its lines
 * in OrdList, adds goods one at a time or in bulk from a purchase order, and loads and saves
 * batch-to-shelf links for each line. On start, OnInitializedAsync parses the query string, then
 * binds data, then loads users. Binding reads the source order numbers that parsing sets, so the
 * order matters. AddedGoodCodes tracks the goods codes already on the order, and
 * DetailShelfMapping links each line Id to a shelf Id. Each line edit in this code ends by
 * recomputing OrdMain.TotalAmt from TotalAmount.
 */
using AntDesign;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.Params.License;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    public partial class PurchaseInEdit : ComponentBase
    {
        #region 参数和计算属性

        /// <summary>
        /// 获取路由参数单号
        /// </summary>
        [Parameter]
        public string OrderNo { get; set; }

        /// <summary>
        /// 是否编辑模式
        /// </summary>
        private bool IsEdit => !string.IsNullOrEmpty(OrderNo);

        /// <summary>
        /// Sums the line amounts; for example, lines of 3 × 10 and 2 × 5 give 40, and an empty list
        /// gives 0.
        /// </summary>
        private decimal TotalAmount => OrdList.Sum(d => d.TotalAmt);

        private string GetPageTitle()
        {
            // Read-only mode wins over edit or new, so a read-only link to an existing order still
            // shows the details title.
            if (IsReadonly) return "入库单详情";
            return IsEdit ? "编辑入库单" : "新增入库单";
        }

        /// <summary>
        /// A new list is built on every read, so the cards always show the current line count and
        /// the summed received and stocked quantities.
        /// </summary>
        private List<OrderSummaryCard.KpiItem> SummaryKpis => new()
        {
            new OrderSummaryCard.KpiItem { Label = "商品种类", Value = OrdList.Count.ToString() },
            new OrderSummaryCard.KpiItem { Label = "到货总量", Value = OrdList.Sum(d => d.RecvQuantity).ToString() },
            new OrderSummaryCard.KpiItem { Label = "入库总量", Value = OrdList.Sum(d => d.Quantity).ToString() },
        };

        /// <summary>
        /// 供应商选中后检查经营许可证，过期报错、到期前 30 天发警告
        /// </summary>
        private void OnSupplierSelected(SupplierDto supplier)
        {
            // A default date means no expiry date is on record, so no check is done.
            if (supplier.LicenseExpiryDate == default) return;

            // Whole days left. Expiry tomorrow gives 1, expiry today gives 0 (a warning, not an
            // error), and expiry yesterday gives -1 (an error).
            var days = (supplier.LicenseExpiryDate - DateTime.Today).Days;
            if (days < 0)
            {
                // Only a message is shown; the supplier stays selected.
                MessageService.Error(
                    $"供货商【{supplier.SupplierName}】的经营许可证已过期（{supplier.LicenseExpiryDate:yyyy-MM-dd}），GSP规定不得向资质过期供应商采购！");
                return;
            }
            // Any expiry from today up to 30 days ahead, both ends included, gives a warning.
            if (days <= 30)
            {
                MessageService.Warning(
                    $"供货商【{supplier.SupplierName}】的经营许可证将于 {supplier.LicenseExpiryDate:yyyy-MM-dd} 到期（剩余{days}天），请提醒供货商及时续证。");
            }
        }

        /// <summary>
        /// 明细数量/单价变更 → 同步 TotalAmt + OrdMain.TotalAmt + 联动零售价
        /// </summary>
        private void CalcDetailAmount(BuyinListDto d)
        {
            // For example, 12 × 2.50 gives 30.00 for the line. The header total is summed
            // afterwards, so it includes this new value.
            d.TotalAmt = d.Quantity * d.Price;
            OrdMain.TotalAmt = TotalAmount;
            // SalePrice is overwritten only when an automatic retail price comes back; otherwise
            // any price already entered is kept.
            var autoPrice = CalcAutoRetailPrice(d.Price);
            if (autoPrice.HasValue) d.SalePrice = autoPrice.Value;
            StateHasChanged();
        }

        private async Task OnOpenGoodsDrawerClick()
        {
            // The drawer reference can be null before the component has rendered, so the click
            // does nothing in that case.
            if (UcGoodsDrawerSelect != null)
                await UcGoodsDrawerSelect.OpenAsync();
        }

        private async Task OnRemoveDetailClick(BuyinListDto item)
        {
            // The prompt falls back to the goods code when the line has no name.
            var confirmed = await MessageService.ConfirmDeleteAsync($"确定删除「{item.GoodName ?? item.GoodCode}」？", "确认删除");
            if (!confirmed) return;
            OrdList.Remove(item);
            // Removing the code keeps AddedGoodCodes in step with OrdList, so the same goods can
            // be added again later.
            AddedGoodCodes.Remove(item.GoodCode);
            OrdMain.TotalAmt = TotalAmount;
            StateHasChanged();
        }

        #endregion

        #region 生命周期

        /// <summary>
        /// Query parsing must run first, because BindingDataSource reads the source order numbers
        /// it sets.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            ParseQueryParams();
            await BindingDataSource();
            await LoadUserListForReverseAsync();
        }

        private async Task LoadUserListForReverseAsync()
        {
            try
            {
                var userParam = new BaseParam { TenantId = CurrentUser.TenantId };
                // The synchronous data call runs on a worker thread. Both a null result and an
                // exception leave an empty list, never null.
                var list = await Task.Run(() => SysUserAccountDal.GetUserCacheList(userParam));
                UserListForReverse = list ?? new List<UserAccountDto>();
            }
            catch
            {
                UserListForReverse = new List<UserAccountDto>();
            }
        }

        /// <summary>
        /// True only for a new order that has no purchase order, takeover order or extraction
        /// source linked to it.
        /// </summary>
        private bool IsStandaloneNew() =>
            !IsEdit && string.IsNullOrEmpty(OrdMain.PurchaseOrderNo) &&
            string.IsNullOrEmpty(OrdMain.TakeoverOrderNo) &&
            string.IsNullOrEmpty(OrdMain.ExtractSourceOrder);

        /// <summary>
        /// 保存前询问是否反向补录采购单 + 验收单
        /// </summary>
        private async Task<(bool? Confirmed, ReverseGenChainParam Params)> AskReverseGenAsync()
        {
            // The tuple result means: false to save only this order; null when the user cancels
            // the second dialog or the modal reference is missing; true with parameters to also
            // generate the purchase and acceptance orders.
            if (!IsStandaloneNew())
                return (false, null);

            var confirmed = await ModalService.ConfirmAsync(new AntDesign.ConfirmOptions
            {
                Title = "反向补录",
                Content = "本入库单未关联采购单/验收单。是否在保存的同时反向补录采购单 + 验收单（自动审核通过、串成完整业务链）？",
                OkText = "反向补录",
                CancelText = "仅保存入库单",
                Centered = true
            });

            if (!confirmed) return (false, null);

            if (UcReverseGenChainModal == null) return (null, null);
            // The dialog starts with the edited order time if there is one, falling back to the
            // header time, and with the current user.
            var (proceed, p) = await UcReverseGenChainModal.ShowAsync(
                vOrderTime ?? OrdMain.OrderTime,
                CurrentUser.Id.ToString(),
                CurrentUser.UserName ?? string.Empty);
            if (!proceed) return (null, null);
            return (true, p);
        }

        private void ParseQueryParams()
        {
            // The query string is read from the page's current absolute URI.
            var uri = NavigationManager.ToAbsoluteUri(NavigationManager.Uri);
            var queryParams = QueryHelpers.ParseQuery(uri.Query);

            // Read-only is switched on only when the value is exactly "1"; any other value leaves
            // the current mode.
            if (queryParams.TryGetValue("readonly", out var readonlyVal) && readonlyVal == "1")
                IsReadonly = true;

            // "from" carries a purchase order number, and "fromTakeover" carries a takeover order
            // number.
            if (queryParams.TryGetValue("from", out var fromPurchase))
                vFromPurchaseOrderNo = fromPurchase;

            if (queryParams.TryGetValue("fromTakeover", out var fromTakeover))
                vFromTakeoverOrderNo = fromTakeover;
        }

        private async Task BindingDataSource()
        {
            try
            {
                // Dictionaries are loaded before either branch runs, for both editing and new
                // orders.
                await LoadDictionaries();

                if (IsEdit)
                {
                    await LoadOrder();
                }
                else
                {
                    // A new order sets the purchaser, takeover, store manager and auditor all to
                    // the current user.
                    OrdMain = await ModelCreator.CreateOrderMainAsync<BuyinMainDto>(OrderType.BuyIn);
                    OrdMain.OrderTime = DateTime.Now;
                    OrdMain.PurchaserId = CurrentUser.Id.ToString();
                    OrdMain.TakeoverId = CurrentUser.Id.ToString();
                    OrdMain.StoreManagerId = CurrentUser.Id.ToString();
                    OrdMain.AuditorId = CurrentUser.Id.ToString();

                    // vOrderTime starts as a copy of the header time.
                    vOrderTime = OrdMain.OrderTime;

                    // When both sources are given, the purchase order wins and the takeover source
                    // is ignored.
                    if (!string.IsNullOrEmpty(vFromPurchaseOrderNo))
                    {
                        await AutoExtractFromPurchase(vFromPurchaseOrderNo);
                    }
                    else if (!string.IsNullOrEmpty(vFromTakeoverOrderNo))
                    {
                        await AutoExtractFromTakeover(vFromTakeoverOrderNo);
                    }
                }

                // The remark box opens at start only when the loaded or extracted order already
                // has a remark that is not blank.
                ShowRemark = !string.IsNullOrWhiteSpace(OrdMain.Remark);
            }
            catch (Exception ex)
            {
                // Any failure in loading shows one message. The page keeps whatever state was set
                // before the failure.
                await MessageService.Error("加载失败: " + ex.Message);
            }
        }

        #endregion

        #region 批次-货位关联操作

        /// <summary>
        /// For each line, the first 10 links for its goods code and batch number are fetched. An
        /// exception stops the loop without a message, so later lines get no shelf.
        /// </summary>
        private async Task LoadBatchShelfRelations()
        {
            try
            {
                foreach (var detail in OrdList)
                {
                    var param = ModelCreator.Create<GetBatchShelfListParam>();
                    param.GoodCode = detail.GoodCode;
                    param.BatchNo = detail.BatchNo;
                    param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };

                    var result = await Task.Run(() => BatchShelfRelationDal.GetBatchShelfList(param));
                    var relations = result?.Values ?? new List<BatchShelfRelationDto>();

                    if (relations.Any())
                    {
                        // The primary link is used when there is one; otherwise the first one
                        // returned is used.
                        var relation = relations.FirstOrDefault(r => r.IsPrimary) ?? relations.First();
                        detail.ShelfName = relation.ShelfName;
                        // The link is keyed by the line Id, which SaveBatchShelfRelations reads
                        // back.
                        DetailShelfMapping[detail.Id] = relation.ShelfId;
                    }
                }
            }
            catch
            {
                // 静默处理
            }
        }

        private async Task SaveBatchShelfRelations()
        {
            // A save failure stops the loop and is shown to the user; earlier relations stay saved
            // and later ones are not written.
            try
            {
                foreach (var detail in OrdList)
                {
                    // A line is written only when it has a mapped shelf Id that is not empty and
                    // that shelf is found in AvailableShelves by its Id as a string; other lines
                    // are skipped without a message.
                    if (DetailShelfMapping.TryGetValue(detail.Id, out var shelfId) && !string.IsNullOrEmpty(shelfId))
                    {
                        var shelf = AvailableShelves.FirstOrDefault(s => s.Id.ToString() == shelfId);
                        if (shelf != null)
                        {
                            var relation = ModelCreator.Create<BatchShelfRelationEntity>();
                            relation.GoodCode = detail.GoodCode;
                            relation.GoodName = detail.GoodName;
                            relation.BatchNo = detail.BatchNo;
                            relation.ShelfId = shelfId;
                            relation.ShelfCode = shelf.ShelfCode;
                            relation.ShelfName = shelf.ShelfName;
                            relation.ZoneId = shelf.ZoneId;
                            relation.ZoneName = shelf.ZoneName;
                            relation.WarehouseId = shelf.WarehouseId;
                            relation.WarehouseName = shelf.WarehouseName;
                            relation.Quantity = detail.Quantity;
                            // Each saved link is marked primary and carries the line's stocked
                            // quantity.
                            relation.IsPrimary = true;

                            await Task.Run(() => BatchShelfRelationDal.SaveOrUpdate(relation));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageService.Error("货位关联保存失败: " + ex.Message);
            }
        }

        #endregion

        #region 商品添加

        private async Task OnSingleGoodsAdded(GoodsBaseinfoDto goods)
        {
            // Goods already on the order are ignored without a message; the check runs on OrdList
            // itself.
            if (OrdList.Any(d => d.GoodCode == goods.GoodCode)) return;

            var detail = ModelCreator.Create<BuyinListDto>();
            detail.OrderNo = OrdMain.OrderNo;
            detail.SupplierId = OrdMain.SupplierId;
            detail.GoodCode = goods.GoodCode;
            detail.GoodName = goods.GoodName;
            detail.Spec = goods.Spec;
            detail.PackageSpec = goods.PackageSpec;
            detail.Factory = goods.Factory;
            detail.Unit = goods.Unit;
            detail.GoodsUnit = goods.Unit;
            detail.GoodType = goods.GoodType;
            detail.DrugType = goods.DrugType;
            detail.TradingUnit = goods.Unit;
            detail.IsFirstApvRegistered = goods.IsFirstApvRegistered;
            detail.BusinessScope = goods.BusinessScope;
            detail.LastBuyinPrice = goods.LastBuyinPrice;
            detail.ChaiLingUnit = goods.ChaiLingUnit;
            detail.IsAllowChaiLing = goods.IsAllowChaiLing;
            detail.ChaiLingRate = goods.ChaiLingRate;
            detail.LastChaiLingBuyinPrice = goods.LastChaiLingBuyinPrice;
            // The new line starts at the last purchase price with quantity 1, so its amount equals
            // that price.
            detail.Price = goods.LastBuyinPrice;
            detail.RecvQuantity = 1;
            detail.Quantity = 1;
            detail.TotalAmt = goods.LastBuyinPrice;

            var autoPrice = CalcAutoRetailPrice(detail.Price);
            if (autoPrice.HasValue) detail.SalePrice = autoPrice.Value;

            // Dictionary defaults are applied before the line joins the list and the totals.
            ApplyDictDefaults(detail);
            OrdList.Add(detail);
            AddedGoodCodes.Add(goods.GoodCode);

            OrdMain.TotalAmt = TotalAmount;
            // The render is queued through the component's dispatcher, because this runs as a
            // callback from another component.
            await InvokeAsync(StateHasChanged);
        }

        #endregion

        #region 提取操作

        private async Task OnExtractFromPurchaseClick()
        {
            // The default window of the last 30 days is set only the first time, when the dialog
            // is closed, no dates are set and nothing has been loaded, so a later open keeps the
            // user's filter.
            if (!ExtractModalVisible && !vExtractStartTime.HasValue && !vExtractEndTime.HasValue && ExtractOrderList.Count == 0)
            {
                vExtractEndTime = DateTime.Today;
                vExtractStartTime = DateTime.Today.AddDays(-30);
            }
            ExtractModalVisible = true;
            await LoadExtractOrders();
        }

        private async Task LoadExtractOrders()
        {
            try
            {
                ExtractLoading = true;
                var param = ModelCreator.Create<GetPurchaseMainParam>();
                // A blank keyword becomes null, meaning no order-number filter.
                param.OrderNo = string.IsNullOrWhiteSpace(vExtractKeyword) ? null : vExtractKeyword;
                param.StartTime = vExtractStartTime;
                // The end date is moved to the last tick of that day, so orders placed during the
                // end day are included.
                param.EndTime = vExtractEndTime?.Date.AddDays(1).AddTicks(-1);
                // Only the first 100 matching orders are loaded.
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 100 };
                var result = await Task.Run(() => TradePurchaseDal.GetPurchaseInfoList(param));
                ExtractOrderList = result?.Values ?? new List<Jalvanor.Erp.Models.Dtos.PurchaseSearchInfoDto>();
            }
            catch (Exception ex)
            {
                await MessageService.Error("加载采购订单失败: " + ex.Message);
            }
            finally
            {
                ExtractLoading = false;
            }
        }

        /// <summary>
        /// Resets the filter to the same 30-day default as the first open, then reloads.
        /// </summary>
        private async Task OnResetExtractFilterClick()
        {
            vExtractKeyword = "";
            vExtractEndTime = DateTime.Today;
            vExtractStartTime = DateTime.Today.AddDays(-30);
            await LoadExtractOrders();
        }

        private async Task OnExtractOrderClick(PurchaseMainDto purchase)
        {
            try
            {
                var detailParam = ModelCreator.Create<GetPurchaseListParam>();
                detailParam.OrderNo = purchase.OrderNo;
                // A page size of 9999 loads every line of the purchase order in a single page.
                detailParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };
                var result = await Task.Run(() => TradePurchaseDal.GetPurchaseDetailList(detailParam));
                var purchaseDetails = result?.Values ?? new List<PurchaseListDto>();

                // A purchase order with no lines leaves the current order untouched.
                if (purchaseDetails.Count == 0)
                {
                    await MessageService.Warning("该采购订单无商品明细");
                    return;
                }

                // Confirmation is asked only when there is something to replace: existing lines or
                // a linked purchase or takeover order.
                if (OrdList.Count > 0 || !string.IsNullOrEmpty(OrdMain.PurchaseOrderNo) || !string.IsNullOrEmpty(OrdMain.TakeoverOrderNo))
                {
                    var confirmed = await ModalService.ConfirmAsync(new AntDesign.ConfirmOptions
                    {
                        Title = "提取确认",
                        Content = $"当前单据已有 {OrdList.Count} 条商品明细，提取新的采购订单将清空现有明细和关联单据信息并替换为新数据。是否继续？",
                        OkText = "确定替换",
                        CancelText = "取消",
                        Centered = true
                    });
                    if (!confirmed) return;

                    // All three collections are cleared together, so no code or shelf link from a
                    // removed line stays behind.
                    OrdList.Clear();
                    AddedGoodCodes.Clear();
                    DetailShelfMapping.Clear();
                }

                // The supplier comes from the purchase order, and any takeover link is dropped, so
                // only one source order stays linked.
                OrdMain.SupplierId = purchase.SupplierId;
                OrdMain.PurchaseOrderNo = purchase.OrderNo;
                OrdMain.TakeoverOrderNo = null;

                foreach (var pd in purchaseDetails)
                {
                    // A goods code repeated within the purchase order keeps only its first line.
                    // The success message counts every fetched line, repeats included.
                    if (AddedGoodCodes.Contains(pd.GoodCode)) continue;

                    var detail = ModelCreator.Create<BuyinListDto>();
                    detail.OrderNo = OrdMain.OrderNo;
                    detail.SupplierId = purchase.SupplierId;
                    detail.GoodCode = pd.GoodCode;
                    detail.GoodName = pd.GoodName;
                    detail.Spec = pd.Spec;
                    detail.PackageSpec = pd.PackageSpec;
                    detail.Factory = pd.Factory;
                    detail.Unit = pd.Unit;
                    detail.GoodsUnit = pd.Unit;
                    detail.GoodType = pd.GoodType;
                    detail.DrugType = pd.DrugType;
                    detail.TradingUnit = pd.TradingUnit;
                    detail.IsFirstApvRegistered = pd.IsFirstApvRegistered;
                    detail.BusinessScope = pd.BusinessScope;
                    detail.LastBuyinPrice = pd.LastBuyinPrice;
                    detail.ChaiLingUnit = pd.ChaiLingUnit;
                    detail.IsAllowChaiLing = pd.IsAllowChaiLing;
                    detail.ChaiLingRate = pd.ChaiLingRate;
                    detail.LastChaiLingBuyinPrice = pd.LastChaiLingBuyinPrice;
                    detail.Price = pd.Price;
                    // Received and stocked quantities both start at the purchased quantity. The
                    // amount is copied from the purchase line rather than recomputed.
                    detail.RecvQuantity = pd.PurchaseQuantity;
                    detail.Quantity = pd.PurchaseQuantity;
                    detail.TotalAmt = pd.TotalAmt;
                    detail.BatchNo = pd.BatchNo;
                    detail.MftDate = pd.MftDate;
                    detail.UsefulDate = pd.UsefulDate;
                    ApplyDictDefaults(detail);
                    OrdList.Add(detail);
                    AddedGoodCodes.Add(pd.GoodCode);
                }

                OrdMain.TotalAmt = TotalAmount;
                ExtractModalVisible = false;
                await MessageService.Success($"已从采购单【{purchase.OrderNo}】提取 {purchaseDetails.Count} 条商品");
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await MessageService.Error("提取失败: " + ex.Message);
            }
        }

        private async Task OnExtractFromTakeoverClick()
        {
            // Uses the same first-open 30-day default as the purchase dialog, with its own state.
            if (!ExtractTakeoverModalVisible && !vExtractTakeoverStartTime.HasValue && !vExtractTakeoverEndTime.HasValue && ExtractTakeoverList.Count == 0)
            {
                vExtractTakeoverEndTime = DateTime.Today;
                vExtractTakeoverStartTime = DateTime.Today.AddDays(-30);
            }
            ExtractTakeoverModalVisible = true;
            await LoadExtractTakeoverOrders();
        }

        private async Task LoadExtractTakeoverOrders()
        {
            try
            {
                ExtractTakeoverLoading = true;
                var param = ModelCreator.Create<GetTakeoverMainParam>();
                param.OrderNo = string.IsNullOrWhiteSpace(vExtractTakeoverKeyword) ? null : vExtractTakeoverKeyword;
                // Only approved takeover orders are offered for extraction.
                param.AuditStatus = Jalvanor.Erp.Models.Common.Enums.AuditStatus.Approved;
                param.StartTime = vExtractTakeoverStartTime;
                // As for purchases, the end date covers the whole of its last day, and only 100
                // rows are loaded.
                param.EndTime = vExtractTakeoverEndTime?.Date.AddDays(1).AddTicks(-1);
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 100 };
                var result = await Task.Run(() => TradeTakeoverDal.GetTakeoverMainList(param));
                ExtractTakeoverList = result?.Values ?? new List<TakeoverMainDto>();
            }
            catch (Exception ex)
            {
                await MessageService.Error("加载收货单失败: " + ex.Message);
            }
            finally
            {
                ExtractTakeoverLoading = false;
            }
        }

        #endregion
    }
}
