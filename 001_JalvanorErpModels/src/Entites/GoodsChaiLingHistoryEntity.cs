/*
 * Maps one split-package (拆零) record onto the FreeSql table qwx_good_chailinghistory and adds its
 * own columns to those it inherits from BaseEntity. The Id property is overridden so the Guid is
 * stored as a varchar(36) string. A new instance gets a fresh Guid, and OrderType defaults to CHL,
 * which is stored as an int. Quantity and ChaiLingQuantity are two separate counts. According to
 * their descriptions, Quantity is the number of whole packages opened and ChaiLingQuantity is the
 * amount of split stock added, so one is not derived from the other in this class. The last three
 * properties exist only in memory.
 */
namespace Jalvanor.Erp.Models.Entites
{
    using System;
    using FreeSql.DataAnnotations;
    using Jalvanor.Erp.Models.Common.Enums;
    using Jalvanor.Erp.Models.Entites.Base;
    using System.ComponentModel;

    /// <summary>
    /// 商品拆零记录
    /// </summary>
    [Table(Name = "qwx_good_chailinghistory")]
    public class GoodsChaiLingHistoryEntity : BaseEntity
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        [Description("主键Id")]
        public override Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 订单编号
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("单据编号")]
        public virtual string OrderNo { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        [Description("订单类型")]
        [Column(MapType = typeof(int), IsNullable = true)]
        public OrderType OrderType { get; set; } = OrderType.CHL;

        /// <summary>
        /// 商品批号
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("批号")]
        public virtual string BatchNo { get; set; }

        /// <summary>
        /// 商品编码（对应goods.Code）
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("商品码")]
        public virtual string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 供应商Id
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("供应商Id")]
        public virtual string SupplierId { get; set; }

        /// <summary>
        /// 拆零日期
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("拆零时间")]
        public DateTime OrderTime { get; set; }

        /// <summary>
        /// 经办人Id
        /// </summary>
        [Column(DbType = "varchar(64)", MapType = typeof(string), IsNullable = false)]
        [Description("操作员Id")]
        public Guid OperatorId { get; set; }

        /// <summary>
        /// 经办人姓名
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("操作员")]
        public string OperatorName { get; set; }

        /// <summary>
        /// 复核人ID
        /// </summary>
        [Column(DbType = "varchar(64)", MapType = typeof(string), IsNullable = false)]
        [Description("复核人ID")]
        public Guid CheckerId { get; set; }

        /// <summary>
        /// 复核人姓名
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("复核人")]
        public string CheckerName { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        [Description("操作时间")]
        public DateTime? OperTime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Column(StringLength = 200, IsNullable = true)]
        [Description("#!|备注")]
        public string Remark { get; set; }

        // ========== 拆零专有字段（录入时自动填充）==========
        /// <summary>
        /// 拆零数量
        /// </summary>
        [Column(IsNullable = true)]
        [Description("拆零数量(拆了多少整包装)")]
        public virtual int Quantity { get; set; }

        /// <summary>
        /// 拆零数量
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        [Description("拆零数量(增加了多少拆零库存)")]
        public virtual int ChaiLingQuantity { get; set; }

        /// <summary>
        /// IsIgnore keeps GoodName out of every insert, update, select and table sync. After a row
        /// is loaded, this property holds its initializer value, an empty string, until some code
        /// sets it.
        /// </summary>
        [Column(IsIgnore = true)]
        /// <summary>
        /// 通用名(自动从商品库填充)
        /// </summary>
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// Factory is excluded from the table the same way, so it is empty on every loaded row
        /// until it is filled in memory.
        /// </summary>
        [Column(IsIgnore = true)]
        /// <summary>
        /// 厂家(自动从商品库填充)
        /// </summary>
        public string Factory { get; set; } = string.Empty;

        /// <summary>
        /// PackageSpec is also ignored by FreeSql. Do not confuse it with the persisted PackageSpec
        /// column in GoodsTraceCodeMappingEntity.
        /// </summary>
        [Column(IsIgnore = true)]
        /// <summary>
        /// 包装规格(自动从商品库填充)
        /// </summary>
        public string PackageSpec { get; set; } = string.Empty;
    }
}
