using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 采购拒收单明细
    /// </summary>
    [Description("采购拒收单明细"), Table(Name = "qwx_trd_rejectlist")]
    public class TradeRejectListEntity : BaseEntity, ITradeGoodsBatchDetail
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("单据编号")]
        public string OrderNo { get; set; }

        /// <summary>
        /// 商品代码
        /// </summary>
        [Column(DbType = "varchar(36)")]
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 购进/销售单位
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)] // 包括管理类商品
        [Description("购进/销售单位")]
        public string TradingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 批号
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("批号")]
        public string BatchNo { get; set; }

        /// <summary>
        /// 是否拆零
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// 数量(验收/合格数量)
        /// </summary>
        [Description("数量（验收/合格数量）")]
        public int Quantity { get => UnQualifiedQuantity; set => UnQualifiedQuantity = value; }

        /// <summary>
        /// 单价
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("单价")]
        public decimal Price { get; set; }

        /// <summary>
        /// 合计金额
        /// </summary> 
        [Column(IsNullable = true)]
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        /// <summary>
        /// 成本价格
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("成本价格")]
        public decimal CostPrice { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("生产日期")]
        public DateTime MftDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// 生产日期-原始值
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("生产日期")]
        public string MftDateEx { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("有效期")]
        public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// 有效期-原始值
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("有效期")]
        public string UsefulDateEx { get; set; }

        /// <summary>
        /// 供应商Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("供应商Id")]
        public string SupplierId { get; set; }

        /// <summary>
        /// 行号
        /// </summary>
        [Column(IsNullable = true)]
        [Description("行号")]
        public int Index { get; set; }

        // ---------------------------------------------------------------
        // -----------------------采购单业务新增编辑字段---------------------------------
        // ---------------------------------------------------------------
        /// <summary>
        /// 采购数量
        /// </summary>
        [Description("采购数量"), Column(IsNullable = true)]
        public int PurchaseQuantity { get; set; }

        /// <summary>
        /// 到货数量
        /// </summary>
        [Description("到货数量"), Column(IsNullable = true)]
        public int RecvQuantity { get; set; } = 0;

        /// <summary>
        /// 验收数量/合格数量
        /// </summary>
        [Description("验收数量（合格数量）"), Column(IsNullable = true)]
        public int QualifiedQuantity { get; set; } = 0;

        /// <summary>
        /// 不合格数量
        /// </summary>
        [Description("不合格数量"), Column(IsNullable = true)]
        public int UnQualifiedQuantity { get; set; } = 0;

        /// <summary>
        /// 退出数量
        /// </summary>
        [Description("退出数量"), Column(IsNullable = true)]
        public int RtnoutQuantity { get; set; } = 0;

        // ---------------------拒收单新增字段----------------
        /// <summary>
        /// 包装情况
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string PackCase { get; set; }

        /// <summary>
        /// 外观性状
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string FaceCase { get; set; }

        /// <summary>
        /// 质量情况
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string QltyCase { get; set; }

        /// <summary>
        /// 验收结论
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string VerifyRst { get; set; }

        /// <summary>
        /// 不合格原因
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string UnqlfRsn { get; set; }
    }
}
