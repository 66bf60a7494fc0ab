using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 补货建议项
    /// </summary>
    public class ReplenishmentSuggestionDto
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string Spec { get; set; }

        /// <summary>
        /// 生产厂家
        /// </summary>
        public string Factory { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 当前库存
        /// </summary>
        public int CurrentStock { get; set; }

        /// <summary>
        /// 预警库存
        /// </summary>
        public int WarningStock { get; set; }

        /// <summary>
        /// 最小库存
        /// </summary>
        public int MinStock { get; set; }

        /// <summary>
        /// 最大库存
        /// </summary>
        public int MaxStock { get; set; }

        /// <summary>
        /// 近30天销量
        /// </summary>
        public int SalesLast30Days { get; set; }

        /// <summary>
        /// 日均销量
        /// </summary>
        public decimal AvgDailySales { get; set; }

        /// <summary>
        /// 可销售天数
        /// </summary>
        public decimal DaysOfSupply { get; set; }

        /// <summary>
        /// 在途数量
        /// </summary>
        public int InTransitQty { get; set; }

        /// <summary>
        /// 安全库存
        /// </summary>
        public int SafetyStock { get; set; }

        /// <summary>
        /// 再订购点
        /// </summary>
        public int ReorderPoint { get; set; }

        /// <summary>
        /// 建议补货数量
        /// </summary>
        public int SuggestedOrderQty { get; set; }

        /// <summary>
        /// 最近进价
        /// </summary>
        public decimal LastBuyinPrice { get; set; }

        /// <summary>
        /// 预计成本
        /// </summary>
        public decimal EstimatedCost { get; set; }

        /// <summary>
        /// 紧急程度 正常/注意/严重
        /// </summary>
        public string Urgency { get; set; }

        /// <summary>
        /// 最近一次采购的供应商ID
        /// </summary>
        public string LastSupplierId { get; set; }

        /// <summary>
        /// 最近一次采购的供应商名称
        /// </summary>
        public string LastSupplierName { get; set; }
    }

    /// <summary>
    /// 补货建议分页结果（含统计数据）
    /// </summary>
    public class ReplenishmentSuggestionPageDto
    {
        /// <summary>
        /// 总条数（筛选后）
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 当前页数据
        /// </summary>
        public List<ReplenishmentSuggestionDto> PageData { get; set; } = new List<ReplenishmentSuggestionDto>();

        /// <summary>
        /// 汇总统计（基于全量筛选数据）
        /// </summary>
        public ReplenishmentSuggestionStatsDto Stats { get; set; } = new ReplenishmentSuggestionStatsDto();
    }

    /// <summary>
    /// 补货建议统计
    /// </summary>
    public class ReplenishmentSuggestionStatsDto
    {
        /// <summary>
        /// 严重缺货数
        /// </summary>
        public int CriticalCount { get; set; }

        /// <summary>
        /// 需关注数
        /// </summary>
        public int WarningCount { get; set; }

        /// <summary>
        /// 正常数
        /// </summary>
        public int NormalCount { get; set; }

        /// <summary>
        /// 预计总采购金额
        /// </summary>
        public decimal TotalEstimatedCost { get; set; }

        /// <summary>
        /// 总品种数
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 筛选结果数
        /// </summary>
        public int FilteredCount { get; set; }
    }
}
