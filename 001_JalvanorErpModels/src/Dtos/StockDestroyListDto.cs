/*
 * Describes one line of a stock destruction order. Its stored fields name the order, product,
 * batch, trading unit, quantity, prices, dates, supplier and the line's own destruction reason.
 * The members marked IsIgnore are not mapped to a FreeSql column: they carry product descriptions,
 * current whole-package and loose stock, the parent order's audit status and time, and a list of
 * TradeMoncodeEntity records. GoodsUnit picks the loose unit or the whole-package unit from
 * IsChaiLing. The string and list members declared here start empty rather than null.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using FreeSql.DataAnnotations;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// DisableSyncStructure keeps FreeSql from creating or altering a table from this class, and
    /// the IsIgnore members below get no column either.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class StockDestroyListDto : BaseDto
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        [Description("单据编号")]
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 商品编码
        /// </summary>
        [Description("商品编码")]
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 批号
        /// </summary>
        [Description("批号")]
        public string BatchNo { get; set; } = string.Empty;

        /// <summary>
        /// 交易单位
        /// </summary>
        [Description("交易单位")]
        public string TradingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 是否拆零
        /// </summary>
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; } = false;

        /// <summary>
        /// 销毁数量
        /// </summary>
        [Description("销毁数量")]
        public int Quantity { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        [Description("单价")]
        public decimal Price { get; set; }

        /// <summary>
        /// 销毁金额
        /// </summary>
        [Description("销毁金额")]
        public decimal TotalAmt { get; set; }

        /// <summary>
        /// 批次成本价
        /// </summary>
        [Description("批次成本价")]
        public decimal CostPrice { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [Description("生产日期")]
        public DateTime MftDate { get; set; }

        /// <summary>
        /// 生产日期文本
        /// </summary>
        [Description("生产日期文本")]
        public string MftDateEx { get; set; } = string.Empty;

        /// <summary>
        /// 有效期至
        /// </summary>
        [Description("有效期至")]
        public DateTime UsefulDate { get; set; }

        /// <summary>
        /// 有效期文本
        /// </summary>
        [Description("有效期文本")]
        public string UsefulDateEx { get; set; } = string.Empty;

        /// <summary>
        /// 批次原供应商Id
        /// </summary>
        [Description("批次原供应商Id")]
        public string SupplierId { get; set; } = string.Empty;

        /// <summary>
        /// 行级销毁原因
        /// </summary>
        [Description("行级销毁原因")]
        public string DetailReason { get; set; } = string.Empty;

        /// <summary>
        /// 行号
        /// </summary>
        [Description("行号")]
        public int Index { get; set; }

        /// <summary>
        /// 商品名称（列表展示用，非数据库列）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("商品名称")]
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 规格（列表展示用，非数据库列）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("规格")]
        public string Spec { get; set; } = string.Empty;

        /// <summary>
        /// 生产厂家（列表展示用，非数据库列）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("生产厂家")]
        public string Factory { get; set; } = string.Empty;

        /// <summary>
        /// 包装规格（列表展示用，非数据库列）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("包装规格")]
        public string PackageSpec { get; set; } = string.Empty;

        /// <summary>
        /// 整包装单位（列表展示用，非数据库列）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("整包装单位")]
        public string Unit { get; set; } = string.Empty;

        /// <summary>
        /// 拆零单位（列表展示用，非数据库列）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("拆零单位")]
        public string ChaiLingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 当前整包装库存（仅展示用，保存时由 DAL 重新查询批次校验）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("当前整包装库存（仅展示用，保存时由 DAL 重新查询批次校验）")]
        public int CurrentStockQuantity { get; set; }

        /// <summary>
        /// 当前拆零库存（仅展示用）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("当前拆零库存（仅展示用）")]
        public int CurrentChaiLingStockQuantity { get; set; }

        /// <summary>
        /// Not stored as a column. It starts as an empty list, so a new row can take entries
        /// without the list being created first; the sale detail DTO's list, by contrast, starts as
        /// null.
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        public List<TradeMoncodeEntity> MonCodeList { get; set; } = new List<TradeMoncodeEntity>();

        /// <summary>
        /// 主单审核状态（仅用于 UI 控制撤销销毁列显隐）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("主单审核状态")]
        public AuditStatus MainAuditStatus { get; set; }

        /// <summary>
        /// 销毁时间（来自主单。用于撤销销毁行展示）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("销毁时间")]
        public DateTime OrderTime { get; set; }

        /// <summary>
        /// UI 单位（按 IsChaiLing 展示对应单位）
        /// </summary>
        [FreeSql.DataAnnotations.ColumnAttribute(IsIgnore = true)]
        [Description("UI 单位（按 IsChaiLing 展示对应单位）")]
        public string GoodsUnit
        {
            // Computed on every read, so it follows IsChaiLing at once: with IsChaiLing true, Unit
            // "box" and ChaiLingUnit "tablet" it returns "tablet", and with IsChaiLing false it
            // returns "box".
            get => IsChaiLing ? ChaiLingUnit : Unit;
            // The setter discards whatever is assigned, so writing to GoodsUnit never changes what
            // it returns. To change the shown unit, set IsChaiLing, Unit or ChaiLingUnit instead.
            set { }
        }
    }
}
