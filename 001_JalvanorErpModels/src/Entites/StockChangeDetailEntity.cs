using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 库存调整单实体类
    /// </summary>
    [Table(Name = "qwx_trd_stockchange_detail")]
    public class StockChangeDetailEntity : BaseEntity
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        [Description("单据编号")]
        public string? OrderNo { get; set; }

        /// <summary>
        /// 库存调整时间
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("库存调整时间")]
        public DateTime? AdjTime { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        [Column(MapType = typeof(int))]
        [Description("审核状态")]
        public AuditStatus AuditStatus { get; set; }

        /// <summary>
        /// 审核人Id
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsNullable = true)]
        [Description("审核人Id")]
        public string? AuditorId { get; set; }

        /// <summary>
        /// 审核时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("审核时间")]
        public DateTime? AuditTime { get; set; }

        /// <summary>
        /// 审核意见
        /// </summary>
        [Column(DbType = "varchar(256)", MapType = typeof(string), IsNullable = true)]
        [Description("审核意见")]
        public string? AuditRemark { get; set; }

        #region 属性
        /// <summary>
        /// 整库存调整量
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        [Description("整库存调整量")]
        public int? AllStcAdjQty { get; set; }

        /// <summary>
        /// 批号
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("批号")]
        public string? BatchNo { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        [Column(StringLength = 8, IsNullable=true)]
        [Description("商品编码")]
        public string GoodCode { get; set; }

        /// <summary>
        /// 商品标准编码
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("商品标准编码")]
        public string? GoodStdCode { get; set; }


        /// <summary>
        /// 操作类型
        /// </summary>
        [Column(DbType = "tinyint", IsNullable = true)] 
        [Description("操作类型")]
        public sbyte? OpratorType { get; set; }

        /// <summary>
        /// 拆零库存调整量
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        [Description("拆零库存调整量")]
        public int? ChaiLingStcAdjQty { get; set; }

        /// <summary>
        /// #!|上报前状态
        /// </summary>
        [Column(DbType = "tinyint", CanInsert=false, IsNullable = true)]
        [Description("#!|上报前状态")]
        public sbyte? RptBeforeStatus { get; set; } = 0;

        /// <summary>
        /// #!|上传文件
        /// </summary>
        [Column(DbType = "char(32)", IsNullable = true)]
        [Description("#!|上传文件")]
        public string? RptFileName { get; set; }

        /// <summary>
        /// #!|上传状态
        /// </summary>
        [Column(DbType = "tinyint", CanInsert = false, IsNullable = true)]
        [Description("#!|上传状态")]
        public sbyte? RptStatus { get; set; } = 1;

        /// <summary>
        /// 交易明细ID
        /// </summary>
        [Column(StringLength = 36, IsNullable = true)]
        [Description("交易明细ID")]
        public string? TrdListID { get; set; }

        /// <summary>
        /// 交易主ID
        /// </summary>
        [Column(StringLength = 32, IsNullable = true)]
        [Description("交易主ID")]
        public string? TrdMainID { get; set; }

        /// <summary>
        /// 交易类型
        /// </summary>
        [Column(StringLength = 5, IsNullable = true)]
        [Description("交易类型")]
        public string? Trdype { get; set; }
        #endregion
    }
}
