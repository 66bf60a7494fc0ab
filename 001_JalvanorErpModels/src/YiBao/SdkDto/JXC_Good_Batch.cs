/*
 * Models drug batch records. JXC_Good_BatchBase holds the batch number, dates, stock counts and
 * status, and JXC_Good_Batch and JXC_Good_BatchPrize both extend it: the first adds an ID, prices,
 * costs and timestamps, the second a gift name and quantity. All properties read and write their
 * own fields without checks, so the DateTime and Ex string forms of each date are kept separately
 * and never synchronised.
 */
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary>药品批次，用于上传药品入库或扫描批次使用</summary>
    public class JXC_Good_Batch : JXC_Good_BatchBase
    {
        /// <summary>ID</summary>
        public int ID { get => _id; set => _id = value; }
        /// <summary>
        /// GoodStdCode here is separate from GoodCode in the base class, and neither is filled from
        /// the other.
        /// </summary>
        public string GoodStdCode { get => _goodstdcode; set => _goodstdcode = value; }
        public decimal NewPurcPrice { get => _newpurcprice; set => _newpurcprice = value; }
        public decimal NewRetailsPurcPrice { get => _newretailspurcprice; set => _newretailspurcprice = value; }
        public DateTime FirstCreateTime { get => _firstcreatetime; set => _firstcreatetime = value; }
        public DateTime LastMdfTime { get => _lastmdftime; set => _lastmdftime = value; }
        /// <summary>
        /// IsRetailUnit is a plain flag. Nothing switches between StkQty and RetailsStkQty
        /// according to it, so callers choose which count to read.
        /// </summary>
        public bool IsRetailUnit { get => _isretailunit; set => _isretailunit = value; }
        /// <summary>
        /// Cost and RetailCost are stored, not derived from NewPurcPrice or NewRetailsPurcPrice.
        /// </summary>
        public decimal Cost { get => _cost; set => _cost = value; }
        public decimal RetailCost { get => _retailcost; set => _retailcost = value; }

        private int _id;
        private string _goodstdcode;
        private decimal _newpurcprice;
        private decimal _newretailspurcprice;
        private DateTime _firstcreatetime;
        private DateTime _lastmdftime;
        private bool _isretailunit;
        private decimal _cost;
        private decimal _retailcost;
    }

    /// <summary>药品赠品</summary>
    public class JXC_Good_BatchPrize : JXC_Good_BatchBase
    {
        /// <summary>药品名称</summary>
        public string GoodName { get => _goodname; set => _goodname = value; }

        /// <summary>赠品数量</summary>
        public int PrizeQty { get => _prizeQty; set => _prizeQty = value; }

        private string _goodname;
        private int _prizeQty;
    }

    /// <summary>药品批次，用于上传药品入库或扫描批次使用</summary>
    public class JXC_Good_BatchBase
    {
        /// <summary>药品编码</summary>
        public string GoodCode { get => _goodcode; set => _goodcode = value; }

        /// <summary>生产日期Date格式</summary>
        public DateTime? MftDate { get => _mftdate; set => _mftdate = value; }

        /// <summary>有效期至Date格式</summary>
        public DateTime? UsefulDate { get => _usefuldate; set => _usefuldate = value; }

        /// <summary>生产日期YYYYMMD带小数</summary>
        public string MftDateEx { get => _mftdateex; set => _mftdateex = value; }

        /// <summary>有效期至YYYYMMDD带小数</summary>
        public string UsefulDateEx { get => _usefuldateex; set => _usefuldateex = value; }

        /// <summary>
        /// Both accuracy values start null here, whereas JXC_Good_BaseInfo starts MftDateAccuracy
        /// at 0, so copying between the two must handle null.
        /// </summary>
        public int? MftDateAccuracy { get => _mftdateaccuracy; set => _mftdateaccuracy = value; }
        public int? ValidPeriodAccuracy { get => _validperiodaccuracy; set => _validperiodaccuracy = value; }

        /// <summary>批号</summary>
        public string BatchNo { get => _batchno; set => _batchno = value; }

        /// <summary>在库数量</summary>
        public int StkQty { get => _stkqty; set => _stkqty = value; }

        /// <summary>零售在库数量</summary>
        public int RetailsStkQty { get => _retailsstkqty; set => _retailsstkqty = value; }

        /// <summary>启用/禁用</summary>
        public bool Status { get => _status; set => _status = value; }
        /// <summary>
        /// These five DateTime properties are non-nullable and read DateTime.MinValue until
        /// assigned. MftDate and UsefulDate, by contrast, read null.
        /// </summary>
        public DateTime CommonMTDate { get => _commonmtdate; set => _commonmtdate = value; }
        public DateTime MajorMTDate { get => _majormtdate; set => _majormtdate = value; }
        public DateTime UsefulMTDate { get => _usefulmtdate; set => _usefulmtdate = value; }
        public DateTime LatelyBuyTime { get => _latelyBuyTime; set => _latelyBuyTime = value; }
        public DateTime LatelySaleTime { get => _latelySaleTime; set => _latelySaleTime = value; }

        private string _goodcode;
        private DateTime? _mftdate;
        private DateTime? _usefuldate;
        private string _mftdateex;
        private string _usefuldateex;
        private int? _mftdateaccuracy;
        private int? _validperiodaccuracy;
        private string _batchno;
        /// <summary>
        /// The explicit 0 matches the int default, so a new batch starts with both stock counts at
        /// zero. No check keeps them from going negative.
        /// </summary>
        private int _stkqty = 0;
        private int _retailsstkqty = 0;
        private bool _status;
        private DateTime _commonmtdate;
        private DateTime _majormtdate;
        private DateTime _usefulmtdate;
        private DateTime _latelyBuyTime;
        private DateTime _latelySaleTime;
    }
}
