/*
 * Lists the nine import target keys and pairs each with its Chinese display name in AllTargets;
 * GetDisplayName resolves a key against that list.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Common.DataPort
{
    /// <summary>
    /// 数据导入目标业务表的常量与元数据。
    /// </summary>
    public static class ImportTargetType
    {
        /// <summary>
        /// Lookups use ordinal ==, so callers must match these keys exactly, including case.
        /// </summary>
        public const string Goods = "Goods";
        public const string Member = "Member";
        public const string Supplier = "Supplier";
        public const string BatchInventory = "BatchInventory";
        public const string SaleMain = "SaleMain";
        public const string SaleDetail = "SaleDetail";
        public const string PurchaseMain = "PurchaseMain";
        public const string PurchaseDetail = "PurchaseDetail";
        public const string MedicalBillLog = "MedicalBillLog";

        /// <summary>所有目标类型的显示名（固定顺序，前端会按此顺序展示卡片）。</summary>
        public static readonly IReadOnlyList<KeyValuePair<string, string>> AllTargets = new[]
        {
            new KeyValuePair<string, string>(Goods, "商品资料"),
            new KeyValuePair<string, string>(Member, "会员资料"),
            new KeyValuePair<string, string>(Supplier, "供货商资料"),
            new KeyValuePair<string, string>(BatchInventory, "批次库存"),
            new KeyValuePair<string, string>(SaleMain, "销售主单"),
            new KeyValuePair<string, string>(SaleDetail, "销售明细"),
            new KeyValuePair<string, string>(PurchaseMain, "进货主单"),
            new KeyValuePair<string, string>(PurchaseDetail, "进货明细"),
            new KeyValuePair<string, string>(MedicalBillLog, "医保刷卡记录"),
        };

        /// <summary>
        /// Scans the nine pairs in order. An unknown key is returned unchanged and null becomes an
        /// empty string, e.g. "Goods" gives "商品资料" but "goods" gives "goods".
        /// </summary>
        public static string GetDisplayName(string targetType)
        {
            foreach (var kv in AllTargets)
                if (kv.Key == targetType) return kv.Value;
            return targetType ?? string.Empty;
        }
    }
}
