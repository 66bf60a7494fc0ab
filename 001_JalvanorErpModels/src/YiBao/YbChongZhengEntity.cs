/*
 * Maps one reversal record per row to table qwx_trd_ybchongzheng, inheriting BaseEntity. Every
 * column is nullable text: original message and interface identifiers, person identity, settlement
 * keys and amounts. The column names match YbChongzhengLogEntity, but that class has its own UUID
 * key and no base class. Widths also differ, so copying between the two must respect the narrower
 * side.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 医保重正对照表 (表:trd_ybchongzheng)
    /// </summary>
    [Table(Name = "qwx_trd_ybchongzheng")]
    public class YbChongZhengEntity : BaseEntity
    {
        [Column(DbType = "varchar(100)", IsNullable = true)]
        public string psn_no { get; set; }

        /// <summary>
        /// omsgid and oinfno are varchar(100) here, against 64 and 16 in the log entity. A value
        /// that fits here may not fit there.
        /// </summary>
        [Column(DbType = "varchar(100)", IsNullable = true)]
        public string omsgid { get; set; }

        [Column(DbType = "varchar(100)", IsNullable = true)]
        public string oinfno { get; set; }

        /// <summary>
        /// time and setl_time are plain strings, so any ordering on them is textual.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string time { get; set; }

        [Column(DbType = "varchar(100)", IsNullable = true)]
        public string psn_name { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string cert_no { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string setl_time { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string setl_id { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string mdtrt_id { get; set; }

        /// <summary>
        /// Amounts are varchar text, not decimal, so arithmetic requires parsing each value first.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string medfee_sumamt { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string fund_pay_sumamt { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string acct_pay { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string cash_payamt { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string psn_part_amt { get; set; }

        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string psn_cash_pay { get; set; }

        /// <summary>
        /// varchar(32) here but varchar(10) in YbBillLogEntity.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string insuplc_admdvs { get; set; }
    }
}
