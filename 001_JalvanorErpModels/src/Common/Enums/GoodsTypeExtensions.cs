/*
 * Adds two extension methods on GoodsType. One maps each goods type to its Chinese label from
 * ConstDefinition's Datalib...Name properties, and the other reports whether the type is one of
 * the four drug categories. Because the labels are read from those shared properties, editing a
 * label there changes what ToChineseName returns.
 */
using Jalvanor.Erp.Models.Common.Definitions;

namespace Jalvanor.Erp.Models.Common.Enums
{
    public static class GoodsTypeExtensions
    {
        public static string ToChineseName(this GoodsType gbt)
        {
            // None and any value without a case, such as an integer cast outside the enum, both
            // give an empty string rather than throwing.
            switch (gbt)
            {
                case GoodsType.None:
                    return "";
                case GoodsType.XiYao:
                    return ConstDefinition.DatalibXiYaoName;
                case GoodsType.ZhongChengYao:
                    return ConstDefinition.DatalibZhongChengYaoName;
                case GoodsType.ZhongYaoYinPian:
                    return ConstDefinition.DatalibZhongYaoYinPianName;
                case GoodsType.ZhongCaoYao:
                    return ConstDefinition.DatalibZhongCaoYaoName;
                case GoodsType.YiLiaoQiXie:
                    return ConstDefinition.DatalibYiLiaoQiXieName;
                case GoodsType.BaoJianPin:
                    return ConstDefinition.DatalibBaoJianPinName;
                case GoodsType.ShiPin:
                    return ConstDefinition.DatalibShiPinName;
                case GoodsType.HuaZhuangPin:
                    return ConstDefinition.DatalibHuaZhuangPinName;
                case GoodsType.YiLiaoFuWu:
                    return ConstDefinition.DatalibYiLiaoFuWuName;
                case GoodsType.XiaoDuYongPin:
                    return ConstDefinition.DatalibXiaoDuYongPinName;
                case GoodsType.QiTa:
                    return ConstDefinition.DatalibQiTaName;
                default:
                    return "";
            }
        }

        /// <summary>
        /// True only for XiYao, ZhongChengYao, ZhongYaoYinPian and ZhongCaoYao. Medical devices,
        /// health products, food, cosmetics, services, disinfectants, QiTa and None all return
        /// false.
        /// </summary>
        public static bool IsDrug(this GoodsType gbt)
        {
            return (gbt == GoodsType.XiYao ||
                    gbt == GoodsType.ZhongChengYao ||
                    gbt == GoodsType.ZhongYaoYinPian ||
                    gbt == GoodsType.ZhongCaoYao);
        }
    }
}
