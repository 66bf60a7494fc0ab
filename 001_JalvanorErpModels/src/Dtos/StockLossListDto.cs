/*
 * Carries one stock-loss adjustment row for display: its order, audit and goods fields plus two
 * nullable adjustment quantities. FreeSql is told not to sync a table for it.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;
using System;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class StockLossListDto : BaseDto
    {
        public string OrderNo { get; set; } = String.Empty;
        public string Trdype { get; set; } = String.Empty;
        public AuditStatus AuditStatus { get; set; }
        public DateTime? AdjTime { get; set; }
        public DateTime? AuditTime { get; set; }
        public string AuditorId { get; set; } = String.Empty;
        public string AuditRemark { get; set; } = String.Empty;
        public string GoodCode { get; set; } = String.Empty;
        public string BatchNo { get; set; } = String.Empty;
        public string GoodStdCode { get; set; } = String.Empty;
        public string GoodName { get; set; } = String.Empty;
        public string Spec { get; set; } = String.Empty;
        public string Factory { get; set; } = String.Empty;
        public string PackageSpec { get; set; } = String.Empty;
        public string Unit { get; set; } = String.Empty;
        public string ChaiLingUnit { get; set; } = String.Empty;
        public int? AllStcAdjQty { get; set; }
        public int? ChaiLingStcAdjQty { get; set; }

        /// <summary>
        /// True when AllStcAdjQty holds a nonzero value. Null is treated as 0, so null or 0 gives
        /// false, while -5 gives true because only zero is excluded.
        /// </summary>
        public bool HasNormal => (AllStcAdjQty ?? 0) != 0;
        /// <summary>
        /// Same test applied to ChaiLingStcAdjQty, independent of HasNormal, so a row can report
        /// both flags true or both false.
        /// </summary>
        public bool HasChaiLing => (ChaiLingStcAdjQty ?? 0) != 0;


    }
}
