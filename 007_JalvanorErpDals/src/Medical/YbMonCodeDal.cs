/*
 * Queries drug traceability-code records and keeps a ledger of reports sent to the insurance side.
 * When a declaration is made, one report row is inserted per batch. The rows are listed with their
 * goods name for the withdrawal screen and deleted by ID once withdrawn.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.YiBao;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 医保追溯码相关 DAL
    /// </summary>
    public class YbMonCodeDal
    {
        /// <summary>按追溯码查该码上报过的所有药品记录</summary>
        public List<TradeMoncodeEntity> ListByMonCode(string monCode)
        {
            // A null or empty code returns an empty list without querying.
            if (string.IsNullOrEmpty(monCode))
            {
                return new List<TradeMoncodeEntity>();
            }
            return OrmDb.Instance.Fsql.Select<TradeMoncodeEntity>()
                .Where(x => x.MonCode == monCode)
                .ToList();
        }

        /// <summary>上报底账记录（关联药品名），供「追溯撤回」界面展示</summary>
        public List<WithdrawRow> ListWithdrawables()
        {
            // The left join keeps report rows whose goods code has no match in the goods table,
            // and their GoodName becomes an empty string. Every null column is mapped to empty
            // text.
            return OrmDb.Instance.Fsql.Select<YbMoncodeReportEntity, GoodsBaseinfoEntity>()
                .LeftJoin((r, g) => r.GoodCode == g.GoodCode)
                .ToList((r, g) => new WithdrawRow
                    {
                        Id = r.Id ?? "",
                        TracAppyEvtId = r.trac_appy_evt_id ?? "",
                        MedListCodg = r.med_list_codg ?? "",
                        GoodCode = r.GoodCode ?? "",
                        GoodName = g.GoodName ?? "",
                        BatchNo = r.BatchNo ?? "",
                        BegnTime = r.begntime ?? "",
                        EndTime = r.endtime ?? "",
                        ReportTime = r.ReportTime ?? ""
                    });
        }

        /// <summary>记一次申报（S3801）的上报底账，每批次一行</summary>
        public int InsertReports(List<YbMoncodeReportEntity> rows)
        {
            return OrmDb.Instance.Fsql.Insert(rows).ExecuteAffrows();
        }

        /// <summary>删去已撤回（S3802）的上报底账</summary>
        public int DeleteReports(List<string> ids)
        {
            // Deletes the rows whose Id appears in the list and returns the number removed.
            return OrmDb.Instance.Fsql.Delete<YbMoncodeReportEntity>()
                .Where(x => ids.Contains(x.Id))
                .ExecuteAffrows();
        }

        /// <summary>「追溯撤回」界面显示的上报记录（含药品名称）</summary>
        public class WithdrawRow
        {
            /// <summary>
            /// The properties default to empty strings, so a row built outside the query never
            /// holds null.
            /// </summary>
            public string Id { get; set; } = "";
            public string TracAppyEvtId { get; set; } = "";
            public string MedListCodg { get; set; } = "";
            public string GoodCode { get; set; } = "";
            public string GoodName { get; set; } = "";
            public string BatchNo { get; set; } = "";
            public string BegnTime { get; set; } = "";
            public string EndTime { get; set; } = "";
            public string ReportTime { get; set; } = "";
        }
    }
}
