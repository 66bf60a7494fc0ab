/*
 * Holds one line of a sale at batch level: the sale list ID, drug code, batch number, quantity, a
 * retail flag and optional dates, all stored as given with no checks.
 */
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>销售批次</summary>
    public class JXC_S_SaleBatch
    {
        /// <summary>销售单号</summary>
        public string ListID { get => _listid; set => _listid = value; }

        /// <summary>药品本位码</summary>
        public string GoodCode { get => _goodcode; set => _goodcode = value; }

        /// <summary>批次号</summary>
        public string BatchNo { get => _batchno; set => _batchno = value; }

        /// <summary>数量</summary>
        public int Quantity { get => _quantity; set => _quantity = value; }

        /// <summary>是否零售</summary>
        public bool IsRetail { get => _isretail; set => _isretail = value; }

        /// <summary>
        /// MftDate and UsefulDate are nullable, so a line without batch dates reads null rather
        /// than DateTime.MinValue.
        /// </summary>
        public DateTime? MftDate { get => _mftDate; set => _mftDate = value; }
        public DateTime? UsefulDate { get => _usefulDate; set => _usefulDate = value; }

        private string _listid;
        private string _goodcode;
        private string _batchno;
        private int _quantity;
        private bool _isretail;
        private DateTime? _mftDate;
        private DateTime? _usefulDate;
    }
}
