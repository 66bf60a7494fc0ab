/*
 * Holds one line of a purchase-return document: the item, its batch and dates, the quantity and
 * prices, and the check and report state, as a mutable data carrier. Every property is a plain
 * get/set over its own private field, with no validation and no derived values. Nothing here keeps
 * TotalAmt equal to Price times Quantity, or keeps the Ex string dates in step with their
 * DateTime? counterparts, so callers must fill these consistently. RtnNo, RtnTime, ClientID,
 * ClientName, ChkState and the Rpt fields use the same names as fields on JXC_Trd_RtnInMain, but
 * this class holds no link to a header object.
 */
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    public class JXC_Trd_RtnInList
    {
        /// <summary>
        /// A new GUID string is generated for each instance, so a freshly built line has a unique
        /// ID before any store assigns one; the setter can replace it, and null or duplicate values
        /// are not rejected.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();
        /// <summary>
        /// 退货单号
        /// </summary>
        private string _rtnno;
        public string ID { get => _id; set => _id = value; }
        public string RtnNo { get => _rtnno; set => _rtnno = value; }

        /// <summary>
        /// This is non-nullable with no initialiser, so an unset return time reads as
        /// DateTime.MinValue rather than null and cannot be told apart from a real value of that
        /// date.
        /// </summary>
        private DateTime _rtntime;
        public DateTime RtnTime { get => _rtntime; set => _rtntime = value; }

        /// <summary>
        /// 供应商ID
        /// </summary>
        private int? _clientid;
        /// <summary>
        /// Nullable, so a missing supplier stays null and is distinct from a supplier ID of 0.
        /// </summary>
        public int? ClientID { get => _clientid; set => _clientid = value; }

        /// <summary>
        /// 供应商
        /// </summary>
        private string _clientname;
        public string ClientName { get => _clientname; set => _clientname = value; }

        private string _goodcode;
        public string GoodCode { get => _goodcode; set => _goodcode = value; }

        /// <summary>
        /// 药品通用编号，药品标准编码
        /// </summary>
        private string _goodstdcode;
        public string GoodStdCode { get => _goodstdcode; set => _goodstdcode = value; }
        /// <summary>
        /// 药品类型：
        /// 0		药品
        /// 1		医疗器械
        /// 2		化妆品
        /// 3		保健品
        /// 4		食品
        /// 5		医用耗材
        /// 6		非医用耗材
        /// 7		礼品
        /// 8		小便签
        /// 9		其他
    /// </summary>
        private int _goodtype;
        /// <summary>
        /// This defaults to 0, which the code list above maps to the first category, so an unset
        /// type looks the same as an explicit 0.
        /// </summary>
        public int GoodType { get => _goodtype; set => _goodtype = value; }

        /// <summary>
        /// OTC/RX
        /// </summary>
        private string _drugname;

        /// <summary>
        /// OTC/RX
        /// </summary>
        public string DrugName { get => _drugname; set => _drugname = value; }


        /// <summary>
        /// 通用名
        /// </summary>
        private string _goodname;
        public string GoodName { get => _goodname; set => _goodname = value; }

        /// <summary>
        /// 厂家
        /// </summary>
        private string _factory;
        public string Factory { get => _factory; set => _factory = value; }

        /// <summary>
        /// 批号
        /// </summary>
        private string _batchno;
        public string BatchNo { get => _batchno; set => _batchno = value; }

        /// <summary>
        /// 生产日期
        /// </summary>
        private DateTime? _mftdate;
        /// <summary>
        /// MftDate and UsefulDate are nullable, and their Ex string forms sit alongside them as
        /// separate fields; setting one does not update the other, so callers that use both must
        /// write both.
        /// </summary>
        public DateTime? MftDate { get => _mftdate; set => _mftdate = value; }

        /// <summary>
        /// 有效期
        /// </summary>
        private DateTime? _usefuldate;
        public DateTime? UsefulDate { get => _usefuldate; set => _usefuldate = value; }

        /// <summary>
        /// 生产日期(关联 MftDate)
        /// </summary>
        private string _mftdateex;
        public string MftDateEx { get => _mftdateex; set => _mftdateex = value; }


        /// <summary>
        /// 有效期(关联 UsefulDate)
        /// </summary>
        private string _usefuldateex;
        public string UsefulDateEx { get => _usefuldateex; set => _usefuldateex = value; }

        /// <summary>
        /// 退货数量
        /// </summary>
        private int _quantity = 0;
        /// <summary>
        /// This starts at 0 and has no sign or range check, so negative or zero quantities pass
        /// through unchanged.
        /// </summary>
        public int Quantity { get => _quantity; set => _quantity = value; }

        /// <summary>
        /// 入账单位
        /// </summary>
        private string _unit;
        public string Unit { get => _unit; set => _unit = value; }

        /// <summary>
        /// 入库价
        /// </summary>
        private decimal _price = 0.00M;
        /// <summary>
        /// Initialised with 0.00M, a decimal that carries scale 2, so an untouched price formats as
        /// "0.00" rather than "0".
        /// </summary>
        public decimal   Price { get => _price; set => _price = value; }

        private bool _isretailunit = false;
        public bool IsRetailUnit { get => _isretailunit; set => _isretailunit = value; }

        /// <summary>
        /// 入库总额
        /// </summary>
        private decimal _totalamt = 0.00M;
        /// <summary>
        /// This value is stored, not computed: for example, Quantity 3 and Price 2.50 leave it at
        /// 0.00 until a caller sets 7.50 here.
        /// </summary>
        public decimal TotalAmt { get => _totalamt; set => _totalamt = value; }

        /// <summary>
        /// 退货原因
        /// </summary>
        private string _rtnrsn;
        public string RtnRsn { get => _rtnrsn; set => _rtnrsn = value; }

        private string _pretreatment;
        public string Pretreatment { get => _pretreatment; set => _pretreatment = value; }

        /// <summary>
        /// 检验结果
        /// </summary>
        private string _result;
        public string Result { get => _result; set => _result = value; }

        private string _qltycase;
        public string QltyCase { get => _qltycase; set => _qltycase = value; }

        private string _verifyrst;
        public string VerifyRst { get => _verifyrst; set => _verifyrst = value; }

        /// <summary>
        /// 是否监管码
        /// </summary>
        private bool _moncode;
        public bool MonCode { get => _moncode; set => _moncode = value; }

        private int _packlevel;
        /// <summary>
        /// PackLevel, PackRate, MinUnitCount, ConvertRate and RetailRate all default to 0 rather
        /// than to a neutral factor of 1, so a caller that multiplies or divides by them must set
        /// real values first.
        /// </summary>
        public int PackLevel { get => _packlevel; set => _packlevel = value; }

        private int _packrate;
        public int PackRate { get => _packrate; set => _packrate = value; }

        /// <summary>
        /// This defaults to false; like the other flags, it is only stored state and triggers
        /// nothing when it changes.
        /// </summary>
        private bool _chkstate = false;
        public bool ChkState { get => _chkstate; set => _chkstate = value; }

        private DateTime _firstchktime;
        
        /// <summary>
        /// FirstChkTime and AdjSubmitTime are non-nullable, so they hold DateTime.MinValue until
        /// they are assigned.
        /// </summary>
        public DateTime FirstChkTime { get => _firstchktime; set => _firstchktime = value; }

        private DateTime _adjsubmittime;
        public DateTime AdjSubmitTime { get => _adjsubmittime; set => _adjsubmittime = value; }

        private int _rptstatus;
        /// <summary>
        /// RptStatus and RptBeforeStatus are bare ints with no codes defined in this class, and
        /// both start at 0.
        /// </summary>
        public int RptStatus { get => _rptstatus; set => _rptstatus = value; }

        private string _rptfilename;
        public string RptFileName { get => _rptfilename; set => _rptfilename = value; }

        /// <summary>
        /// GBCODE HIS的全退挂接用
        /// </summary>
        private string _gbcode;
        public string GbCode { get => _gbcode; set => _gbcode = value; }

        /// <summary>
        /// 最小
        /// </summary>
        private string _minunit;
        public string MinUnit { get => _minunit; set => _minunit = value; }

        /// <summary>
        /// 小
        /// </summary>
        private int _minunitcount;
        public int MinUnitCount { get => _minunitcount; set => _minunitcount = value; }

        /// <summary>
        /// 入换
        /// </summary>
        private int _convertrate;
        public int ConvertRate { get => _convertrate; set => _convertrate = value; }

        private int _rptbeforestatus;
        public int RptBeforeStatus { get => _rptbeforestatus; set => _rptbeforestatus = value; }

        /// <summary>
        /// 包装规格
        /// </summary>
        private string _style;
        public string Style { get => _style; set => _style = value; }

        private int _retailrate;
        public int RetailRate { get => _retailrate; set => _retailrate = value; }

        /// <summary>
        /// 积分
        /// </summary>
        private decimal _integral;
        /// <summary>
        /// Integral, Cost and CommAmt default to 0M with scale 0, unlike Price and TotalAmt, so
        /// untouched values format as "0" instead of "0.00".
        /// </summary>
        public decimal Integral { get => _integral; set => _integral = value; }

        /// <summary>
        /// 进价
        /// </summary>
        private decimal _cost;
        public decimal Cost { get => _cost; set => _cost = value; }

        private string _doesType;
        public string DoesType { get => _doesType; set => _doesType = value; }

        private decimal _commamt;
        public decimal CommAmt { get => _commamt; set => _commamt = value; }

        private int _sellerid;
        public int SellerID { get => _sellerid; set => _sellerid = value; }

        private string _sellerName;
        public string SellerName { get => _sellerName; set => _sellerName = value; }

        /// <summary>
        /// 备注
        /// </summary>
        private string _holder;
        public string Holder { get => _holder; set => _holder = value; }
    }
}
