/*
 * Maps a FreeSql row of qwx_goods_dict that extends BaseEntity with a code and a level.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 商品分类字典：按 Code 与批次的 GoodCode 关联，Lev 为层级（数字越大越靠顶层，Lv0 小分类 → Lv3 总分类）。
    /// </summary>
    [Description("商品字典")]
    [Table(Name = "qwx_goods_dict")]
    public class GoodsDictEntity : BaseEntity
    {
        /// <summary>
        /// Overrides the inherited Guid key so that it is stored as a varchar(36) string, and gives
        /// each new instance a fresh Guid.
        /// </summary>
        [Column(DbType = "varchar(36)", MapType = typeof(string), IsPrimary = true)]
        public override Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Code starts as an empty string rather than null, so a new unsaved entity never carries a
        /// null code.
        /// </summary>
        [Column(DbType = "varchar(36)")]
        [Description("编码")]
        public string Code { get; set; } = string.Empty;

        [Column(IsNullable = true)]
        [Description("层级")]
        public int Lev { get; set; }
    }
}
