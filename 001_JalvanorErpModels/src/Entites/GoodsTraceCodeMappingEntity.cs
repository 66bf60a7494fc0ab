/*
 * Links a trace-code DI code at a given package level to a local goods Id. PackageQty gives how
 * many units that level contains.
 */
namespace Jalvanor.Erp.Models.Entites
{
    using System;
    using FreeSql.DataAnnotations;
    using Jalvanor.Erp.Models.Entites.Base;
    using System.ComponentModel;

    /// <summary>
    /// The unique index allows only one row per tenant, DI code and package level. One DI code can
    /// still map to several package levels, but saving a duplicate triple fails in the database.
    /// </summary>
    [Table(Name = "qwx_goods_trace_code_mapping")]
    [Index("uk_tenant_dicode_level", "TenantId, DICode, PackageLevel", IsUnique = true)] // 🔥 联合唯一索引

    public class GoodsTraceCodeMappingEntity : BaseEntity
    {
        /// <summary>
        /// The Guid is stored as a varchar(36) string and is newly generated for every new
        /// instance.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        public override Guid Id { get; set; } = Guid.NewGuid();

        [Column(DbType = "varchar(36)", IsNullable = false)]
        [Description("关联本地商品Id")]
        public string GoodsId { get; set; }

        [Column(DbType = "varchar(40)", IsNullable = false)]
        [Description("追溯码标识码")]
        public string DICode { get; set; }

        /// <summary>
        /// PackageLevel defaults to 1, so a mapping saved without a level takes the level-1 slot in
        /// the unique index.
        /// </summary>
        [Column(IsNullable = false)]
        [Description("包装等级")]
        public int PackageLevel { get; set; } = 1;

        /// <summary>
        /// PackageQty defaults to 1, meaning one unit per package unless a value is set.
        /// </summary>
        [Column(IsNullable = false)]
        [Description("包含数量")]
        public int PackageQty { get; set; } = 1;

        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("包装规格描述")]
        public string PackageSpec { get; set; } = string.Empty;

        [Column(DbType = "varchar(256)", IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;
    }
}
