using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 月度采购明细（月度采购预算详情弹窗使用）
    /// </summary>
    public class MonthlyPurchaseDetailDto
    {
        /// <summary>
        /// 年份
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// 月份 1-12
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// 预算总额（元）
        /// </summary>
        public decimal Budget { get; set; }

        /// <summary>
        /// 已采购金额（元）
        /// </summary>
        public decimal Actual { get; set; }

        /// <summary>
        /// 订单数量
        /// </summary>
        public int OrderCount { get; set; }

        /// <summary>
        /// 供应商数量
        /// </summary>
        public int SupplierCount { get; set; }

        /// <summary>
        /// 商品种类数
        /// </summary>
        public int SkuCount { get; set; }

        /// <summary>
        /// 月度供应商排行（取前10）
        /// </summary>
        public List<SupplierRankItem> TopSuppliers { get; set; } = new List<SupplierRankItem>();

        /// <summary>
        /// 月度采购订单明细
        /// </summary>
        public List<MonthlyOrderItem> Orders { get; set; } = new List<MonthlyOrderItem>();
    }

    /// <summary>
    /// 月度订单明细
    /// </summary>
    public class MonthlyOrderItem
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string SupplierName { get; set; } = string.Empty;

        /// <summary>
        /// 采购员名称
        /// </summary>
        public string PurchaserName { get; set; } = string.Empty;

        /// <summary>
        /// 订单时间
        /// </summary>
        public DateTime OrderTime { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public decimal TotalAmt { get; set; }
    }
}
