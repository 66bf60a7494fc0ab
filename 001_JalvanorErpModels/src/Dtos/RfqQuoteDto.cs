using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 询价报价Dto
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class RfqQuoteDto
    {
        /// <summary>
        /// 完整详细信息搜索出的-Id
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 租户Id
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// 关联询价单主表编号
        /// </summary>
        [Description("询价单编号")]
        public string OrderNo { get; set; }

        /// <summary>
        /// 关联询价单明细Id
        /// </summary>
        [Description("明细Id")]
        public string DetailId { get; set; }

        /// <summary>
        /// 供应商Id（取自供应商表单信息）
        /// </summary>
        [Description("供应商Id")]
        public string SupplierId { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        [Description("供应商名称")]
        [Column(IsIgnore = true)]
        public string SupplierName { get; set; }

        /// <summary>
        /// 报价单价
        /// </summary>
        [Description("报价单价")]
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// 报价有效期
        /// </summary>
        [Description("报价有效期")]
        public DateTime ValidityDate { get; set; } = DateTime.Now.AddDays(30);

        /// <summary>
        /// 报价时间
        /// </summary>
        [Description("报价时间")]
        public DateTime QuoteTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 是否最佳报价
        /// </summary>
        [Description("是否最佳报价")]
        public bool IsBestOffer { get; set; }

        /// <summary>
        /// 报价状态
        /// </summary>
        [Description("报价状态")]
        public QuoteStatus QuoteStatus { get; set; }

        /// <summary>
        /// 报价备注
        /// </summary>
        [Description("报价备注")]
        public string Remark { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreationTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime? LastModificationTime { get; set; } = DateTime.Now;
    }
}
