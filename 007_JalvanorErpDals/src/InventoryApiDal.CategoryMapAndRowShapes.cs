/*
 * Supplies InventoryApiDal with a static lookup from category names to GoodsType values and with
 * two private row shapes. The lookup ignores case, and two names, "日用品" and "其他", both resolve to
 * GoodsType.Qita, so the mapping cannot be reversed one-to-one. BatchProjection holds one batch's
 * stock, cost, dates and supplier as a flat row. StockChangeDetailAdjustAdapter is a BaseEntity
 * that implements ITradeGoodsBatchDetail and stores its trading unit, total and date strings as
 * plain settable values.
 */
using System;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Dals;

public partial class InventoryApiDal : BaseDal<GoodsBatchEntity>
{
    /// <summary>
    /// 通用库名称 → GoodsType 枚举值映射
    /// </summary>
    private static readonly Dictionary<string, GoodsType> CategoryNameMap =
        new Dictionary<string, GoodsType>(StringComparer.OrdinalIgnoreCase)
        {
            ["西药"] = GoodsType.Medicine,
            ["中成药"] = GoodsType.ChineseMedicine,
            ["中药饮片"] = GoodsType.Yinpian,
            ["中草药"] = GoodsType.Caoyao,
            ["医疗器械"] = GoodsType.YliQixie,
            ["保健食品"] = GoodsType.Baojian,
            ["食品"] = GoodsType.Food,
            ["化妆品"] = GoodsType.Cosmetic,
            ["医疗服务"] = GoodsType.Service,
            ["消毒用品"] = GoodsType.Xidu,
            ["日用品"] = GoodsType.Qita,
            ["其他"] = GoodsType.Qita,
        };

    /// <summary>
    /// Keeps both the whole-pack unit and the split unit so that the unit a batch is traded in is
    /// worked out on read rather than stored.
    /// </summary>
    private class BatchProjection
    {
        public string GoodCode { get; set; } = string.Empty;
        public Guid BatchId { get; set; }
        public string BatchNo { get; set; } = string.Empty;
        public bool IsChaiLing { get; set; }
        public string Unit { get; set; } = string.Empty;
        public string ChaiLingUnit { get; set; } = string.Empty;
        /// <summary>
        /// With IsChaiLing true, Unit "box" and ChaiLingUnit "tablet", this returns "tablet"; with
        /// the flag false it returns "box", even when ChaiLingUnit is empty.
        /// </summary>
        public string TradingUnit => IsChaiLing ? ChaiLingUnit : Unit;
        public string SupplierId { get; set; } = string.Empty;
        public DateTime UsefulDate { get; set; }
        public DateTime MftDate { get; set; }
        public int StockQuantity { get; set; }
        public decimal CostPrice { get; set; }
    }

    /// <summary>
    /// DisableSyncStructure stops FreeSql's code-first sync from creating or altering a database
    /// table for this adapter type.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    private class StockChangeDetailAdjustAdapter : BaseEntity, ITradeGoodsBatchDetail
    {
        public int Index { get; set; }
        public string OrderNo { get; set; } = string.Empty;
        public string GoodCode { get; set; } = string.Empty;
        public string BatchNo { get; set; } = string.Empty;
        public bool IsChaiLing { get; set; }
        /// <summary>
        /// Unlike BatchProjection, this unit is stored on its own, so nothing here keeps it
        /// consistent with IsChaiLing.
        /// </summary>
        public string TradingUnit { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// TotalAmt is set independently rather than computed from Quantity and Price.
        /// </summary>
        public decimal TotalAmt { get; set; }
        public decimal CostPrice { get; set; }
        /// <summary> 生产日期 </summary>
        public DateTime MftDate { get; set; }
        /// <summary> 有效期 </summary>
        public DateTime UsefulDate { get; set; }
        /// <summary> 生产日期（字符串形式） </summary>
        public string MftDateEx { get; set; } = string.Empty;
        /// <summary> 有效期（字符串形式） </summary>
        public string UsefulDateEx { get; set; } = string.Empty;
        /// <summary> 该批次对应的供应商ID，可能为空字符串。 </summary>
        public string SupplierId { get; set; } = string.Empty;
    }
}
