using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 询价请求单主表Dto
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class RfqMainDto : BaseTradeMainWithAuditDto
    {
        /// <summary>
        /// 提交截止日期（供应商需在此日期前完成报价）
        /// </summary>
        [Description("提交截止日期")]
        public DateTime SubmissionDeadline { get; set; } = DateTime.Now.AddDays(7);

        /// <summary>
        /// 预期交付日期
        /// </summary>
        [Description("预期交付日期")]
        public DateTime ExpectedDeliveryDate { get; set; } = DateTime.Now.AddDays(14);

        /// <summary>
        /// 交付地址
        /// </summary>
        [Description("交付地址")]
        public string DeliveryAddress { get; set; }

        /// <summary>
        /// 交付仓库Id
        /// </summary>
        [Description("交付仓库Id")]
        public string DeliveryWarehouseId { get; set; }

        /// <summary>
        /// 申请人Id
        /// </summary>
        [Description("申请人Id")]
        public string ApplicantId { get; set; }

        /// <summary>
        /// 申请人
        /// </summary>
        [Description("申请人")]
        [Column(IsIgnore = true)]
        public string ApplicantName { get; set; }

        /// <summary>
        /// 紧急程度
        /// </summary>
        [Description("紧急程度")]
        public Urgency Urgency { get; set; } = Urgency.Normal;

        /// <summary>
        /// 询价单状态
        /// </summary>
        [Description("询价单状态")]
        public RfqStatus RfqStatus { get; set; }

        /// <summary>
        /// 预估最低总额
        /// </summary>
        [Description("预估最低总额")]
        public decimal TotalEstimatedAmt { get; set; }

        /// <summary>
        /// 生成的采购订单编号（多个用逗号分隔）
        /// </summary>
        [Description("生成的采购订单编号（多个用逗号分隔）")]
        public string GeneratedPoOrderNo { get; set; }

        /// <summary>
        /// 订单备注
        /// </summary>
        [Description("订单备注")]
        public string Remark { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        [Description("订单类型")]
        public override OrderType OrderType { get; set; } = OrderType.XJ;
    }
}
