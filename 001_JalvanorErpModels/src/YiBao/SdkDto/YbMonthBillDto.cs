/*
 * Holds a monthly outpatient bill row made of a sale number and time, SsNumber, an institution id,
 * a category code and name, and seven decimal amounts. Each public property only reads or writes
 * its own private field, so nothing is derived, checked or rounded. A total such as TotalCashAmt
 * is whatever the filler assigned, not a sum of the other amounts. The class carries no FreeSql
 * Table attribute.
 */
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 医保月账单(门诊)
    /// </summary>
    public class YbMonthBillDto
    {
        #region Model
        private string _saleno;
        /// <summary>
        /// Defaults to DateTime.MinValue when a row is built without a sale time, so the type alone
        /// does not show whether a real time was ever set.
        /// </summary>
        private DateTime _saletime;
        /// <summary>
        /// Amount fields start at 0m, and decimal keeps a value such as 12.35 exact; no rounding is
        /// applied here.
        /// </summary>
        private decimal _ybmoney;
        private decimal _grmoney;
        /// <summary>
        /// Kept as a string, so leading zeros or letters in the number survive as given.
        /// </summary>
        private string _ssnumber;
        private string _medicalinstitutionID;
        private string _personcategory;
        /// <summary>
        /// PersonCategory and PersonCategoryName are set independently, and nothing maps one to the
        /// other.
        /// </summary>
        private string _personcategoryname;
        private decimal _currentaccount;
        private decimal _calendaryearaccount;
        private decimal _poolingfund;
        private decimal _civilsubsidy;
        private decimal _totalcashamt;

        /// <summary>
        /// SaleNo
        /// </summary>
        public string SaleNo
        {
            set { _saleno = value; }
            get { return _saleno; }
        }

        /// <summary>
        /// SaleTime
        /// </summary>
        public DateTime SaleTime
        {
            set { _saletime = value; }
            get { return _saletime; }
        }

        /// <summary>
        /// YBMoney
        /// </summary>
        public decimal YBMoney
        {
            set { _ybmoney = value; }
            get { return _ybmoney; }
        }

        /// <summary>
        /// GRMoney
        /// </summary>
        public decimal GRMoney
        {
            set { _grmoney = value; }
            get { return _grmoney; }
        }

        /// <summary>
        /// SsNumber
        /// </summary>
        public string SsNumber
        {
            // Returns exactly what was set, including null for a bill that was given no number.
            set { _ssnumber = value; }
            get { return _ssnumber; }
        }

        /// <summary>
        /// MedicalInstitutionID
        /// </summary>
        public string MedicalInstitutionID
        {
            set { _medicalinstitutionID = value; }
            get { return _medicalinstitutionID; }
        }

        /// <summary>
        /// PersonCategory
        /// </summary>
        public string PersonCategory
        {
            set { _personcategory = value; }
            get { return _personcategory; }
        }

        /// <summary>
        /// PersonCategoryName
        /// </summary>
        public string PersonCategoryName
        {
            set { _personcategoryname = value; }
            get { return _personcategoryname; }
        }

        /// <summary>
        /// CurrentAccount
        /// </summary>
        public decimal CurrentAccount
        {
            set { _currentaccount = value; }
            get { return _currentaccount; }
        }

        /// <summary>
        /// CalendarYearAccount
        /// </summary>
        public decimal CalendarYearAccount
        {
            set { _calendaryearaccount = value; }
            get { return _calendaryearaccount; }
        }

        /// <summary>
        /// PoolingFund
        /// </summary>
        public decimal PoolingFund
        {
            set { _poolingfund = value; }
            get { return _poolingfund; }
        }

        /// <summary>
        /// CivilSubsidy
        /// </summary>
        public decimal CivilSubsidy
        {
            set { _civilsubsidy = value; }
            get { return _civilsubsidy; }
        }

        /// <summary>
        /// TotalCashAmt
        /// </summary>
        public decimal TotalCashAmt
        {
            set { _totalcashamt = value; }
            get { return _totalcashamt; }
        }
        #endregion Model
    }
}
