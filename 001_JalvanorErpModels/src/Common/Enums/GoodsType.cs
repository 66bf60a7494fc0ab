namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 商品类型
    /// </summary>
    public enum GoodsType
    {
        /// <summary>
        /// 配置商品类型
        /// </summary>
        None = 0,
        /// <summary>
        /// 西药
        /// </summary>
        XiYao =1 ,
        /// <summary>
        /// 中成药
        /// </summary>
        ZhongChengYao = 2,
        /// <summary>
        /// 中药饮片
        /// </summary>
        ZhongYaoYinPian = 3,
        /// <summary>
        /// 中草药
        /// </summary>
        ZhongCaoYao = 4,
        /// <summary>
        /// 医疗器
        /// </summary>
        YiLiaoQiXie = 5,
        /// <summary>
        /// 保健品
        /// </summary>
        BaoJianPin = 6,
        /// <summary>
        /// 食品
        /// </summary>
        ShiPin = 7,
        /// <summary>
        /// 化妆品
        /// </summary>
        HuaZhuangPin = 8,
        /// <summary>
        /// 医疗服务
        /// </summary>
        YiLiaoFuWu = 9,
        /// <summary>
        /// 消毒用品
        /// </summary>
        XiaoDuYongPin=10,
        /// <summary>
        /// 其他
        /// </summary>
        QiTa = 99,
        /// <summary>
        /// 所有
        /// </summary>
        All = 999
    }
}
