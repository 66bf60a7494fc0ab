/*
 * Stores one reconciliation row per settlement number, made of an expense type, an individual
 * code, the settlement time, total and individual amounts, and an operator name. FreeSql maps it
 * to a table of its own name with structure sync disabled. ID starts as a new GUID on each
 * instance.
 */
using FreeSql.DataAnnotations;
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 医保对账
    /// </summary>
    [Table(Name = "YbSaleReconciliationDto", DisableSyncStructure = true)]
    public class YbSaleReconciliationDto
    {
        #region Model
        private string _id = System.Guid.NewGuid().ToString();
        private string _jsnumber;
        private string _expensetype;
        private string _individualcode;
        /// <summary>
        /// Reads DateTime.MinValue until set, because there is no nullable form for a missing time.
        /// </summary>
        private DateTime _jstime;
        private decimal _totalamt;
        /// <summary>
        /// Stored separately from _totalamt, and no rule here keeps it at or below the total.
        /// </summary>
        private decimal _individualtotalamt;
        private string _opername;
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string JSNumber
        {
            get { return _jsnumber; }
            set { _jsnumber = value; }
        }
        public string ExpenseType
        {
            get { return _expensetype; }
            set { _expensetype = value; }
        }
        public string IndividualCode
        {
            get { return _individualcode; }
            set { _individualcode = value; }
        }
        public DateTime JSTime
        {
            get { return _jstime; }
            set { _jstime = value; }
        }
        public decimal TotalAmt
        {
            get { return _totalamt; }
            set { _totalamt = value; }
        }
        public decimal IndividualTotalAmt
        {
            get { return _individualtotalamt; }
            set { _individualtotalamt = value; }
        }
        public string OperName
        {
            get { return _opername; }
            set { _opername = value; }
        }
        #endregion Model
    }
}
