/*
 * Groups a supplier's delivery, price, quality and compliance figures with a score for each
 * dimension, an overall score and a grade. Every value is a plain settable property, and nothing
 * here computes or checks a score.
 */
using System;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 供应商评分卡
    /// 多维度评估供应商绩效：交付、质量、价格、合规性
    /// </summary>
    public class SupplierScorecardDto
    {
        public string SupplierId { get; set; }
        public string SupplierName { get; set; }
        public string SupplierCode { get; set; }
        public string ContactPerson { get; set; }

        // === 交付 ===
        /// <summary>订单总数</summary>
        public int TotalOrderCount { get; set; }
        /// <summary>采购总金额</summary>
        public decimal TotalPurchaseAmount { get; set; }
        /// <summary>SKU数量</summary>
        public int SkuCount { get; set; }
        /// <summary>已送达数量</summary>
        public int DeliveredCount { get; set; }
        /// <summary>按时交付数量</summary>
        public int OnTimeCount { get; set; }
        /// <summary>交付得分</summary>
        public decimal DeliveryScore { get; set; }

        // === 价格 ===
        public decimal PriceScore { get; set; }

        // === 质量 ===
        /// <summary>收货总数</summary>
        public int TotalReceivedSkus { get; set; }
        /// <summary>拒收/不合格数</summary>
        public int RejectedSkus { get; set; }
        /// <summary>
        /// No range is enforced. TotalReceivedSkus and RejectedSkus sit beside it but are not read
        /// by it, so the score and the counts agree only if whoever fills the object keeps them
        /// consistent.
        /// </summary>
        public decimal QualityScore { get; set; }

        // === 合规 ===
        public DateTime LicenseExpiryDate { get; set; }
        /// <summary>
        /// Stored separately from LicenseExpiryDate and never recomputed from it, so the two match
        /// only if the filling code sets both.
        /// </summary>
        public int LicenseDaysLeft { get; set; }
        public decimal ComplianceScore { get; set; }

        /// <summary>综合评分</summary>
        public decimal OverallScore { get; set; }
        /// <summary>等级</summary>
        public string Grade { get; set; }
    }
}
