namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 积分奖品形式（按整数存储）
    /// </summary>
    public enum IntegralPrizeMode
    {
        /// <summary>兑换商品</summary>
        商品 = 0,
        /// <summary>商品</summary>
        Goods = 商品,
        /// <summary>兑换商品</summary>
        ExchangeGoods = 商品,
        /// <summary>兑换商品</summary>
        RedeemProduct = 商品,
        /// <summary>兑换余额</summary>
        余额 = 1,
        /// <summary>余额</summary>
        Balance = 余额,
        /// <summary>兑换余额</summary>
        ExchangeBalance = 余额,
        /// <summary>兑换余额</summary>
        BanlanceAmount = 余额,
        /// <summary>兑换奖品</summary>
        物品 = 2,
        /// <summary>其它奖品</summary>
        Other = 物品,
        /// <summary>奖品</summary>
        Gift = 物品,
        /// <summary>赠品</summary>
        Give = 物品
    }
}
