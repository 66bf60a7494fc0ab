using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 中药饮片处方明细表（处方药材清单，关联药品库）
    /// </summary>
    [Table(Name = "qwx_tcm_formula_item")]
    public class TcmFormulaItemEntity : BaseEntity
    {
        /// <summary>
        /// 处方主表Id
        /// </summary>
        [Column(DbType = "varchar(36)", IsNullable = true)]
        public string FormulaId { get; set; }

        /// <summary>
        /// 药品编码
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string GoodCode { get; set; }

        /// <summary>
        /// 药品名称
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string GoodName { get; set; }

        /// <summary>
        /// 药品规格
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string Spec { get; set; }

        /// <summary>
        /// 单位（克/片/袋）
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string Unit { get; set; }

        /// <summary>
        /// 每剂用量（如 9g 即 9；默认1）
        /// </summary>
        [Column(IsNullable = true)]
        public int PerDoseQuantity { get; set; } = 1;

        /// <summary>
        /// 处方煎注法（如「单煎」）
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string DecoctNote { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string Remark { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        [Column(IsNullable = true)]
        public int SortIndex { get; set; }
    }
}
