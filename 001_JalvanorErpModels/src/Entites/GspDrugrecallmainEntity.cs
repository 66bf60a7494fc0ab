/*
 * Maps the header of a drug recall, keyed by its recall number, with the drug's name, maker, spec,
 * unit, batch, level, method, reason, date and total quantity. Every other column is nullable, and
 * the string properties have no initializer, so they start as null rather than an empty string.
 * Quantity is an int? here, so a missing total stays null instead of becoming 0.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// DRNo is marked IsPrimary, so each recall number can exist only once in the table, may hold
    /// at most 32 characters, and must be set before insert since it has no nullable flag. DRDate
    /// uses the date column type, so any time-of-day part is dropped on save.
    /// </summary>
    [Table(Name = "qwx_gsp_drugrecallmain")]
    public class GspDrugrecallmainEntity : BaseEntity
    {
        /// <summary>
        /// 药品召回单号
        /// </summary>
        [Column(IsPrimary = true, StringLength = 32)]
        [Description("药品召回主单号")]
        public string DRNo { get; set; }
        /// <summary>
        /// 批号
        /// </summary>
        [Column(IsNullable = true, StringLength = 32)]
        [Description("批号")]
        public string BatchNo { get; set; }
        /// <summary>
        /// 药品召回日期
        /// </summary>
        [Column(IsNullable = true, DbType = "date")]
        [Description("药品召回日期")]
        public DateTime? DRDate { get; set; }
        /// <summary>
        /// 召回级别
        /// </summary>
        [Column(IsNullable = true, StringLength = 64)]
        [Description("召回级别")]
        public string DRLevel { get; set; }
        /// <summary>
        /// 生产厂家
        /// </summary>
        [Column(IsNullable = true, StringLength = 256)]
        [Description("生产厂家")]
        public string Factory { get; set; }
        /// <summary>
        /// 药品名称
        /// </summary>
        [Column(IsNullable = true, StringLength = 128)]
        [Description("药品名称")]
        public string GoodName { get; set; }
        /// <summary>
        /// 召回方式
        /// </summary>
        [Column(IsNullable = true, StringLength = 64)]
        [Description("召回方式")]
        public string Methods { get; set; }
        /// <summary>
        /// 召回总数量
        /// </summary>
        [Column(IsNullable = true, DbType = "int")]
        [Description("召回总数量")]
        public int? Quantity { get; set; }
        /// <summary>
        /// 召回原因
        /// </summary>
        [Column(IsNullable = true, StringLength = 128)]
        [Description("召回原因")]
        public string Reason { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        [Column(IsNullable = true, StringLength = 128)]
        [Description("规格")]
        public string Style { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        [Column(IsNullable = true, StringLength = 10)]
        [Description("单位")]
        public string Unit { get; set; }
    }
}
