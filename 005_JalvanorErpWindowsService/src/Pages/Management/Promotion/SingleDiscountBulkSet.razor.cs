/*
 * Builds one goods-discount promotion that applies the same settings to many goods at once. The
 * user searches goods by keyword, adds hits to a selection list that ignores repeated goods codes,
 * and sets the shared parameters. On save, the name and selection are checked, an order number is
 * requested, and one main record plus one detail row per selected good are built under that number
 * and sent to PromotionDal together. After a successful save the page returns to the
 * single-discount list. Data-layer calls run through Task.Run, and any exception is shown as an
 * error message.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Promotion
{
    [Route("/management/promotion/single-discount-bulk")]
    public partial class SingleDiscountBulkSet : ComponentBase
    {
        #region 依赖注入
        [Inject]
        private ICurrentUser CurrentUser { get; set; } = default!;

        [Inject]
        private ModelCreatorService ModelCreator { get; set; } = default!;

        [Inject]
        private PromotionDal PromotionDal { get; set; } = default!;

        [Inject]
        private AppMessageService Message { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;
        #endregion

        #region 私有字段

        // 商品搜索
        private string goodsSearchKeyword = "";
        /// <summary>
        /// Holds the hits from the latest successful search and is replaced on each search.
        /// </summary>
        private List<GoodsBaseinfoDto> goodsSearchResults = new();

        // 已选商品
        private List<GoodsBaseinfoDto> selectedGoods = new();

        // 批量参数
        private PromotionBase promotionBase = PromotionBase.Amount;
        /// <summary>
        /// Each set flag pairs with the value after it: on save the value is copied only when its
        /// flag is true, otherwise 0 or false is written. Amount and discount start enabled, the
        /// member and exclusion options start disabled.
        /// </summary>
        private bool setConsumptionStart = true;
        private decimal consumptionStart;
        private bool setCutAmt = true;
        private decimal cutAmt;
        private bool setMemberEffective;
        private bool memberEffective;
        private bool setMemberPriceExcept;
        private bool memberPriceExcept;
        private bool setSpecialOfferExcept;
        private bool specialOfferExcept;
        private bool setSalePriceExcept;
        private bool salePriceExcept;

        // 满减新增字段
        private string promotionName = "";
        /// <summary>
        /// The start date, end date and all-date flag go to the main record unchanged; the all-time
        /// flag is always written as true.
        /// </summary>
        private DateTime startDate = DateTime.Today;
        private DateTime endDate = new DateTime(2099, 1, 1);
        private bool isAllDate = true;
        #endregion

        #region 搜索商品

        private async Task SearchGoods()
        {
            // A blank or whitespace keyword does nothing and leaves the previous results in place.
            if (string.IsNullOrWhiteSpace(goodsSearchKeyword)) return;
            
            try
            {
                var results = await Task.Run(() => PromotionDal.SearchGoods(goodsSearchKeyword));
                // A null result becomes an empty list, so the results list is never null.
                goodsSearchResults = results?.Adapt<List<GoodsBaseinfoDto>>() ?? new();
                // The results panel is opened only after a search succeeds.
                showGoodsSearch = true;
            }
            catch (Exception ex)
            {
                await Message.Error("搜索失败: " + ex.Message);
            }
        }

        private void AddGoods(GoodsBaseinfoDto goods)
        {
            // Goods already selected are skipped by goods code, so adding the same code twice
            // keeps one entry.
            if (selectedGoods.Any(g => g.GoodCode == goods.GoodCode)) return;
            selectedGoods.Add(goods);
        }

        private async Task RemoveGoods(GoodsBaseinfoDto goods)
        {
            // The good is removed only if the user confirms the dialog.
            if (!await Message.ConfirmDeleteAsync($"确定删除「{goods.GoodName}」？", "确认删除")) return;
            selectedGoods.Remove(goods);
        }
        private bool showGoodsSearch;

        #endregion

        #region 保存

        private async Task OnSaveClick()
        {
            // The name is checked before the selection, so the user sees one warning at a time.
            if (string.IsNullOrWhiteSpace(promotionName))
            {
                await Message.Warning("请输入促销名称");
                return;
            }
            if (!selectedGoods.Any()) { await Message.Warning("请选择至少一个商品"); return; }

            try
            {
                // The order number is created first because the main record and every detail row
                // share it.
                var orderNoParam = ModelCreator.Create<CreateOrdernoParam>();
                orderNoParam.OrderType = OrderType.PromotionGoodsDiscount;
                var orderNo = await Task.Run(() => PromotionDal.CreateOrderNo(orderNoParam));

                var dto = ModelCreator.Create<PromotionMainDto>();
                dto.OrderNo = orderNo;
                dto.PromotionName = promotionName;
                dto.PromotionType = PromotionType.GoodsDiscount;
                dto.StartDate = startDate;
                dto.EndDate = endDate;
                dto.IsAllDate = isAllDate;
                dto.IsAllTime = true;
                dto.OperatorId = CurrentUser.Id.ToString() ?? "";
                dto.OrderTime = DateTime.Now;

                // Each detail copies the shared settings and the good's own fields from its search
                // result. For example, with setCutAmt false and cutAmt 5, DiscountAmt is saved as
                // 0.
                var details = selectedGoods.Select(g =>
                {
                    var d = ModelCreator.Create<PromotionGoodsDiscountDetailDto>();
                    d.OrderNo = orderNo;
                    d.GoodCode = g.GoodCode;
                    d.PromotionBase = promotionBase;
                    d.ConsumptionStart = setConsumptionStart ? consumptionStart : 0;
                    d.DiscountAmt = setCutAmt ? cutAmt : 0;
                    d.MemberEffective = setMemberEffective ? memberEffective : false;
                    d.MemberPriceExcept = setMemberPriceExcept ? memberPriceExcept : false;
                    d.SpecialOfferExcept = setSpecialOfferExcept ? specialOfferExcept : false;
                    d.SalePriceExcept = setSalePriceExcept ? salePriceExcept : false;
                    d.GoodName = g.GoodName;
                    d.Spec = g.Spec;
                    d.PackageSpec = g.PackageSpec;
                    d.Factory = g.Factory;
                    d.Unit = g.Unit;
                    d.GoodType = g.GoodType;
                    d.DrugType = g.DrugType;
                    d.GoodBarCode = g.GoodBarCode;
                    d.Dosform = g.Dosform;
                    d.SalePrice = g.SalePrice;
                    d.LastBuyinPrice = g.LastBuyinPrice;
                    return d;
                }).ToList();

                var createParam = ModelCreator.Create<CreatePromotionGoodsDiscountParam>();
                createParam.Model = dto;
                createParam.Details = details;

                // Main record and details are submitted in one call; navigation happens only if it
                // and the success message complete.
                await Task.Run(() => PromotionDal.CreateGoodsDiscountPromotion(createParam));
                await Message.Success("保存成功");
                Navigation.NavigateTo("/management/promotion/single-discount", forceLoad: false);
            }
            catch (Exception ex)
            {
                // On failure the page stays open with all inputs and selections kept, so the user
                // can retry.
                await Message.Error("保存失败: " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// 返回按钮点击
        /// </summary>
        private void OnBackClick()
        {
            // Leaves without saving; nothing entered on this page is kept.
            Navigation.NavigateTo("/management/promotion/single-discount", forceLoad: false);
        }


    }
}
