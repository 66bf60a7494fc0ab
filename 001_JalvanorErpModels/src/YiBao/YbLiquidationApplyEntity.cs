/*
 * Maps one settlement clearing application per row to qwx_trd_ybliquidationapply. The period
 * columns are text. The amounts are non-nullable decimal(16,2), and the application and undo times
 * are nullable datetimes. clr_appy_evt_id is also carried by each YbLiquidationApplyMxEntity row,
 * so detail rows can be matched to this row by that value.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Newtonsoft.Json;
using System;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 医保清算申请表 (表:trd_ybliquidationapply)
    /// </summary>
    [Table(Name = "qwx_trd_ybliquidationapply")]
    public class YbLiquidationApplyEntity : BaseEntity
    {
        /// <summary>
        /// Declared not primary and nullable, so ID by itself cannot be relied on to identify a
        /// row.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true, IsPrimary = false)]
        public string ID { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string clr_type { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string clr_type_name { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string clr_way { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string clr_type_lv2 { get; set; }

        /// <summary>
        /// Period boundaries are varchar, unlike applytime, so date range checks on them compare
        /// text.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string begndate { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string enddate { get; set; }

        /// <summary>
        /// setlym is limited to 12 characters.
        /// </summary>
        [Column(DbType = "varchar(12)", IsNullable = true)]
        public string setlym { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string psntime { get; set; }

        /// <summary>
        /// The columns are nullable, but the C# properties are plain decimal. A new entity left
        /// unset is written as 0.00, never NULL, so a zero cannot be told apart from a missing
        /// value.
        /// </summary>
        [Column(DbType = "decimal(16,2)", IsNullable = true)]
        public decimal medfee_sumamt { get; set; }

        [Column(DbType = "decimal(16,2)", IsNullable = true)]
        public decimal med_sumfee { get; set; }

        [Column(DbType = "decimal(16,2)", IsNullable = true)]
        public decimal fund_appy_sum { get; set; }

        [Column(DbType = "decimal(16,2)", IsNullable = true)]
        public decimal cash_payamt { get; set; }

        [Column(DbType = "decimal(16,2)", IsNullable = true)]
        public decimal acct_pay { get; set; }

        [Column(DbType = "decimal(16,2)", IsNullable = true)]
        public decimal optins_pay_sumamt { get; set; }

        /// <summary>
        /// The same column exists in YbLiquidationApplyMxEntity, which links detail rows to this
        /// application.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string clr_appy_evt_id { get; set; }

        /// <summary>
        /// A plain bool, so an unset flag is saved as false (0), not NULL.
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        public bool is_undo { get; set; }

        /// <summary>
        /// Nullable DateTime, so NULL can mean "not yet applied" or "not undone" without a
        /// placeholder date.
        /// </summary>
        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? applytime { get; set; }

        [Column(DbType = "datetime", IsNullable = true)]
        public DateTime? undotime { get; set; }

        /// <summary>
        /// Also a plain bool, so it is saved as false unless set.
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        public bool is_YD { get; set; }
    }
}
