using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos.Components
{
    /// <summary>
    /// 智慧药房商品类别角标解析。
    /// 根据商品的 GoodType（药品12 / 药品13 等）和 DrugType（1=处方, 0=非处方, 2=双轨）
    /// 决定角标文本和 CSS 类名。
    /// </summary>
    public static class PosCategoryBadge
    {
        /// <summary>
        /// 是否「药品12 / 药品13」。
        /// </summary>
        public static bool IsDrug(GoodsType? goodType)
        {
            return goodType == GoodsType.药品12
                || goodType == GoodsType.药品13;
        }

        /// <summary>
        /// 是否是处方药（药品 + DrugType=1）。
        /// </summary>
        public static bool IsRxDrug(GoodsType? goodType, int drugType)
        {
            // True only for the two drug types with code 1. Example: (药品12, 1) is true, while
            // (医疗器械, 1) is false.
            return IsDrug(goodType) && drugType == 1;
        }

        /// <summary>
        /// 把 (GoodsType, DrugType) 翻成 (文本, CSS badge 类名)。
        /// </summary>
        public static (string Text, string CssClass) Resolve(GoodsType? goodType, int drugType)
        {
            // Returns empty strings rather than null for missing or catch-all types, so callers
            // can test for an empty string to skip the badge.
            if (goodType == null || goodType == GoodsType.None || goodType == GoodsType.全部) return (string.Empty, string.Empty);
            switch (goodType)
            {
                case GoodsType.药品12:
                case GoodsType.药品13:
                    // Codes other than 0, 1 or 2 give an empty badge for drugs.
                    return drugType switch
                    {
                        0 => ("OTC", "otc"),
                        1 => ("Rx", "rx"),
                        2 => ("双轨", "dual"),
                        _ => (string.Empty, string.Empty)
                    };
                case GoodsType.医疗器械:
                    // For devices the same integer is read as the device class; any value outside
                    // 1 to 3 falls back to the generic device label.
                    return drugType switch
                    {
                        1 => ("Ⅰ类器械", "device"),
                        2 => ("Ⅱ类器械", "device"),
                        3 => ("Ⅲ类器械", "device"),
                        _ => ("医疗器械", "device")
                    };
                // The remaining types ignore drugType entirely.
                case GoodsType.中药饮片: return ("中药饮片", "yinpian");
                case GoodsType.中草药: return ("中草药", "caoyao");
                case GoodsType.保健品: return ("保健品", "health");
                case GoodsType.食品: return ("食品", "food");
                case GoodsType.化妆品: return ("化妆品", "cosmetic");
                case GoodsType.医疗服务: return ("医疗服务", "service");
                case GoodsType.消毒用品: return ("消毒用品", "sanitizer");
                case GoodsType.其他: return ("其他", "other");
                default: return (string.Empty, string.Empty);
            }
        }
    }
}
