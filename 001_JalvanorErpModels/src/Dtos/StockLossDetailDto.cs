using FreeSql.DataAnnotations;
using System;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos
{
    // 库存报损查询的明细记录项
    [Table(DisableSyncStructure = true)]
    public class StockLossDetailDto : BaseDto
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 交易类型
        /// </summary>
        public string Trdype { get; set; } = string.Empty;

        /// <summary>
        /// 商品编码
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 本位码
        /// </summary>
        public string GoodStdCode { get; set; } = string.Empty;

        /// <summary>
        /// 批号
        /// </summary>
        public string BatchNo { get; set; } = string.Empty;

        /// <summary>
        /// 报损数量（大单位）
        /// </summary>
        public int AllStcAdjQty { get; set; } = 0;

        /// <summary>
        /// 报损数量（零售单位）
        /// </summary>
        public int ChaiLingStcAdjQty { get; set; } = 0;

        /// <summary>
        /// 审核状态
        /// </summary>
        public AuditStatus AuditStatus { get; set; }

        /// <summary>
        /// 审核人ID
        /// </summary>
        public string AuditorId { get; set; } = string.Empty;

        /// <summary>
        /// 审核人姓名
        /// </summary>
        public string AuditorName { get; set; } = string.Empty;

        /// <summary>
        /// 审核时间
        /// </summary>
        public DateTime? AuditTime { get; set; }

        /// <summary>
        /// 审核备注
        /// </summary>
        public string AuditRemark { get; set; } = string.Empty;

        /// <summary>
        /// 成本价格
        /// </summary>
        public decimal CostPrice { get; set; }

        /// <summary>
        /// 零售单位成本价
        /// </summary>
        public decimal ChaiLingCostPrice { get; set; }

        /// <summary>
        /// 调整时间（审核时间）
        /// </summary>
        public DateTime? AdjTime { get; set; }

        // ===== 商品信息 =====
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 规格
        /// </summary>
        public string Spec { get; set; } = string.Empty;

        /// <summary>
        /// 生产厂家
        /// </summary>
        public string Factory { get; set; } = string.Empty;

        /// <summary>
        /// 包装规格
        /// </summary>
        public string PackageSpec { get; set; } = string.Empty;

        /// <summary>
        /// 包装单位
        /// </summary>
        public string Unit { get; set; } = string.Empty;

        /// <summary>
        /// 拆零单位
        /// </summary>
        public string ChaiLingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 拆零转换比
        /// </summary>
        public int? ChaiLingRate { get; set; }

        /// <summary>
        /// 当前库存数量（用于和报损数量对比展示）
        /// </summary>
        public int CurrentNormalStock { get; set; }

        /// <summary>
        /// 当前拆零库存数量（用于和报损数量对比展示）
        /// </summary>
        public int CurrentChaiLingStock { get; set; }

        // ===== 批次信息 =====
        /// <summary>
        /// 生产日期
        /// </summary>
        public DateTime MftDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime UsefulDate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string SupplierName { get; set; } = string.Empty;
    }
}
