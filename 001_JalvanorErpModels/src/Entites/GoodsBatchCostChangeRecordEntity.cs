using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using System;
using System.ComponentModel;
using k = Jalvanor.Erp.Models.Entites.Base;
namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 成本变更记录表
    /// 用于记录商品批次的成本变更历史，包括变更前后的成本值
    /// </summary>
    [Description("成本变更记录")]
    [Table(Name = "qwx_goods_batch_cost_changerecord")]
    public class GoodsBatchCostChangeRecordEntity : k.BaseEntity
    {
        /// <summary>
        /// 商品码
        /// </summary>
        [Column(DbType = "varchar(8)", IsNullable = true)]
        [Description("商品码")]
        public virtual string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 批次号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("批号")]
        public virtual string BatchNo { get; set; }

        /// <summary>
        /// 是否拆零
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否拆零")]
        public virtual bool IsChaiLing { get; set; }

        /// <summary>
        /// 变更前成本
        /// </summary>
        [Column(Precision = 18, Scale = 4, IsNullable = true)]
        [Description("变更前成本")]
        public decimal PreCost { get; set; }

        /// <summary>
        /// 变更后成本
        /// </summary>
        [Column(Precision = 18, Scale = 4, IsNullable = true)]
        [Description("变更后成本")]
        public decimal AfterCost { get; set; }

        /// <summary>
        /// 相关订单号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("关联的单据编号")]
        public string OrderNo { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        [Column(IsNullable = true, MapType = typeof(int))]
        [Description("订单类型")]
        public OrderType OrderType { get; set; } = OrderType.TJD;

        /// <summary>
        /// 订单时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("变更时间")]
        public DateTime OrderTime { get; set; }

        /// <summary>
        /// 变更类型
        /// </summary>
        [Column(IsNullable = true, MapType = typeof(int))]
        [Description("变更类型")]
        public CostChangeType ChangeType { get; set; }

        /// <summary>
        /// 变更原因
        /// </summary>
        [Column(StringLength = 100, IsNullable = true)]
        [Description("变更原因")]
        public string ChangeReason { get; set; }

        /// <summary>
        /// 操作人Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("操作人")]
        public string OperatorId { get; set; }

        /// <summary>
        /// 操作人姓名
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("操作人姓名")]
        public string OperatorName { get; set; } = string.Empty;

        /// <summary>
        /// 备注
        /// </summary>
        [Column(StringLength = 500, IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; }
    }
}
