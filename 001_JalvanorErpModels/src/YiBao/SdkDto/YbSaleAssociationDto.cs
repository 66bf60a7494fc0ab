/*
 * Links a sale number to a settlement number and amounts, with the operator and time of both the
 * sale settlement and any return. FreeSql maps it to the YbSaleAssociationDto table by name.
 * DisableSyncStructure stops FreeSql from syncing that table's structure from this class, so a
 * property added here gets no column created for it. Each property reads and writes its own
 * private field without checks.
 */
using FreeSql.DataAnnotations;
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>
    /// 销售单与医保结算单关联表
    /// </summary>
    [Table(Name = "YbSaleAssociationDto", DisableSyncStructure = true)]
    public class YbSaleAssociationDto
    {
        #region Model

        // ReSharper disable once InconsistentNaming
        private string _id = System.Guid.NewGuid().ToString();

        private string _saleno;

        private string _jsnumber;

        /// <summary>
        /// JSAmt and YBJSAmt are stored separately; nothing derives one from the other or from the
        /// sale.
        /// </summary>
        private decimal _jsamt;

        private decimal _ybjsamt;

        /// <summary>
        /// Defaults to false, so a row built without setting IsSuccess reads as not successful.
        /// </summary>
        private bool _issuccess;

        private string _rtninno;

        private string _rtninnumber;

        /// <summary>
        /// Non-nullable, so a sale with no return keeps DateTime.MinValue here rather than null,
        /// and return checks cannot test for null.
        /// </summary>
        private DateTime _rtnintime;

        /// <summary>
        /// Both operator ids default to 0 when unset, for the sale operator and the return operator
        /// alike.
        /// </summary>
        private int _saleoperid;

        private string _saleopername;

        private DateTime _saletime;

        private int _rtninoperid;

        private string _rtninopername;

        // ReSharper disable once InconsistentNaming
        private string _remark;

        /// <summary>
        /// Starts as a new GUID string on each instance, so an unsaved row already carries a key.
        /// Assigning ID replaces it, for example when a row read back from the table is
        /// materialised.
        /// </summary>
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// 销售单号
        /// </summary>
        public string SaleNo
        {
            get => _saleno;
            set => _saleno = value;
        }

        /// <summary>
        /// 结算单号
        /// </summary>
        public string JSNumber
        {
            get => _jsnumber;
            set => _jsnumber = value;
        }

        /// <summary>
        /// 结算金额
        /// </summary>
        public decimal JSAmt
        {
            get => _jsamt;
            set => _jsamt = value;
        }

        /// <summary>
        /// 医保结算金额
        /// </summary>
        public decimal YBJSAmt
        {
            get => _ybjsamt;
            set => _ybjsamt = value;
        }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess
        {
            get => _issuccess;
            set => _issuccess = value;
        }

        /// <summary>
        /// 退货业务号
        /// </summary>
        public string RtnInNo
        {
            get => _rtninno;
            set => _rtninno = value;
        }

        /// <summary>
        /// 退货结算单号
        /// </summary>
        public string RtnInNumber
        {
            get => _rtninnumber;
            set => _rtninnumber = value;
        }

        /// <summary>
        /// 退货时间
        /// </summary>
        public DateTime RtnInTime
        {
            get => _rtnintime;
            set => _rtnintime = value;
        }

        /// <summary>
        /// 结算操作员ID
        /// </summary>
        public int SaleOperID
        {
            get => _saleoperid;
            set => _saleoperid = value;
        }

        /// <summary>
        /// 结算操作员姓名
        /// </summary>
        public string SaleOperName
        {
            get => _saleopername;
            set => _saleopername = value;
        }

        /// <summary>
        /// 结算时间
        /// </summary>
        public DateTime SaleTime
        {
            get => _saletime;
            set => _saletime = value;
        }

        /// <summary>
        /// 退货操作员ID
        /// </summary>
        public int RtnInOperID
        {
            get => _rtninoperid;
            set => _rtninoperid = value;
        }

        /// <summary>
        /// 退货操作员姓名
        /// </summary>
        public string RtnInOperName
        {
            get => _rtninopername;
            set => _rtninopername = value;
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get => _remark;
            set => _remark = value;
        }

        #endregion Model
    }
}
