/*
 * Maps each settlement log row to table qwx_trd_ybbilllog through FreeSql attributes. A row holds
 * a sale number, a settlement serial, the full response JSON (required) and an optional
 * person-info JSON. Selected settlement values are also copied into their own columns. Almost
 * every amount, time and ID is stored as text, so filtering, sorting or summing them means parsing
 * strings. The computed MedicalRecordNumber is read from setl_id and has no column of its own.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 医保账单日志实体
    /// </summary>
    [Table(Name = "qwx_trd_ybbilllog")]
    public class YbBillLogEntity : Entites.Base.BaseEntity
    {
        /// <summary>
        /// 销售单号(主键)
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = false)]
        public string SaleNo { get; set; }

        /// <summary>
        /// 医保账单流水号
        /// </summary>
        [Column(DbType = "varchar(50)", IsNullable = false)]
        public string SettlementNumber { get; set; }

        /// <summary>
        /// 完整的医保返回JSON
        /// </summary>
        [Column(DbType = "text", IsNullable = false)]
        public string Response { get; set; }

        /// <summary>
        /// 人员信息返回数据
        /// </summary>
        [Column(DbType = "text", IsNullable = true)]
        public string PsnInfo_Response { get; set; }

        /// <summary>
        /// Settlement time is plain varchar, with no date type enforced. Range filters and ordering
        /// on this column compare strings, not instants.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string setl_time { get; set; }
        /// <summary>
        /// MedicalRecordNumber returns this value directly, so changing how setl_id is filled also
        /// changes that property.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string setl_id { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string mdtrt_id { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string psn_no { get; set; }
        /// <summary>
        /// Amount columns are varchar(64) text. Totals need each value parsed to decimal, with null
        /// or empty treated explicitly; otherwise parsing throws or gives a wrong sum.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string medfee_sumamt { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string fund_pay_sumamt { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string acct_pay { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string cash_payamt { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string medins_setl_id { get; set; }
        /// <summary>
        /// Nullable int, so a missing flag stays NULL and is not stored as 0.
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        public int? refd_setl_flag { get; set; }
        /// <summary>
        /// A bool? mapped to tinyint(1): NULL, false and true are three distinct stored states.
        /// </summary>
        [Column(DbType = "tinyint(1)", IsNullable = true)]
        public bool? is_acct_mulaid { get; set; }
        /// <summary>
        /// A nullable int, so NULL stays distinct from 0. The file defines no allowed values, and
        /// any int fits.
        /// </summary>
        [Column(DbType = "int", IsNullable = true)]
        public int? YbProofState { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string insutype { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string clr_type { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string stmt_rslt { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string remark { get; set; }
        /// <summary>
        /// memo allows up to 500 characters, while remark allows only 64. Longer text must go in
        /// memo.
        /// </summary>
        [Column(DbType = "varchar(500)", IsNullable = true)]
        public string memo { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string clr_optins { get; set; }
        /// <summary>
        /// This column is varchar(10), but the same field is varchar(32) in YbChongZhengEntity and
        /// YbChongzhengLogEntity. Values copied from those tables must fit the narrower width here.
        /// </summary>
        [Column(DbType = "varchar(10)", IsNullable = true)]
        public string insuplc_admdvs { get; set; }
        [Column(DbType = "varchar(60)", IsNullable = true)]
        public string dise_codg { get; set; }
        /// <summary>
        /// The disease name allows 600 characters, far wider than its code column (60).
        /// </summary>
        [Column(DbType = "varchar(600)", IsNullable = true)]
        public string dise_name { get; set; }
        [Column(DbType = "varchar(20)", IsNullable = true)]
        public string med_type { get; set; }
        [Column(DbType = "varchar(10)", IsNullable = true)]
        public string psn_type { get; set; }
        [Column(DbType = "varchar(60)", IsNullable = true)]
        public string psn_name { get; set; }
        /// <summary>
        /// cert_no is varchar(20) here but 32 in the reversal entities. Copying between them needs
        /// the shorter limit.
        /// </summary>
        [Column(DbType = "varchar(20)", IsNullable = true)]
        public string cert_no { get; set; }
        /// <summary>
        /// From here to prebalc the amount columns shrink to varchar(32), half the width of the
        /// earlier amount columns. Text values copied across must stay within 32 characters.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string pool_prop_selfpay { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string cvlserv_pay { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string hifes_pay { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string hifmi_pay { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string hifob_pay { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string maf_pay { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string oth_pay { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string psn_part_amt { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string psn_cash_pay { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string balc { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string acct_mulaid_pay { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string hifdm_pay { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string clr_way { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string prebalc { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string mdtrt_cert_type { get; set; }
        [Column(DbType = "varchar(128)", IsNullable = true)]
        public string secrekey { get; set; }
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string hifp_pay { get; set; }
        /// <summary>
        /// These two amounts return to varchar(64), matching the first group of amount columns.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string wltpay_amt { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string hosp_part_amt { get; set; }
        /// <summary>
        /// 中心结算ID（setl_id），按它把本地刷卡记录与中心结算记录对应；不另存列。
        /// </summary>
        [Column(IsIgnore = true)]
        public string MedicalRecordNumber => setl_id;
    }
}
