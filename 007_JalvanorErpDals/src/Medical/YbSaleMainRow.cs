/*
 * Holds one row of the merged sale and return list built by ListSaleMain. Return rows carry
 * negated DueAmt, SBPayAmt and PerPayAmt, so summing rows nets returns against sales. String
 * members default to empty.
 */
using System;

namespace Jalvanor.Erp.Dals.Medical
{
    /// <summary>
    /// 医保销售 / 退货合并列表行（退货行金额取负）。
    /// </summary>
    public class YbSaleMainRow
    {
        public DateTime TrdTime { get; set; }

        /// <summary>1=销售，0=退货</summary>
        public int DealType { get; set; }

        public decimal DueAmt { get; set; }

        public decimal SBPayAmt { get; set; }

        public decimal PerPayAmt { get; set; }

        public int PayType { get; set; }

        public string SaleNo { get; set; } = string.Empty;

        public string PersonalCode { get; set; } = string.Empty;

        public string InsuType { get; set; } = string.Empty;

        public string OperName { get; set; } = string.Empty;

        public string HospitalNumber { get; set; } = string.Empty;

        public string SettlementNumber { get; set; } = string.Empty;
    }
}
