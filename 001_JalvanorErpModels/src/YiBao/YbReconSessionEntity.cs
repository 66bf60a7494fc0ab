/*
 * Maps one reconciliation run to qwx_trd_yb_recon_session. Each run stores its batch number, date
 * range, clearing and insurance type codes with their names, and two parallel sets of totals:
 * count, medical fee, fund, account and cash. Local totals can be compared field by field with the
 * Center totals. The statement result, its description and a proofed count are stored with the
 * run.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Entites.Base;
using Newtonsoft.Json;
using System;

namespace Jalvanor.Erp.Models.YiBao
{
    /// <summary>
    /// 医保对账主表(trd_yb_recon_session) v3 新增
    /// 每次"拉取+对账"产生一行，记录批次汇总统计 + 本地/中心侧金额快照
    /// 配套: qwx_trd_ybliquidationapply(1:N)、qwx_trd_ybbilllog(1:N)
    /// </summary>
    [Table(Name = "qwx_trd_yb_recon_session")]
    public class YbReconSessionEntity : BaseEntity
    {
        /// <summary>
        /// The batch number is limited to 32 characters.
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        public string ReconBatchNo { get; set; }              // v3.1 新增批次号

        /// <summary>
        /// Non-nullable DateTime on a nullable column: an unset date is saved as DateTime.MinValue,
        /// not NULL.
        /// </summary>
        [Column(IsNullable = true)] public DateTime BegnDate { get; set; }
        [Column(IsNullable = true)] public DateTime EndDate { get; set; }

        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ClrType { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ClrTypeName { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string Insutype { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string InsutypeName { get; set; }
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string SetlOptins { get; set; }

        // ── 本地侧统计 ──
        [Column(IsNullable = true)] public int LocalCnt { get; set; }
        /// <summary>
        /// Local amounts are decimal(18,2), unlike the text amounts in YbBillLogEntity. Filling
        /// them means parsing those strings and summing them.
        /// </summary>
        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        public decimal LocalMedfee { get; set; }
        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        public decimal LocalFund { get; set; }
        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        public decimal LocalAcct { get; set; }
        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        public decimal LocalCash { get; set; }

        // ── 医保中心统计(api6402.Summary) ──
        [Column(IsNullable = true)] public int CenterCnt { get; set; }
        /// <summary>
        /// These mirror the Local fields one for one, so a difference such as LocalFund 120.00
        /// against CenterFund 118.50 shows a 1.50 gap.
        /// </summary>
        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        public decimal CenterMedfee { get; set; }
        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        public decimal CenterFund { get; set; }
        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        public decimal CenterAcct { get; set; }
        [Column(DbType = "decimal(18,2)", IsNullable = true)]
        public decimal CenterCash { get; set; }

        /// <summary>
        /// The statement result code (64 characters) and its description (500 characters) are plain
        /// text.
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string StmtRslt { get; set; }
        [Column(DbType = "varchar(500)", IsNullable = true)]
        public string StmtRsltDscr { get; set; }

        /// <summary>
        /// A plain int, so it is saved as 0 when never set.
        /// </summary>
        [Column(IsNullable = true)] public int ProofedCount { get; set; }
    }
}
