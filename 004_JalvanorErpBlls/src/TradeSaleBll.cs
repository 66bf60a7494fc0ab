using System;
using System.Collections.Generic;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    /// <summary>
    /// Promotion plans the POS applies to a sale (goods, order and combo promotions, gift
    /// batches); every method forwards to TradeSaleDal.
    /// </summary>
    public class TradeSaleBll
    {
        private readonly TradeSaleDal Dal;
        public TradeSaleBll(TradeSaleDal dal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); }

        /// <summary>
        /// 商品促销方案（特价、单品满减、单品满赠）
        /// </summary>
        public SaleGoodsPromotionResultDto GetGoodsPromotionPlan(GetSaleGoodsPromotionParam input)
            => Dal.GetGoodsPromotionPlan(input);

        /// <summary>
        /// 整单促销方案（整单折扣、整单满赠）
        /// </summary>
        public SaleOrderPromotionResultDto GetOrderPromotionPlan(GetSaleOrderPromotionParam input)
            => Dal.GetOrderPromotionPlan(input);

        /// <summary>
        /// 组合优惠方案
        /// </summary>
        public List<SaleComboPromotionDto> GetComboPromotionPlan(GetSaleComboPromotionParam input)
            => Dal.GetComboPromotionPlan(input);

        /// <summary>
        /// 赠品的可售库存批次
        /// </summary>
        public List<GiftBatchInfoDto> GetGiftBatchInfos(List<string> giftCodes, BaseParam input)
            => Dal.GetGiftBatchInfos(giftCodes, input);
    }
}
