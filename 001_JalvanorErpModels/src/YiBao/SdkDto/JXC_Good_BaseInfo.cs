/*
 * Carries drug master data as plain property bags: JXC_Good_BaseInfo layers stock, pricing,
 * promotion, registration and insurance fields over Models.Dtos.GoodsBaseinfoDto, and
 * JXC_Good_DrugInfo is a standalone registration record of strings plus an IsCheck flag. Every
 * property reads and writes one private field with no validation, conversion or cross-field logic,
 * so related values such as prices, quantities and rates stay consistent only if callers set them
 * so. JXC_Good_BaseInfo is marked Obsolete, so each use draws a compiler warning. Its FreeSql
 * Table attribute sets DisableSyncStructure, which keeps FreeSql CodeFirst from creating or
 * altering a table for it.
 */
using FreeSql.DataAnnotations;
using Newtonsoft.Json;
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{
    /// <summary> 药品基础信息：医保 SDK 通讯用 DTO </summary>
    [Obsolete]
    [Serializable]
    [Table(DisableSyncStructure = true)]
    public class JXC_Good_BaseInfo : Models.Dtos.GoodsBaseinfoDto
    {
        /// <summary>
        /// GoodStdCode is a free string. JXC_Good_Batch declares a property of the same name, but
        /// neither class copies the value to the other, so code that builds batches from this
        /// record must carry it across itself.
        /// </summary>
        public string GoodStdCode { get => _goodstdcode; set => _goodstdcode = value; }

        /// <summary>
        /// BType and MiType are stored as given. No list of allowed codes is checked, so null,
        /// empty or unknown values pass straight through.
        /// </summary>
        public string BType { get => _btype; set => _btype = value; }
        public string MiType { get => _mitype; set => _mitype = value; }

        /// <summary>
        /// SubType, DoesType, Style and BaseStyle are likewise unchecked strings. UseMonth is a
        /// plain int that reads 0 until something assigns it, and nothing stops a negative count.
        /// </summary>
        public string SubType { get => _subtype; set => _subtype = value; }
        public string DoesType { get => _doestype; set => _doestype = value; }
        public string Style { get => _style; set => _style = value; }
        public string BaseStyle { get => _basestyle; set => _basestyle = value; }
        public int UseMonth { get => _usemonth; set => _usemonth = value; }

        /// <summary>
        /// IsImport is a bool, while CountryType below is a string. The two are independent fields,
        /// so setting one leaves the other unchanged and they can disagree.
        /// </summary>
        public bool IsImport { get => _isimport; set => _isimport = value; }
        public bool IsSLY { get => _issly; set => _issly = value; }

        /// <summary>
        /// FactoryDoCode and FactoryAddr are kept separate from SBNo further down, and no property
        /// derives one from another.
        /// </summary>
        public string FactoryDoCode { get => _factorydocode; set => _factorydocode = value; }
        public string FactoryAddr { get => _factoryaddr; set => _factoryaddr = value; }
        /// <summary>
        /// MftDateAccuracy starts at 0 because its field is initialised, whereas
        /// ValidPeriodAccuracy starts null. A fresh instance therefore reads 0 and null, while
        /// JXC_Good_BatchBase, which declares the same pair, starts both at null.
        /// </summary>
        public int? MftDateAccuracy { get => _mftdateaccuracy; set => _mftdateaccuracy = value; }
        public int? ValidPeriodAccuracy { get => _validperiodaccuracy; set => _validperiodaccuracy = value; }

        ///<summary>商品批准文号</summary>
        public string ApvNo { get => _apvno; set => _apvno = value; }

        ///<summary>医保编码类型(true:统计医保编码/false:不统计医保编码)</summary>
        public bool StmType { get => _stmtype; set => _stmtype = value; }

        ///<summary>类别</summary>
        public string Category { get => _category; set => _category = value; }

        ///<summary>是否允许零售用药</summary>
        public bool IsCanRetail { get => _iscanretail; set => _iscanretail = value; }

        ///<summary>采购价</summary>
        public decimal NewPurcPrice { get => _newpurcprice; set => _newpurcprice = value; }

        ///<summary>货批零售</summary>
        public decimal NewRetailPurcPrice { get => _newretailpurcprice; set => _newretailpurcprice = value; }

        ///<summary>零售单位</summary>
        public string RetailUnit { get => _retailunit; set => _retailunit = value; }

        ///<summary>零售转换率</summary>
        public int RetailRate { get => _retailrate; set => _retailrate = value; }

        ///<summary>零售价格</summary>
        public decimal RetailPrice { get => _retailprice; set => _retailprice = value; }

        ///<summary>在库数量</summary>
        public int StkQty { get => _stkqty; set => _stkqty = value; }

        ///<summary>零售在库数量</summary>
        public int RetailStkQty { get => _retailtkqty; set => _retailtkqty = value; }

        ///<summary>原价</summary>
        public decimal OPrice { get => _oprice; set => _oprice = value; }

        ///<summary>促销开始日期</summary>
        public DateTime SpcPriceFDate { get => _spcpricefdate; set => _spcpricefdate = value; }

        ///<summary>促销结束日期</summary>
        public DateTime SpcPriceTDate { get => _spcpricetdate; set => _spcpricetdate = value; }

        ///<summary>日特价</summary>
        public decimal DaySpcPrice { get => _dayspcprice; set => _dayspcprice = value; }

        ///<summary>日特价限量</summary>
        public int DaySpcLmtQty { get => _dayspclmtqty; set => _dayspclmtqty = value; }

        ///<summary>日特价开始小时分钟</summary>
        public string TimeSpcStart { get => _timespcstart; set => _timespcstart = value; }

        ///<summary>日特价结束小时分钟</summary>
        public string TimeSpcEnd { get => _timespcend; set => _timespcend = value; }

        ///<summary>时段特价</summary>
        public decimal TimePrice { get => _timeprice; set => _timeprice = value; }

        ///<summary>时段特价限量</summary>
        public int TimeSpcLmtQty { get => _timespclmtqty; set => _timespclmtqty = value; }

        ///<summary>周期限量</summary>
        public int PurcPeriod { get => _purcperiod; set => _purcperiod = value; }

        ///<summary>最低控销量</summary>
        public int MinPurcQty { get => _minpurcqty; set => _minpurcqty = value; }

        ///<summary>最高库存量</summary>
        public int MaxStcQty { get => _maxstcqty; set => _maxstcqty = value; }

        ///<summary>最低库存量</summary>
        public int MinStcQty { get => _minstcqty; set => _minstcqty = value; }

        ///<summary>存放位置</summary>
        public string StkNo { get => _stkno; set => _stkno = value; }

        ///<summary>货架号</summary>
        public string ShelfNo { get => _shelfno; set => _shelfno = value; }

        ///<summary>下单限量</summary>
        public int LmtPurcQty { get => _lmtpurcqty; set => _lmtpurcqty = value; }

        ///<summary>会员提成比率</summary>
        public decimal GradeRate { get => _graderate; set => _graderate = value; }

        ///<summary>提成方式</summary>
        public int CommMethod { get => _commmethod; set => _commmethod = value; }

        ///<summary>非会员销售一件提成</summary>
        public decimal CommQty { get => _commqty; set => _commqty = value; }

        ///<summary>是否特殊管理</summary>
        public bool IsFavourable { get => _isfavourable; set => _isfavourable = value; }

        ///<summary>医保分类</summary>
        public int? RcpDrgType { get => _rcpdrgtype; set => _rcpdrgtype = value; }

        ///<summary>生产厂商代码</summary>
        public string SBNo { get => _sbno; set => _sbno = value; }

        ///<summary>是否进口药</summary>
        public string CountryType { get => _countryType; set => _countryType = value; }

        ///<summary>医保冗余字段 1 中西药类别/默认 1</summary>
        public int? YBDrgType { get => _ybdrgtype; set => _ybdrgtype = value; }

        ///<summary>注册证号/一次性耗材条码</summary>
        public string RegNo { get => _regno; set => _regno = value; }

        ///<summary>生产许可证/耗材生产企业许可证编码</summary>
        public string PrdctionLcsNo { get => _prdctionlcsno; set => _prdctionlcsno = value; }

        ///<summary>标记</summary>
        public string RegMarks { get => _regmarks; set => _regmarks = value; }

        ///<summary>检验报告类型 A0000001-世界卫生组织预认证药品；A0000002-药监局PQ 认证产品；A0000003-黑茶盒（国药准字 H、Z）；A0000004-黄茶盒（国药准字 S）；A0000005-绿茶盒（国药准字 J ）；A0000007-绿盖瓶（进口药品）</summary>
        public string ChkRpt { get => _chkrpt; set => _chkrpt = value; }

        ///<summary>成分标识</summary>
        public string InPart { get => _inpart; set => _inpart = value; }

        ///<summary>储藏条件代码</summary>
        public int? StorageCdtion { get => _storagecdtion; set => _storagecdtion = value; }

        ///<summary>是否《大陆 A 药品》联采品种</summary>
        public bool IsChinaReame { get => _ischinareame; set => _ischinareame = value; }

        ///<summary>是否为首次进入医保目录（是）</summary>
        public bool IsFirstApvTable { get => _isfirstapvtable; set => _isfirstapvtable = value; }

        ///<summary>处方类型</summary>
        public string RxType { get => _rxtype; set => _rxtype = value; }

        ///<summary>药品剂型标识 01-普通剂型；02-缓释控释剂型</summary>
        public int? CuringWay { get => _curingway; set => _curingway = value; }

        ///<summary>是否长护险产品标识 0-不是长护险药品；1-长护险带量采购药品；2-长护险非带量采购药品</summary>
        public int MaintanceFlag { get => _maintanceflag; set => _maintanceflag = value; }

        ///<summary>基本单位</summary>
        public string MinUnit { get => _minunit; set => _minunit = value; }

        ///<summary>拆零单位数量</summary>
        public int MinUnitCount { get => _minunitcount; set => _minunitcount = value; }

        ///<summary>拆零转换率</summary>
        public int ConvertRate { get => _convertrate; set => _convertrate = value; }

        ///<summary>添加方式</summary>
        public int AddType { get => _addtype; set => _addtype = value; }

        ///<summary>添加时间</summary>
        public DateTime CreateTime { get => _createtime; set => _createtime = value; }

        ///<summary>修改者</summary>
        public int? EditUserID { get => _edituserid; set => _edituserid = value; }

        ///<summary>修改者名称</summary>
        public string EditUserName { get => _editusername; set => _editusername = value; }

        ///<summary>修改时间</summary>
        public DateTime EditTime { get => _edittime; set => _edittime = value; }
        /// <summary>
        /// The properties from here down have no summaries. Like those above, each returns exactly
        /// what was last assigned, and strings such as MonType, ChkNo and SpecialOfferList are not
        /// parsed.
        /// </summary>
        public string MonType { get => _montype; set => _montype = value; }
        public string ChkNo { get => _chkNo; set => _chkNo = value; }
        /// <summary>
        /// IsDiscount and SpecialOfferValue are independent of the price fields above, and nothing
        /// recomputes RetailPrice or OPrice when they change.
        /// </summary>
        public bool IsDiscount { get => _isDiscount; set => _isDiscount = value; }
        public string SpecialOfferList { get => _specialOfferList; set => _specialOfferList = value; }
        public decimal SpecialOfferValue { get => _specialOfferValue; set => _specialOfferValue = value; }
        /// <summary>
        /// SpecialDrgType reads -1 on a new instance because of its field initialiser, so a read of
        /// 0 means 0 was assigned rather than left at the default.
        /// </summary>
        public int SpecialDrgType { get => _specialDrgType; set => _specialDrgType = value; }
        public bool IsUpDate_BMS { get => _isUpDate_BMS; set => _isUpDate_BMS = value; }
        public string ABCState { get => _aBCState; set => _aBCState = value; }
        /// <summary>
        /// ApvNoValidity is nullable and reads null until set. CreateTime, EditTime and the
        /// promotion dates are non-nullable and read DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime? ApvNoValidity { get => _apvnovalidity; set => _apvnovalidity = value; }
        public string Incompatibility { get => _incompatibility; set => _incompatibility = value; }
        /// <summary>
        /// FixedPrice and RetailCost are stored values only. The class does not derive them from
        /// NewPurcPrice, RetailPrice or RetailRate.
        /// </summary>
        public decimal FixedPrice { get => _fixedPrice; set => _fixedPrice = value; }
        public decimal RetailCost { get => _retailcost; set => _retailcost = value; }
        public bool IsOnlineTrading { get => _isOnlineTrading; set => _isOnlineTrading = value; }
        public bool IsMonCode { get => _ismoncode; set => _ismoncode = value; }
        /// <summary>
        /// Checked and IsUpMath are plain bools. MatchStatus is an int with no range check and
        /// reads 0 until assigned.
        /// </summary>
        public bool Checked { get => _checked; set => _checked = value; }
        public bool IsUpMath { get => _isUpMath; set => _isUpMath = value; }
        public int MatchStatus { get => _matchStatus; set => _matchStatus = value; }
        public string GoodTypeCn { get => _goodtypecn; set => _goodtypecn = value; }
        /// <summary>
        /// ExpectedProfit and ExpectedProfitMargin are not computed from the prices. With
        /// NewPurcPrice 8 and RetailPrice 10, both still read 0 unless assigned, so any margin has
        /// to be worked out and stored by the caller.
        /// </summary>
        public decimal ExpectedProfit { get => _expectedProfit; set => _expectedProfit = value; }
        public decimal ExpectedProfitMargin { get => _expectedProfitMargin; set => _expectedProfitMargin = value; }
        public decimal ChronicPrice { get => _chronicPrice; set => _chronicPrice = value; }
        /// <summary>
        /// yjCode and YbPaymentPolicy start as empty strings and IsYbDrug as "否", so none of these
        /// reads null on a new instance. IsYbLimit has no initialiser and does start null.
        /// </summary>
        public string yjCode { get => _yjCode; set => _yjCode = value; }
        /// <summary>
        /// IsYbDrug and IsYbLimit hold text rather than bool, so comparisons must use the exact
        /// strings stored. The class does not normalise case or whitespace.
        /// </summary>
        public string IsYbDrug { get => _IsYbDrug; set => _IsYbDrug = value; }
        public string IsYbLimit { get => _IsYbLimit; set => _IsYbLimit = value; }
        public string YbPaymentPolicy { get => _ybPaymentPolicy; set => _ybPaymentPolicy = value; }

        /// <summary>
        /// Backing fields, one per property above. The accessors add no logic, so a field and its
        /// property always hold the same value.
        /// </summary>
        private string _goodstdcode;
        private string _btype;
        private string _mitype;
        private string _subtype;
        private string _doestype;
        private string _style;
        private string _basestyle;
        private int _usemonth;
        private bool _isimport;
        private bool _issly;
        private string _factorydocode;
        private string _factoryaddr;
        private int? _mftdateaccuracy = 0;
        private int? _validperiodaccuracy;
        private string _apvno;
        private bool _stmtype;
        private string _category;
        private bool _iscanretail;
        private decimal _newpurcprice;
        private decimal _newretailpurcprice;
        private string _retailunit;
        /// <summary>
        /// _retailrate and, further down, _convertrate are ints with no guard, so a value of 0
        /// stays 0. Any caller that divides a quantity by either rate must handle that case itself.
        /// </summary>
        private int _retailrate;
        private decimal _retailprice;
        /// <summary>
        /// _stkqty and _retailtkqty are separate counts, and changing one does not adjust the other
        /// by RetailRate. For example, setting StkQty to 2 with RetailRate 10 leaves RetailStkQty
        /// unchanged rather than making it 20.
        /// </summary>
        private int _stkqty;
        private int _retailtkqty;
        private decimal _oprice;
        /// <summary>
        /// The promotion start and end dates are independent DateTime fields. Nothing checks that
        /// the start is not after the end, and both read DateTime.MinValue until set.
        /// </summary>
        private DateTime _spcpricefdate;
        private DateTime _spcpricetdate;
        private decimal _dayspcprice;
        private int _dayspclmtqty;
        private string _timespcstart;
        private string _timespcend;
        private decimal _timeprice;
        private int _timespclmtqty;
        private int _purcperiod;
        private int _minpurcqty;
        private int _maxstcqty;
        private int _minstcqty;
        private string _stkno;
        private string _shelfno;
        private int _lmtpurcqty;
        private decimal _graderate;
        private int _commmethod;
        private decimal _commqty;
        private bool _isfavourable;
        private int? _rcpdrgtype;
        private string _sbno;
        private string _countryType;
        private int? _ybdrgtype;
        private string _regno;
        private string _prdctionlcsno;
        private string _regmarks;
        private string _chkrpt;
        private string _inpart;
        private int? _storagecdtion;
        private bool _ischinareame;
        private bool _isfirstapvtable;
        private string _rxtype;
        private int? _curingway;
        private int _maintanceflag;
        private string _minunit;
        private int _minunitcount;
        private int _convertrate;
        private int _addtype;
        /// <summary>
        /// _createtime and _edittime change only through their properties; the class stamps no time
        /// itself.
        /// </summary>
        private DateTime _createtime;
        private int? _edituserid;
        private string _editusername;
        private DateTime _edittime;
        private string _montype;
        private string _chkNo;
        private bool _isDiscount;
        private string _specialOfferList;
        private decimal _specialOfferValue;
        private int _specialDrgType = -1;
        private bool _isUpDate_BMS;
        private string _aBCState;
        private DateTime? _apvnovalidity;
        private string _incompatibility;
        private decimal _fixedPrice;
        private decimal _retailcost;
        private bool _isOnlineTrading;
        private bool _ismoncode;
        private bool _checked;
        private bool _isUpMath;
        private int _matchStatus;
        private string _goodtypecn;
        private decimal _expectedProfit;
        private decimal _expectedProfitMargin;
        private decimal _chronicPrice;
        private string _yjCode = "";
        private string _IsYbDrug = "否";
        private string _IsYbLimit;
        private string _ybPaymentPolicy = "";
    }

    /// <summary>药品注册 Dto</summary>
    public class JXC_Good_DrugInfo
    {
        /// <summary>是否选中</summary>
        public bool IsCheck { get => _isCheck; set => _isCheck = value; }

        /// <summary>药品名称</summary>
        public string GOODS_NAME { get => _GOODS_NAME; set => _GOODS_NAME = value; }

        /// <summary>国家药品通用名 ID</summary>
        public string DRUG_ID { get => _DRUG_ID; set => _DRUG_ID = value; }

        /// <summary>国家药品物价通用名</summary>
        public string DRUG_NAME { get => _DRUG_NAME; set => _DRUG_NAME = value; }

        /// <summary>匹配省药品目录-通用名称</summary>
        public string DRUG_SHORT_NAME { get => _DRUG_SHORT_NAME; set => _DRUG_SHORT_NAME = value; }

        /// <summary>药品批准文号</summary>
        public string PASS_NUM { get => _PASS_NUM; set => _PASS_NUM = value; }

        /// <summary>生产企业名称</summary>
        public string GOODS_MANU { get => _GOODS_MANU; set => _GOODS_MANU = value; }

        /// <summary>药品规格</summary>
        public string PACKAGE_NORM { get => _PACKAGE_NORM; set => _PACKAGE_NORM = value; }

        /// <summary>药品剂型名称</summary>
        public string FORM { get => _FORM; set => _FORM = value; }

        /// <summary>药品包装单位</summary>
        public string PACK_UOM { get => _PACK_UOM; set => _PACK_UOM = value; }

        /// <summary>药品质量标准</summary>
        public string STANDARD { get => _STANDARD; set => _STANDARD = value; }

        /// <summary>转换系数</summary>
        public string TURN_RATIO { get => _TURN_RATIO; set => _TURN_RATIO = value; }

        /// <summary>药品条码</summary>
        public string BAR_CODE { get => _BAR_CODE; set => _BAR_CODE = value; }

        /// <summary>
        /// JXC_Good_DrugInfo has no base type and no Obsolete or FreeSql attribute. IsCheck is its
        /// only non-string field and starts false.
        /// </summary>
        private bool _isCheck;
        private string _GOODS_NAME;
        private string _DRUG_ID;
        private string _DRUG_NAME;
        private string _DRUG_SHORT_NAME;
        private string _PASS_NUM;
        private string _GOODS_MANU;
        private string _PACKAGE_NORM;
        private string _FORM;
        private string _PACK_UOM;
        private string _STANDARD;
        /// <summary>
        /// TURN_RATIO is kept as text, so a conversion factor arrives unparsed. The class never
        /// checks that it is numeric or non-zero.
        /// </summary>
        private string _TURN_RATIO;
        private string _BAR_CODE;
    }
}
