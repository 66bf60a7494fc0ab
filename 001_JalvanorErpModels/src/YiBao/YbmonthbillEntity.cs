/*
 * Maps a sale-level record to qwx_trd_ybmonthbill, keyed by the varchar(36) SaleNo. The amount
 * columns mix two precisions: decimal(10,0) stores whole numbers only, while GRMoney and YBMoney
 * use decimal(26,4). The string properties default to empty text, so rows created in code never
 * store NULL in them.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites.Base;
using System;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 医保账单记录表
    /// </summary>
    [Table(Name = "qwx_trd_ybmonthbill")]
    public class YbmonthbillEntity : BaseEntity
    {
        /// <summary>
        /// decimal(10,0) keeps no fraction digits. An amount such as 12.50 loses its fractional
        /// part when saved, so exact cent values cannot round-trip through these columns.
        /// </summary>
        [Column(DbType = "decimal(10,0)")]
        public decimal? CalendarYearAccount { get; set; }
        [Column(DbType = "decimal(10,0)")]
        public decimal? CivilSubsidy { get; set; }
        [Column(DbType = "decimal(10,0)")]
        public decimal? CurrentAccount { get; set; }
        [Column(DbType = "decimal(26,4)")]
        public decimal? GRMoney { get; set; }
        [Column(DbType = "decimal(10,0)")]
        public decimal? PoolingFund { get; set; }
        /// <summary>
        /// 销售单号
        /// </summary>
        [Column(DbType = "varchar(36)", IsPrimary = true)]
        public string SaleNo { get; set; } = string.Empty;
        /// <summary>
        /// Nullable datetime, so a sale without a recorded time stays NULL.
        /// </summary>
        [Column(DbType = "datetime")]
        public DateTime? SaleTime { get; set; }
        /// <summary>
        /// Also decimal(10,0), so cash totals are stored without fraction digits.
        /// </summary>
        [Column(DbType = "decimal(10,0)")]
        public decimal? TotalCashAmt { get; set; }
        [Column(DbType = "varchar(50)")]
        public string MedicalInstitutionID { get; set; } = string.Empty;
        /// <summary>
        /// decimal(26,4) keeps up to four fraction digits, unlike the (10,0) amount columns.
        /// </summary>
        [Column(DbType = "decimal(26,4)")]
        public decimal? YBMoney { get; set; }
        /// <summary>
        /// The category code and its display name are stored side by side; the name allows up to
        /// 225 characters.
        /// </summary>
        [Column(DbType = "varchar(50)")]
        public string PersonCategory { get; set; } = string.Empty;
        [Column(DbType = "varchar(225)")]
        public string PersonCategoryName { get; set; } = string.Empty;
        [Column(DbType = "varchar(50)")]
        public string SsNumber { get; set; } = string.Empty;

    }
}
