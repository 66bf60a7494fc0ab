/*
 * Shapes a purchase plan as a header record plus detail lines, marked so that FreeSql does not
 * create or alter tables from these types. A new header starts with Source "Manual" and Status
 * "Draft". The other allowed values appear only in comments, as plain strings with no check in the
 * code. Header and detail lines both carry a PlanNo field. Totals such as ItemCount, TotalAmount
 * and EstimatedAmount are stored values that nothing here computes.
 */
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>采购计划单主档</summary>
    [Table(DisableSyncStructure = true)]
    public class PurchasePlanMainDto
    {
        /// <summary>
        /// Id, TenantId, PlanNo and PlanDate have no initializers, so the string fields start as
        /// null until a caller sets them.
        /// </summary>
        public Guid Id { get; set; }
        public string TenantId { get; set; }
        public string PlanNo { get; set; }
        public DateTime PlanDate { get; set; }

        /// <summary>计划标题</summary>
        [Description("计划标题")]
        public string Title { get; set; }

        /// <summary>计划来源: Manual/SmartReplenish/ShortageRegister</summary>
        [Description("计划来源: Manual/SmartReplenish/ShortageRegister")]
        public string Source { get; set; } = "Manual";

        /// <summary>计划状态: Draft/Pending/Approved/Rejected/Converted</summary>
        [Description("计划状态: Draft/Pending/Approved/Rejected/Converted")]
        public string Status { get; set; } = "Draft";

        /// <summary>审核人</summary>
        [Description("审核人")]
        public string AuditorId { get; set; }
        /// <summary>
        /// IsIgnore keeps AuditorName out of FreeSql's column mapping, so any value must be set
        /// outside that mapping; AuditorId is the mapped field.
        /// </summary>
        [Column(IsIgnore = true)]
        public string AuditorName { get; set; }
        /// <summary>
        /// AuditTime is nullable, so a plan that has not been audited can hold no time at all.
        /// </summary>
        public DateTime? AuditTime { get; set; }
        public string AuditRemark { get; set; }

        /// <summary>创建人</summary>
        [Description("创建人")]
        public string CreatorId { get; set; }
        /// <summary>
        /// As with AuditorName, CreatorName is skipped by the mapping and only CreatorId is a
        /// column.
        /// </summary>
        [Column(IsIgnore = true)]
        public string CreatorName { get; set; }
        public DateTime CreationTime { get; set; }

        /// <summary>关联的采购订单号(转换后)</summary>
        [Description("关联的采购订单号(转换后)")]
        public string PurchaseOrderNo { get; set; }

        /// <summary>计划品种数</summary>
        [Description("计划品种数")]
        public int ItemCount { get; set; }

        /// <summary>计划总金额</summary>
        [Description("计划总金额")]
        public decimal TotalAmount { get; set; }

        public string Remark { get; set; }
    }

    /// <summary>采购计划单明细</summary>
    [Table(DisableSyncStructure = true)]
    public class PurchasePlanDetailDto
    {
        /// <summary>
        /// A detail line names its plan through PlanNo, the same field the header carries.
        /// </summary>
        public Guid Id { get; set; }
        public string PlanNo { get; set; }
        public string GoodCode { get; set; }
        public string GoodName { get; set; }
        public string Spec { get; set; }
        public string Factory { get; set; }
        public string Unit { get; set; }

        /// <summary>计划采购数量</summary>
        [Description("计划采购数量")]
        public int PlannedQty { get; set; }

        /// <summary>参考单价(上次进价)</summary>
        [Description("参考单价(上次进价)")]
        public decimal ReferencePrice { get; set; }

        /// <summary>预估金额</summary>
        [Description("预估金额")]
        public decimal EstimatedAmount { get; set; }

        /// <summary>当前库存</summary>
        [Description("当前库存")]
        public int CurrentStock { get; set; }

        /// <summary>日均销量</summary>
        [Description("日均销量")]
        public decimal AvgDailySales { get; set; }

        /// <summary>供应商建议</summary>
        [Description("供应商建议")]
        public string SuggestedSupplier { get; set; }

        public string Remark { get; set; }
    }
}
