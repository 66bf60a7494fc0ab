using System;
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 盘点库存快照（盲盘冻结瞬间用）
    /// 冻结生效时将当时真实库存写入快照，解冻时记录解冻时间
    /// </summary>
    [Serializable]
    [Description("盘点库存快照")]
    [Table(Name = "qwx_trd_inventory_snapshot")]
    [Index("uk_inv_snapshot", "TenantId,OrderNo,GoodCode,BatchNo,IsChaiLing", true)]
    [Index("idx_inv_snapshot_good", "TenantId,GoodCode", false)]
    [Index("idx_inv_snapshot_thawed", "OrderNo,ThawedAt", false)]
    public class TradeInventorySnapshotEntity : BaseEntity
    {
        /// <summary>
        /// 盘点单编号
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("盘点单编号")]
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 商品编码
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("商品编码")]
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 批号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("批号")]
        public string BatchNo { get; set; }

        /// <summary>
        /// 是否拆零
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// 冻结瞬间库存数量
        /// </summary>
        [Column(IsNullable = true)]
        [Description("冻结瞬间库存")]
        public int SnapshotQty { get; set; }

        /// <summary>
        /// 冻结瞬间成本价
        /// </summary>
        [Column(DbType = "decimal(26,4)", IsNullable = true)]
        [Description("冻结瞬间成本价")]
        public decimal SnapshotCost { get; set; }

        /// <summary>
        /// 冻结时间
        /// </summary>
        [Column(IsNullable = true)]
        [Description("冻结时间")]
        public DateTime FrozenAt { get; set; } = DateTime.Now;

        /// <summary>
        /// 解冻时间（NULL=未解冻）
        /// </summary>
        [Column(IsNullable = true)]
        [Description("解冻时间")]
        public DateTime? ThawedAt { get; set; }
    }
}
