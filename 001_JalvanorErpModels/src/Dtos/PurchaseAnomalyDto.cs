using System;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 采购异常检测结果
    /// </summary>
    public class PurchaseAnomalyDto
    {
        /// <summary>
        /// 异常类型：
        /// PriceSpike   — 价格突增（高于基准30%）
        /// PriceDrop    — 价格骤降（低于基准30%）
        /// FrequentChange — 价格频繁变更
        /// UnusualOrder — 异常大额订单（超过平均订单3倍）
        /// NewSupplier  — 新供应商首次采购
        /// DormantReactivated — 沉睡商品重新采购
        /// OrderSpike   — 订单数异常增多（某SKU采购频率异常）
        /// </summary>
        public string AnomalyType { get; set; }

        /// <summary>
        /// 严重程度：Critical/Warning/Info
        /// </summary>
        public string Severity { get; set; }

        /// <summary>
        /// 异常描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 触发异常的订单编号
        /// </summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 发生时间
        /// </summary>
        public DateTime OccurTime { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string SupplierName { get; set; }

        /// <summary>
        /// 当前值（如当前单价）
        /// </summary>
        public decimal CurrentValue { get; set; }

        /// <summary>
        /// 基准值（如历史均价）
        /// </summary>
        public decimal BaselineValue { get; set; }

        /// <summary>
        /// 偏离百分比
        /// </summary>
        public decimal DeviationPercent { get; set; }

        /// <summary>
        /// 建议处理方式
        /// </summary>
        public string SuggestedAction { get; set; }

        /// <summary>
        /// 前端跳转路径
        /// </summary>
        public string NavigatePath { get; set; }
    }
}
