using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 询价报价实体（多供应商报价记录，用于采购询价询价流程）
    /// </summary>
    [Table(Name = "qwx_trd_rfqquote")]
    [Description("采购询价单-报价")]
    public class TradeRfqQuoteEntity
    {
        /// <summary>
        /// 报价唯一标识（主键）
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        public Guid Id { get; set; }

        /// <summary>
        /// 租户Id
        /// </summary>
        [Description("租户Id")]
        [Column(DbType = "varchar(64)", IsNullable = false)]
        public string TenantId { get; set; }

        /// <summary>
        /// 询价单编号
        /// </summary>
        [Description("询价单编号")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string OrderNo { get; set; }

        /// <summary>
        /// 关联的明细记录Id（=TradeRfqListEntity.Id）
        /// </summary>
        [Description("明细Id（=TradeRfqListEntity.Id）")]
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DetailId { get; set; }

        /// <summary>
        /// 供应商Id
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("供应商Id")]
        public string SupplierId { get; set; }

        /// <summary>
        /// 供应商名称（关联查询填充，非表列）
        /// </summary>
        [Description("供应商名称")]
        [Column(IsIgnore = true)]
        public string SupplierName { get; set; }

        /// <summary>
        /// 报价单价
        /// </summary>
        [Description("报价单价")]
        [Column(DbType = "decimal(18,4)", IsNullable = true)]
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// 报价有效期
        /// </summary>
        [Description("报价有效期")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime ValidityDate { get; set; }

        /// <summary>
        /// 是否最佳报价
        /// </summary>
        [Description("是否最佳报价")]
        [Column(IsNullable = true)]
        public bool IsBestOffer { get; set; }

        /// <summary>
        /// 报价状态
        /// </summary>
        [Description("报价状态")]
        [Column(MapType = typeof(int), IsNullable = true)]
        public QuoteStatus QuoteStatus { get; set; }

        /// <summary>
        /// 报价时间
        /// </summary>
        [Description("报价时间")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime QuoteTime { get; set; }

        /// <summary>
        /// 报价备注
        /// </summary>
        [Description("报价备注")]
        [Column(DbType = "varchar(512)", IsNullable = true)]
        public string Remark { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [Description("创建时间")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// 最后编辑时间
        /// </summary>
        [Description("最后编辑时间")]
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? LastModificationTime { get; set; }
    }
}
