using System;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 多人盘点计划明细
    /// </summary>
    [Description("多人盘点计划明细")]
    [Table(Name = "qwx_inv_plan_item")]
    [Index("idx_plan_user", "PlanId,UserId", false)]
    [Index("idx_plan_good", "PlanId,GoodCode", false)]
    public class InventoryPlanItemEntity : BaseEntity
    {
        /// <summary>计划 Id</summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("计划 Id")]
        public string PlanId { get; set; } = string.Empty;
        /// <summary>录入用户 Id</summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("录入用户 Id")]
        public string UserId { get; set; } = string.Empty;
        /// <summary>录入用户姓名</summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("录入用户姓名")]
        public string UserName { get; set; } = string.Empty;
        /// <summary>商品编码</summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("商品编码")]
        public string GoodCode { get; set; } = string.Empty;
        /// <summary>批号</summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("批号")]
        public string BatchNo { get; set; } = string.Empty;
        /// <summary>货位号</summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("货位号")]
        public string LocationCode { get; set; } = string.Empty;
        /// <summary>实盘数量</summary>
        [Column(IsNullable = true)]
        [Description("实盘数量")]
        public int ActualQty { get; set; }
        /// <summary>扫码时间</summary>
        [Column(IsNullable = true)]
        [Description("扫码时间")]
        public DateTime? ScannedAt { get; set; }
    }
}
