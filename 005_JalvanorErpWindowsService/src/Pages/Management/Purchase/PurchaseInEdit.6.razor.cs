using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Enums;
using Jalvanor.Erp.Models.InputParams;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using System.Linq;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase
{
    public partial class PurchaseInEdit : ComponentBase
    {
        [Inject] private DatalibDal DatalibDal { get; set; }
        [Inject] private ModelCreatorService ModelCreator { get; set; }
        [Inject] private ModalService ModalService { get; set; }
        [Inject] private SupplierDal SupplierDal { get; set; }
        [Inject] private TradeTakeoverDal TradeTakeoverDal { get; set; }
        [Inject] private TradePurchaseDal TradePurchaseDal { get; set; }
        [Inject] private TradeBuyinDal TradeBuyinDal { get; set; }
        [Inject] private AppMessageService MessageService { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }

        private BuyinMainDto OrdMain = new();
        private List<BuyinListDto> OrdList = new();
        /// <summary>
        /// This set mirrors the GoodCode values in OrdList and is used for O(1) duplicate checks
        /// when adding lines.
        /// </summary>
        private HashSet<string> AddedGoodCodes = new();
        private List<UserAccountDto> UserListForReverse = new();
        private Func<decimal, string> FormatPrice = val => val.ToString("F2");

        private List<DatalibEntity> DictPackCase = new();
        private List<DatalibEntity> DictFaceCase = new();
        private List<DatalibEntity> DictQltyCase = new();
        private List<DatalibEntity> DictVerifyRst = new();

        private List<WarehouseShelfDto> AvailableShelves = new();
        /// <summary>
        /// Maps a detail Id to the code of the shelf its batch is bound to for this order.
        /// </summary>
        private Dictionary<Guid, string> DetailShelfMapping = new();

        #region 提取采购订单

        private string vExtractKeyword = "";
        private List<PurchaseSearchInfoDto> ExtractOrderList = new();

        #endregion

        #region 提取退货订单

        private string vExtractTakeoverKeyword = "";
        private List<TakeoverMainDto> ExtractTakeoverList = new();

        #endregion

        /// <summary>
        /// 弹出商品选择框，选中后将商品作为入库明细添加
        /// </summary>
        private async Task ShowProductSelectorForIn()
        {
            var selectedProduct = await ModalService.ShowProductSelectorModalAsync("新建订单");
            if (selectedProduct == null) return;

            // Each GoodCode may appear only once in the list. AddedGoodCodes must stay in step
            // with OrdList, so every path that adds or clears lines updates both.
            if (AddedGoodCodes.Contains(selectedProduct.GoodCode))
            {
                await MessageService.ShowMessageBarAsync("不能重复添加，商品已在清单中", AlertTypes.Warning);
                return;
            }

            // 转换为入库明细 DTO
            var inDetail = new BuyinListDto
            {
                GoodId = selectedProduct.Id,
                GoodCode = selectedProduct.GoodCode,
                GoodName = selectedProduct.GoodName,
                GoodSpec = selectedProduct.GoodSpec,
                SalePrice = selectedProduct.SuggestedPrice ?? 0, // 默认采购价可设为建议价
                BuyinCount = 1, // 默认采购数量为 1
                BatchNo = Guid.NewGuid().ToString("N")[..8].ToUpper(), // 自动生成一个唯一的批次号
                BuyTime = DateTime.Now,
            };

            AddedGoodCodes.Add(selectedProduct.GoodCode);
            OrdList.Add(inDetail);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// 清空所有入库的商品
        /// </summary>
        private async Task OnClearAllIN()
        {
            var confirmResult = await MessageService.ShowConfirmAsync("確定要清空入库商品清單嗎?", "清空確認");
            if (confirmResult != DialogResult.OK) return;

            // Both collections are cleared together so the duplicate check matches the now-empty
            // list.
            AddedGoodCodes.Clear();
            OrdList.Clear();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// 采购订单设置为作废单据
        /// </summary>
        private async Task OnToCancel()
        {
            await MessageService.ShowMessageBarAsync("还未开发", AlertTypes.Warning);

        }

        /// <summary>
        /// 采购订单设置为审核通过
        /// </summary>
        private async Task OnToApproved()
        {
            await MessageService.ShowMessageBarAsync("还未开发", AlertTypes.Warning);
        }

        /// <summary>
        /// 采购订单提交审核
        /// </summary>
        private async Task OnSubmitForReview()
        {
            await MessageService.ShowMessageBarAsync("还未开发", AlertTypes.Warning);
        }

        /// <summary>
        /// 保存采购单据（草稿状态）
        /// </summary>
        private async Task SaveDraft()
        {
            // Saving a draft only requires at least one line. Supplier, supervision code and price
            // checks happen on submit only.
            if (OrdList == null || !OrdList.Any())
            {
                await MessageService.ShowMessageBarAsync("请至少添加一个商品", AlertTypes.Warning);
                return;
            }


            // 构建保存参数
            var saveParam = ModelCreator.Create<SaveBuyinOrderParam>();
            saveParam.MainInfo = OrdMain;
            saveParam.ListInfo = OrdList;

            // 保存采购单（草稿模式）
            var saveRst = TradeBuyinDal.SaveBuyinOrder(saveParam);
            // An empty or null result from SaveBuyinOrder counts as a failure, and the page stays
            // open so the user can try again.
            if (saveRst == null || saveRst.Count == 0)
            {
                await MessageService.ShowMessageBarAsync("保存失败", AlertTypes.Error);
                return;
            }

            await MessageService.ShowMessageBarAsync($"采购单【{OrdMain.OrderNo}】保存成功", AlertTypes.Success);

            // 返回采购订单列表
            OnListClick();
        }

        /// <summary>
        /// 查询历史采购订单列表
        /// </summary>
        private async Task FetchPurchaseMainList()
        {
            if (string.IsNullOrWhiteSpace(vExtractKeyword))
            {
                await MessageService.ShowErrorAsync("请输入采购单号关键字进行查询");
                return;
            }

            // The finally block clears the loading flag even when the query throws.
            try
            {
                await MessageService.SetLoadingFlagAsync(true);

                var param = ModelCreator.Create<GetBuyinMainListParam>();
                param.OrderNo = vExtractKeyword;
                param.BuyinType = OrderTypes.Purchase;
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };
                param.OrderBy = new List<OrderByInfo> { new() { Field = nameof(BuyinMainDto.BuyinTime), Sort = OrderBySorts.Desc } };

                // The data access call runs on a worker thread so the UI circuit is not blocked.
                // At most ten orders, newest first, are listed.
                var rst = await Task.Run(() => TradeBuyinDal.GetBuyinMainList(param));
                ExtractOrderList = rst?.Values ?? new();

                if (!ExtractOrderList.Any())
                {
                    await MessageService.ShowMessageBarAsync("暂无匹配的采购订单", AlertTypes.Info);
                }
            }
            catch (Exception ex)
            {
                await MessageService.ShowErrorAsync($"查询失败: {ex.Message}");
            }
            finally
            {
                await MessageService.SetLoadingFlagAsync(false);
            }
        }

        /// <summary>
        /// 快捷提取入口：明确只提取单条单号
        /// </summary>
        private async Task OnExtractSpecifiedOrderClick(string purchaseOrderNo)
        {
            if (string.IsNullOrWhiteSpace(purchaseOrderNo)) return;

            await MessageService.SetLoadingFlagAsync(true);
            var mainParam = ModelCreator.Create<GetPurchaseMainParam>();
            mainParam.OrderNo = purchaseOrderNo;
            mainParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };

            var rst = await Task.Run(() => TradePurchaseDal.GetPurchaseMainList(mainParam));
            // Only the first match of the paged query is used. Because OrderNo acts as a keyword
            // filter, this may be a different order whose number merely contains the input.
            var first = rst?.Values?.FirstOrDefault();
            if (first != null)
            {
                await OnExtractOrderClick(first);
            }
            // The loading flag is cleared only on this path. An exception in the query or in the
            // extraction would leave it set, because there is no finally here.
            await MessageService.SetLoadingFlagAsync(false);
        }

        /// <summary>
        /// 提交（草稿状态）
        /// </summary>
        private async Task OnSubmitIN()
        {
            if (!OrdList.Any())
            {
                await MessageService.ShowMessageBarAsync("没有货品时，无法提交订单", AlertTypes.Warning);
                return;
            }
            // 硬性校验：必须已挂载至少 1 种客户/供应商（仅在保存订单时判断）
            if (string.IsNullOrWhiteSpace(OrdMain.VdrCode))
            {
                await MessageService.ShowMessageBarAsync("请先【挂载客户】，再进行本操作", AlertTypes.Warning);
                return;
            }

            // 硬性校验：必须每件商品的编码都具备【监管码】(MonCodes)（仅在保存订单时判断）
            var purMonCount = TradeMoncodeDal.GetMonCodesByOrderNo(OrdMain!.TenantId, OrdMain!.OrderNo!);
            // The supervision codes are loaded once for the whole order and then grouped by
            // GoodCode for each line. The checks run in a fixed order: customer, then codes, then
            // price. The first failing line stops the submit and nothing is saved.
            foreach (var plist in OrdList)
            {
                var goodMonCount = purMonCount.Where(d => d.GoodCode == plist.GoodCode).ToList();
                if (goodMonCount.Count <= 0)
                {
                    await MessageService.ShowMessageBarAsync($"商品【{plist.GoodName}】建议及时录入监管码后再进行本操作", AlertTypes.Warning);
                    return;
                }
                // Each product needs exactly one supervision code per unit ordered. For example,
                // BuyinCount 5 with 4 codes stops the submit, and so does BuyinCount 5 with 6
                // codes.
                if (goodMonCount.Count != plist.BuyinCount)
                {
                    await MessageService.ShowMessageBarAsync($"商品【{plist.GoodName}】监管码数量【{goodMonCount.Count}】与采购数量【{plist.BuyinCount}】不一致，请再进行本操作", AlertTypes.Warning);
                    return;
                }
            }

            // 硬性校验：每件商品的售价均不能为“空”，且不能低于其合规厂商指导价门槛
            var invalidPriceItem = OrdList.FirstOrDefault(d => d.SalePrice <= 0);
            // Only zero or negative prices are rejected. The check stops at the first such line in
            // list order.
            if (invalidPriceItem != null)
            {
                await MessageService.ShowMessageBarAsync($"商品【{invalidPriceItem.GoodName}】的进货售价为 0，请填写有效价格后再提交", AlertTypes.Warning);
                return;
            }

            // State and VerifyRst are set on OrdMain before saving. If the save then fails, the
            // page keeps these values in memory, and a later SaveDraft would send them as they
            // are.
            OrdMain.State = OrderMainStates.正常;
            OrdMain.VerifyRst = OrderVerifyRsts.审核通过;

            // 构建保存参数
            var saveParam = ModelCreator.Create<SaveBuyinOrderParam>();
            saveParam.MainInfo = OrdMain;
            saveParam.ListInfo = OrdList;

            // 保存采购订单（草稿模式）
            var buyRet = TradeBuyinDal.SaveBuyinOrder(saveParam);
            if (buyRet == null || buyRet.Count == 0)
            {
                await MessageService.ShowMessageBarAsync("提交失败", AlertTypes.Error);
                return;
            }
            await MessageService.ShowMessageBarAsync($"采购订单【{OrdMain.OrderNo}】保存成功", AlertTypes.Success);
            OnListClick();
        }

        /// <summary>
        /// 提交
        /// 重点：弹出批量磁吸赋值对话框，请务必操作批次与库区绑定，否则无法入库上架
        /// 系统将跳转至可视面板。放置上架结果提交门店平台
        /// </summary>
        private async Task OnSubmitProcessAsync()
        {
            if (!OrdList.Any())
            {
                await MessageService.ShowMessageBarAsync("没有货品时，无法提交订单", AlertTypes.Warning);
                return;
            }

            // 硬性校验：必须已挂载至少 1 种供应商（仅在保存订单时判断）
            if (string.IsNullOrWhiteSpace(OrdMain.VdrCode))
            {
                await MessageService.ShowMessageBarAsync("请先【挂载供应商】，再进行本操作", AlertTypes.Warning);
                return;
            }

            // 硬性校验：必须每件商品的编码都具备【监管码】(MonCodes)（仅在保存订单时判断）
            var purMonCount = TradeMoncodeDal.GetMonCodesByOrderNo(OrdMain!.TenantId, OrdMain!.OrderNo!);
            // The checks here repeat OnSubmitIN step for step. Only the message texts and the
            // shelf-mapping reset after saving differ, so a change to one set of rules should
            // usually be made in both.
            foreach (var plist in OrdList)
            {
                var goodMonCount = purMonCount.Where(d => d.GoodCode == plist.GoodCode).ToList();
                if (goodMonCount.Count <= 0)
                {
                    await MessageService.ShowMessageBarAsync($"商品【{plist.GoodName}】建议及时录入监管码后再进行本操作", AlertTypes.Warning);
                    return;
                }
                // This is the same rule as in OnSubmitIN: the code count must equal BuyinCount
                // exactly, whether it is lower or higher.
                if (goodMonCount.Count != plist.BuyinCount)
                {
                    await MessageService.ShowMessageBarAsync($"商品【{plist.GoodName}】监管码数量【{goodMonCount.Count}】与采购数量【{plist.BuyinCount}】不一致，请完善监管码后再进行本操作", AlertTypes.Warning);
                    return;
                }
            }

            // 硬性校验：每件商品的售价均不能为“空”，且不能低于其合规厂商指导价门槛
            var invalidPriceItem = OrdList.FirstOrDefault(d => d.SalePrice <= 0);
            if (invalidPriceItem != null)
            {
                await MessageService.ShowMessageBarAsync($"商品【{invalidPriceItem.GoodName}】的进货售价为 0，请填写有效价格后再提交", AlertTypes.Warning);
                return;
            }

            OrdMain.State = OrderMainStates.正常;
            OrdMain.VerifyRst = OrderVerifyRsts.审核通过;

            // 构建保存参数
            var saveParam = ModelCreator.Create<SaveBuyinOrderParam>();
            saveParam.MainInfo = OrdMain;
            saveParam.ListInfo = OrdList;

            // 保存采购订单（草稿模式）
            var buyRet = TradeBuyinDal.SaveBuyinOrder(saveParam);
            if (buyRet == null || buyRet.Count == 0)
            {
                await MessageService.ShowMessageBarAsync("订单提交失败", AlertTypes.Error);
                return;
            }
            await MessageService.ShowMessageBarAsync($"采购入库订单【{OrdMain.OrderNo}】保存成功", AlertTypes.Success);
            // The shelf mapping is keyed by detail Id, so it is cleared only after a successful
            // save and before leaving the page.
            DetailShelfMapping.Clear();
            OnListClick();
        }

        #region 提取退押订单

        /// <summary>
        /// 查询历史退押订单列表
        /// </summary>
        private async Task FetchTakeoverMainList()
        {
            if (string.IsNullOrWhiteSpace(vExtractTakeoverKeyword))
            {
                await MessageService.ShowErrorAsync("请输入退押单号关键字进行查询");
                return;
            }

            try
            {
                await MessageService.SetLoadingFlagAsync(true);

                var param = ModelCreator.Create<GetTakeoverMainParam>();
                param.OrderNo = vExtractTakeoverKeyword;
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };
                param.OrderBy = new List<OrderByInfo> { new() { Field = nameof(TakeoverMainDto.TakeoverTime), Sort = OrderBySorts.Desc } };

                var rst = await Task.Run(() => TradeTakeoverDal.GetTakeoverMainList(param));
                ExtractTakeoverList = rst?.Values ?? new();

                if (!ExtractTakeoverList.Any())
                {
                    await MessageService.ShowMessageBarAsync("暂无匹配的退货单", AlertTypes.Info);
                }
            }
            catch (Exception ex)
            {
                await MessageService.ShowErrorAsync($"查询失败: {ex.Message}");
            }
            finally
            {
                await MessageService.SetLoadingFlagAsync(false);
            }
        }

        /// <summary>
        /// 快捷提取退货订单入口：明确只提取单条退货单号
        /// </summary>
        private async Task OnExtractSpecifiedTakeoverClick(string takeoverOrderNo)
        {
            if (string.IsNullOrWhiteSpace(takeoverOrderNo)) return;

            await MessageService.SetLoadingFlagAsync(true);
            var mainParam = ModelCreator.Create<GetTakeoverMainParam>();
            mainParam.OrderNo = takeoverOrderNo;
            mainParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };

            var rst = await Task.Run(() => TradeTakeoverDal.GetTakeoverMainList(mainParam));
            var first = rst?.Values?.FirstOrDefault();
            if (first != null)
            {
                await OnExtractTakeoverClick(first);
            }
            // As above, the loading flag is reset only when nothing throws.
            await MessageService.SetLoadingFlagAsync(false);
        }

        #endregion

        /// <summary>
        /// This reloads the order with the number already held in OrdMain.OrderNo, restricted to
        /// the Takein type. If nothing is found, the page is left with an empty order and an empty
        /// list.
        /// </summary>
        private async Task FetchOrderInfo()
        {
            // 获取查询参数信息
            var param = ModelCreator.Create<GetBuyinMainListParam>()!;
            param.OrderNo = OrdMain.OrderNo;
            param.BuyinType = OrderTypes.Takein;
            param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 10 };
            param.OrderBy = new List<OrderByInfo>
            {
                new OrderByInfo { Field = nameof(BuyinMainDto.BuyinTime), Sort = OrderBySorts.Desc },
            };

            var models = await Task.Run(() => TradeBuyinDal.GetBuyinMainList(param));


            // State is reset before the results are applied, so stale lines never survive a reload
            // that finds nothing.
            OrdMain = new BuyinMainDto();
            OrdList = new List<BuyinListDto>();
            AddedGoodCodes.Clear();

            if (models != null && models.Values != null && models.Values.Count > 0)
            {
                OrdMain = models.Values[0];

                // 查询入库明细
                var detailParam = ModelCreator.Create<GetBuyinDetailListParam>();
                detailParam.BuyinOrderNo = OrdMain.OrderNo;
                // At most 500 detail lines are loaded, and anything beyond that is not shown.
                detailParam.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 500 };

                OrdList = (await Task.Run(() => TradeBuyinDal.GetBuyinDetailList(detailParam)))?.Values ?? new();
                // The duplicate set is rebuilt from the loaded lines and skips blank codes, so
                // lines without a code never block an add.
                AddedGoodCodes = OrdList.Select(d => d.GoodCode).Where(c => !string.IsNullOrEmpty(c)).ToHashSet();

                // 挂载店员信息
                if (!string.IsNullOrWhiteSpace(OrdMain.UserCode))
                {
                    // If the stored UserCode matches no known user, UserName becomes an empty
                    // string.
                    OrdMain.UserName = UserListForReverse.Where(d => d.UserCode == OrdMain.UserCode).Select(d => d.UserName).FirstOrDefault() ?? "";
                }
                else
                {
                    // When the order has no user, the first System-type user is filled in. If
                    // there is none, the user fields stay empty.
                    var sys = UserListForReverse.FirstOrDefault(d => d.UserType == UserTypes.System);
                    if (sys != null) { OrdMain.UserCode = sys.UserCode; OrdMain.UserName = sys.UserName; }
                }
                // 挂载供应商信息
                OrdList.ForEach(async item => item.VdrCode = await VdrInfoAlter(item.VdrCode));
                // 挂载货品信息
                OrdList.ForEach(async item => item.GoodCode = await GoodInfoAlter(item.GoodCode));


                // 数据字典回显
                await SlctChanged(OrdMain.PackageCase ?? "");
                OrdList.ForEach(async item => await SlctChanged(item.PackageCase ?? ""));
                OrdList.ForEach(async item => await SlctChanged(item.FaceCase ?? ""));
                OrdList.ForEach(async item => await SlctChanged(item.QltyCase ?? ""));

                // 自动加载该订单下每件商品已绑定的批次批量上架库区信息到当前操作面板
                await ReloadDetailShelfMapping();
            }
        }

        /// <summary>
        /// 载入各商品批次已绑定的库区信息(批次批量上架)
        /// </summary>
        private async Task ReloadDetailShelfMapping()
        {
            // Entries are keyed by detail Id, and the map is rebuilt from scratch on every load.
            DetailShelfMapping.Clear();
            var shelfService = new ShelfRelationService();

            foreach (var item in OrdList)
            {
                var batchData = await shelfService.GetBatchShelfDataAsync(item.BatchNo ?? "");
                // A batch counts as shelved only if one of its bound bills is this order. Only the
                // first shelf is kept, even when the batch sits on several.
                var isBoundToThisShelf = batchData.Batches.Any(d => d.BillNoColumn == OrdMain.OrderNo);
                if (isBoundToThisShelf && batchData.AllShelves.Any())
                {
                    var shelfCode = batchData.AllShelves.First().ShelfCode;
                    DetailShelfMapping[item.Id] = shelfCode;
                }
            }
        }

        /// <summary>
        /// 列表点击后返回前一页面来
        /// </summary>
        private async void OnListClick()
        {
            // The target path is fixed rather than taken from the route, so leaving this page
            // always goes back to the purchase-in list.
            await NavigationManager.ReturnUrlAsync($"/management/purchase-in");
        }

        /// <summary>
        /// Returns null for a blank code, an empty string for an unknown code, and the stored code
        /// when it is found. Callers overwrite GoodCode with this result.
        /// </summary>
        private async Task<string?> GoodInfoAlter(string? goodCode)
        {
            if (string.IsNullOrWhiteSpace(goodCode))
            {
                return null;
            }
            var goodInfo = GoodInfoDal.GetGoodInfoByGoodCode(OrdMain.TenantId, goodCode);
            if (goodInfo != null)
            {
                return goodInfo.GoodCode;
            }
            else
            {
                await MessageService.ShowMessageBarAsync($"货品信息{goodCode}数据库中不存在，请联系门店并及时添加货品信息", AlertTypes.Warning);
                goodCode = "";
            }
            return goodCode;
        }

        /// <summary>
        /// The same contract applies: null for blank, an empty string for unknown, and the input
        /// code when found.
        /// </summary>
        private async Task<string?> VdrInfoAlter(string? vdrCode)
        {
            if (string.IsNullOrWhiteSpace(vdrCode))
            {
                return null;
            }
            var vdrInfo = SupplierDal.GetSupplierByCode(OrdMain.TenantId, vdrCode);
            if (vdrInfo == null)
            {
                await MessageService.ShowMessageBarAsync($"供应商{vdrCode}数据库中不存在，请联系门店并及时添加供应信息", AlertTypes.Warning);
                return "";
            }
            return vdrCode;
        }

        /// <summary>
        /// Only the three listed dictionary types are collected. A found entry of any other type is
        /// silently ignored. A missing id, including an empty one, shows a warning.
        /// </summary>
        private async Task SlctChanged(string dictId)
        {
            var dateInfo = DatalibDal.GetLibInfoById<DatalibEntity>(OrdMain.TenantId, dictId);
            if (dateInfo != null)
            {
                switch (dateInfo.TypeCode)
                {
                    case DictTypes.包装破损:
                        DictPackCase.Add(dateInfo);
                        break;
                    case DictTypes.外观状况:
                        DictFaceCase.Add(dateInfo);
                        break;
                    case DictTypes.价格异常:
                        DictQltyCase.Add(dateInfo);
                        break;
                }
            }
            else
            {
                await MessageService.ShowMessageBarAsync($"字典配置项{dictId}数据库中不存在，请联系门店并及时添加字典信息", AlertTypes.Warning);
            }
        }
       
    }
}
