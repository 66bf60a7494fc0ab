/*
 * Holds the point-of-sale configuration as one shared instance. That covers sale-type codes and
 * labels, payment and member-card constants, and about a hundred switches and receipt-print
 * settings. Settings travel as a list of JXC_S_DataParam rows, each with a name, a text value, a
 * comment and a type name. getKeyValue looks a key up in that list, falls back to a default and
 * turns Boolean text into "true"/"false"; InitField then parses each result into a backing field.
 * UpdateList goes the other way, reflecting over every public property to rebuild the list, with
 * flags stored as "1"/"0". The two directions meet only through names, so each property name must
 * equal the key InitField reads for it.
 */
using Jalvanor.Erp.Windows.Busi.YBAuxiliary.Busi.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Jalvanor.Erp.Models.Common
{
    /// <summary> 销售管理全局变量 </summary>
    public class GlobalSale
    {
        #region 标准销售单据类型
        /// <summary>
        /// Payment-mode codes kept in PayMode; the private constructor starts the instance on
        /// PayModeRMP (0), and PayModeCard is the only other value defined here.
        /// </summary>
        public const int PayModeRMP = 0;
        public const int PayModeCard = 1;



        /// <summary>
        /// Fixed user-facing text: a warning for goods without batch stock, followed by the display
        /// labels for each special-price, member, senior and discount sale type.
        /// </summary>
        public const string batchWaring = "没有批号库存，请选择其它商品";
        public const string SaleType_Day = "日特价";
        public const string SaleType_Time = "时段特价";
        public const string SaleType_Week = "周期特价";
        public const string SaleType_Member = "会员价销售";
        public const string SaleType_OldPeople = "老人价销售";
        public const string SaleType_Discount = "打折会员销售";
        public const string SaleType_SpePriDay = "会员周期特价销售";

        /// <summary>
        /// Sale-type codes held as strings; the first group is "1" followed by a letter, while
        /// gifts, points, goods group and cut promotion are the bare digits "5" to "8".
        /// </summary>
        public const string iSaleType_Price = "1D";
        public const string iSaleType_Favorable = "1Y";
        public const string iSaleType_Specials = "1T";
        public const string iSaleType_Member = "1H";
        public const string iSaleType_Discount = "1Z";
        public const string iSaleType_OldPeople = "1L";

        /// <summary>
        /// These four codes share no prefix with the "1x" group, so code that tells the two groups
        /// apart cannot rely on string length alone being one character.
        /// </summary>
        public const string iSaleType_Gifts = "5";
        public const string iSaleType_Integral = "6";
        public const string iSaleType_GoodGroup = "7";
        public const string iSaleType_CutPromotion = "8";

        /// <summary>
        /// Named booleans for the sale-mode flags; the constructor uses SaleRetailFalse to start
        /// both IsRetail and IsFavourable as false.
        /// </summary>
        public const bool SaleRetailFalse = false;
        public const bool SaleRetailTrue = true;

        #endregion
        #region 清单单据打印变量

        /// <summary>
        /// Three distinct integer codes, 0 to 2, for the commission method; 0 stands for no
        /// commission.
        /// </summary>
        public const int CommMethod_None = 0;
        public const int CommMethod_Proportion = 1;
        public const int CommMethod_Amount = 2;


        #endregion

        #region 会员卡类型

        /// <summary>
        /// Member card type codes run from 1 to 5; no card type is assigned 0 here, so a zero card
        /// type matches none of these constants.
        /// </summary>
        public const int MemberCardType_Ordinary = 1; // 普通卡
        public const int MemberCardType_Discount = 2; // 折扣卡
        public const int MemberCardType_OldPeople = 3; // 老年卡
        public const int MemberCardType_Special = 4; // 特价卡
        public const int MemberCardType_Prepaid = 5; // 预付卡

        #endregion
        /// <summary>
        /// Each backing field below sits behind a public property. InitField fills most of them
        /// from dpList, and UpdateList reads them back through those properties. Until InitField or
        /// a setter runs, each field holds the C# default: false, 0, null or DateTime.MinValue.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// Filled by InitField from key "IsRatioSale" and written back under the same name by
        /// UpdateList, because the property is called IsRatioSale.
        /// </summary>
        private bool _isRatioSale;
        private bool _isMultiPrint;//多标签打印
        private bool _isSpecialDrugType;   // 是否按照特殊药品分类限购
        private bool _isAutomaticOut;//自动带出上一次所选科室、医生、调配员、审方员
        private bool _isEditSettlementWay;//可修改打折比例和实收总金额
        private bool _isContent;//必须填写处方内容
        private bool _isRegMessage;//必须填写处方科室、人员信息
        private bool _isPharmacists;//允许药师审方
        private bool _isFormatA;//交班小票打印模式
        private bool _isEnablePrompt;//启用处方药
        private bool _isVerifyPrice;//验证零售价是否为0
        private bool _isSpecialValidation;//特殊商品效期销售验证 
        /// <summary>
        /// Loaded with default "1", so with no stored row this flag comes out true after InitField,
        /// unlike most flags here, which default to "0".
        /// </summary>
        private bool _salebatchpacki; // 一级监管码是否默认先进先出
        private bool _regbefore; // 作废
        private int _brows; // 作废
        /// <summary>
        /// A bool despite the "time" wording in its comment; InitField reads it with bool.TryParse
        /// from key "CloseUsefulDate".
        /// </summary>
        private bool _closeusefuldate; // 近效期催销时间
        private bool _isSaleIntegral; // 是否按照时间段销售商品会员双倍积分
        /// <summary>
        /// Both bounds of the double-points window are parsed with DateTime.TryParse; the default
        /// "0" does not parse as a date, so without a stored row both become DateTime.MinValue.
        /// </summary>
        private DateTime _isSaleIntegralStartTime; // 开始时间
        private DateTime _isSaleIntegralEndTime; // 结束时间
        private bool _regautogoodname; // 登记处方单自动填写药品信息
        private bool _havestock; // 作废
        /// <summary>
        /// Not loaded by InitField; it changes only through the BillDate setter, and UpdateList
        /// still writes it out in current-culture date text.
        /// </summary>
        private DateTime _billDate;

        /// <summary>
        /// The constructor sets this to true; no dpList key feeds it, so its value comes only from
        /// the constructor and the ISNeedNewSale setter.
        /// </summary>
        private bool _needNewSale; // 设置是否需要增加新的一笔交易标识（当开启新的一笔交易后，不必再做该验证，此外，挂单,做其他搜索后均需要再次开启验证）
        /// <summary>
        /// Holds one of the PayMode constants; the constructor sets PayModeRMP and nothing in
        /// InitField changes it.
        /// </summary>
        private int _payMode; // 支付模式
        /// <summary>
        /// Not read from dpList here; it stays 0 until the CashRegisterNO setter assigns a number.
        /// </summary>
        private int _CashRegisterNO; // 设置当前收银机号，由NetPosConfig读取默认配置信息
        /// <summary>
        /// Per the IsRetail summary, true means normal sale and false means favourable sale; the
        /// constructor starts it false.
        /// </summary>
        private bool _isRetail; // 是否是一般销售
        /// <summary>
        /// Exposed through IsFavourable rather than a property named after the field, so UpdateList
        /// writes it under the key "IsFavourable".
        /// </summary>
        private bool _isdiscount; // 是否优惠销售（条码打价以及特殊产品销售）

        /// <summary>
        /// Printer and receipt names stay null until their setters run; UpdateList writes a null
        /// string as an empty value.
        /// </summary>
        private string _printName; // 小票打印名称
        private string _printName_YB;//医保打印票据名称
        private string _printName_YB2;//医保打印票据名称
        private string _printName_YB2_Mb;//医保打印票据名称
        /// <summary>
        /// Highest sale and suspend numbers are kept as strings, not numbers, so any ordering of
        /// them is text ordering.
        /// </summary>
        private string _maxSaleNO; // 当前系统中最大的销售单号
        private string _maxSuspendNO; // 当前系统中最大的销售单的挂起单号
        private bool _salecanngtvstk; // 作废
        private bool _isptpintegral; // 作废
        private bool _canrcpsale; // 处方药销售是否走特价
        private bool _cansalercpdrg; // 是否可以销售处方药
        private bool _canregsalercpdrg; // 处方药销售是否必须登记
        private bool _isSellor;  // 收银员默认销售员
        private bool _isUnSupSellor;//挂单提单销售员
        private bool _BringAmtInCash;//销售金额带入到收银金额
        private bool _isCashBox;//结账完毕直接弹出钱箱
        private bool _IsPrtBill;//销售端默认医保选择打印小票
        private bool _isDisAmount; // 作废
        private bool _issaleinout; // 销售端先进先出
        private bool _isClearSeller;//结账清除销售员
        /// <summary>
        /// The points coefficient is parsed with decimal.TryParse under the current culture; its
        /// stored default "0" yields 0.
        /// </summary>
        private decimal _graderate; // 积分系数
        /// <summary>
        /// Expected to be 1 (points per amount spent) or 2 (coefficient); InitField parses it with
        /// int.TryParse and default "1", and nothing here limits it to those two values.
        /// </summary>
        private int _integraiWay;//积分方式--1.满多少积分几分，2.积分系数
        /// <summary>
        /// Both threshold values default to "1", so with no stored rows the threshold is 1 yuan and
        /// the points earned are 1.
        /// </summary>
        private decimal _gradeRateYuan;//满多少元
        private decimal _gradeRateFen;//积多少分
        /// <summary>
        /// Defaults to 5 through InitField; a stored value that is not an integer leaves it 0,
        /// because int.TryParse writes 0 on failure.
        /// </summary>
        private int _maxpaymode; // 最多可允许的支付类型
        /// <summary>
        /// Birthday window in days before and after; both default to "7" when no row exists.
        /// </summary>
        private int _birthDayBefor; // 生日前几天
        private int _birthDayAfter; // 生日后几天

        /// <summary>
        /// Receipt header and footer texts and fonts; InitField reads them with type "string", so
        /// getKeyValue returns them unchanged and an empty stored value stays empty.
        /// </summary>
        private string _chntitle; // 小票主体打印名称
        private string _engtitle; // 小票主体打印名称
        private string _titlefontstyle; // 标题字体类型
        /// <summary>
        /// Font sizes are ints parsed from text; a stored value such as "9.5" fails int.TryParse
        /// and leaves 0.
        /// </summary>
        private int _titlefontsize; // 标题字体大小
        private string _chntailtag; // 中文尾标
        private string _engtailtag; // 英文尾标
        private string _tailtagfontstyle; // 尾标字体类型
        private int _tailtagfontsize; // 尾标字体大小
        private string _admsg; // 广告语
        private string _admsgfontstyle; // 广告语字体类型
        private int _admsgfontsize; // 广告语字体大小
        private string _subjectfontstyle; // 主体信息字体
        private int _subjectfontsize; // 主体信息字体大小

        /// <summary>
        /// Receipt print flags; each one is stored as "1"/"0" and loaded through getKeyValue's
        /// Boolean conversion.
        /// </summary>
        private bool _isautoprtlist; // 是否自动打印清单
        private bool _isprtgoodcode; // 小票是否打印商品编码
        private bool _isprtoprice; // 小票打印原价
        private bool _isprtmemgrate;// 小票打印会员积分
        private bool _isPrtMemberName; // 小票打印会员姓名
        private bool _isPrtMemberCardNo; // 小票打印会员卡号
        private bool _isprtseller;//小票打印销售员姓名
        private bool _isprtsellercode;//小票打印销售员代码
        private bool _herbisprtprince;//中药是否不打印价格
        private bool _herbisprtstk;//中药是否打印仓位
        private bool _isprtstyleorigin; // 小票打印规格、产地
        private bool _isprtbtchnovalidperiod; // 小票打印批号、有效期
        private bool _isprtapvno; // 小票打印批准文号
        private bool _isprtentp; // 小票打印生产企业
        private bool _isprtbillno; // 小票打印单号
        private bool _isprttempgrade; // 打印销售单积分
        private bool _isTotalIntegral; // 打印小票打印会员累计积分
        private bool _ispaytype; // 小票打印支付类型与金额
        private bool _ispaylisttype; // 小票打印支付明细与金额
        /// <summary>
        /// Loaded from key "IsPrtUpSpan" as an int with default "0".
        /// </summary>
        private int _isprtupspan; // 作废
        private int _isprtnum; // 小票上间距
        private int _isprtsplit; // 一式几联
        /// <summary>
        /// Loaded from key "PrintStyle" as an int with default "0".
        /// </summary>
        private int _printstyle; // 作废  打印方式
        /// <summary>
        /// Serial port name read as a plain string with default "", so with no stored row it is
        /// empty rather than null.
        /// </summary>
        private string _comnum; // 串口打印端口
        /// <summary>
        /// InitField uses default "1" for this key, while AddFieldToList seeds "0", so the value
        /// depends on which path supplied the row.
        /// </summary>
        private bool _salefavorablebuyin; // 优惠价不低于成本价
        private bool _iscreditcard; // 是否启用信用卡及多币种结账
        private bool _isautosum; // 结账是否自动填写金额
        private bool _userisdoctor; // 启用处方医生报单密码
        private bool _isPrtSpeDrgType; // 打印特殊药品分类
        private bool _isPrtRX; // 打印处方
        private bool _issltbatchnosale; // 选择批号销售
        private bool _isBirthDay; // 提示会员生日

        #region 会员价是否启用
        /// <summary>
        /// 会员价
        /// </summary>
        private bool _isMemberPrice;
        #endregion
        #region 商品明细是否打印
        /// <summary>
        /// 商品明细是否打印
        /// </summary>
        private bool _isGoodPrintDetail;

        #endregion
        #region 销售时间是否打印
        /// <summary>
        /// 销售时间
        /// </summary>
        private bool _isSaleTime;
        #endregion

        #region 剂型是否打印
        /// <summary>
        /// 剂型
        /// </summary>
        private bool _isDoesType;
        #endregion

        #region 是否打印医保药分类
        /// <summary>
        /// 是否打印医保药分类
        /// </summary>
        private bool _isBYBBXType;
        #endregion

        #region 是否打印优惠金额
        /// <summary>
        /// 优惠金额
        /// </summary>
        private bool _isDiscountAmount;
        #endregion

        #region 是否打印原价总金额
        /// <summary>
        /// 原价总金额
        /// </summary>
        private bool _isOriginalPriceAmt;
        #endregion

        #region 销售员代码
        /// <summary>
        /// 销售员代码
        /// </summary>
        private bool _isSalePersonCode;
        #endregion

        #region 销售员姓名
        /// <summary>
        /// 销售员姓名
        /// </summary>
        private bool _isSalePersonName;
        #endregion

        #region 中药不打印商品名称
        /// <summary>
        /// 中药不打印商品名称
        /// </summary>
        private bool _isPrintName;
        #endregion

        #region 中药不打印明细
        /// <summary>
        /// 中药不打印明细
        /// </summary>
        private bool _isPrintDetail;
        #endregion

        #region 会员卡读卡器
        /// <summary>
        /// 读卡器端口
        /// </summary>
        private string _YbPort = "AUTO";

        /// <summary>
        /// Loaded from key "IsUseIdentityRead" with default "0", so it is false unless a stored row
        /// holds exactly "1".
        /// </summary>
        private bool _isUseIdentityRead;

        #endregion
        #region 打印余额

        /// <summary>
        /// Loaded from key "IsMemberAmt"; false unless the stored text is "1".
        /// </summary>
        private bool _isMemberAmt;

        #endregion

        #region 启用扩展打印
        /// <summary>
        /// 启用扩展打印样式
        /// </summary>
        private bool _isUseFstreport;
        #endregion

        #region 打印上市许可持有人
        /// <summary>
        /// 打印上市许可持有人
        /// </summary>
        private bool _isPrintHolder;
        #endregion
        # region 数据列表
        /// <summary>
        /// The in-memory settings rows that getKeyValue searches. The list starts empty, so until
        /// AddFieldToList or UpdateList fills it, getKeyValue returns whatever default its caller
        /// passes for every key.
        /// </summary>
        private List<JXC_S_DataParam> dpList = new List<JXC_S_DataParam>();
        #endregion

        #region 单例初始化
        /// <summary>
        /// Singleton slot; GetInstance sets it on first use, and UpdateList reads property values
        /// from it rather than from this.
        /// </summary>
        private static GlobalSale instance = null;

        /// <summary>
        /// These two are static fields, not properties, so UpdateList's reflection does not see
        /// them and they never appear in dpList.
        /// </summary>
        public static bool IsFixedCorp = false;

        /// <summary>
        /// 插卡
        /// </summary>
        public static bool IsSlotCard = true;

        /// <summary>
        /// 取得安装信息的全局实例
        /// </summary>
        /// <returns></returns>
        public static GlobalSale GetInstance()
        {
            // The first call runs the private constructor; later calls return the same object. The
            // constructor loads nothing from dpList, so settings stay at their defaults until
            // InitField or the setters change them.
            if (instance == null)
            {
                instance = new GlobalSale();
            }
            return instance;
        }

        #endregion

        #region 全局变量设置及初始化
        /// <summary>
        /// An auto-property defaulting to true. Because it is public, UpdateList emits a
        /// "UseSaleInOut" row (with "1" by default), but InitField reads no such key, so loading
        /// leaves it unchanged.
        /// </summary>
        public bool UseSaleInOut { get; set; } = true;
        /// <summary>
        /// Private, so GetInstance is the only way to get an instance; it sets only the four
        /// session fields and leaves every configuration field at its C# default.
        /// </summary>
        private GlobalSale()
        {
            this._needNewSale = true; // 设置需要增加新的一笔交易标识（当开启新的一笔交易后，不必再做该验证，此外，挂单,做其他搜索后均需要再次开启验证）
            this._payMode = PayModeRMP; // 设置默认支付方式为现金支付
            this._isdiscount = GlobalSale.SaleRetailFalse; // 设置默认销售类型为正常销售
            // Both sale-mode flags start false. By the IsRetail summary, false means the
            // favourable rather than normal mode until a caller sets it.
            this._isRetail = GlobalSale.SaleRetailFalse; // 设置默认销售方式为优惠销售
        }
        /// <summary>
        /// 把信息转换成对象
        /// </summary>
        /// <returns></returns>
        private JXC_S_DataParam ValueToModel(string Key, string DefaultValue, string Comment, string Type)
        {
            // Copies the four arguments straight onto a new row without checking them, so an empty
            // key or value is stored as given.
            return new JXC_S_DataParam() { ColumnName = Key, ColumnValue = DefaultValue, Comment = Comment, ColumnType = Type };
        }
        /// <summary>
        /// 往数据表中添加字段和值
        /// </summary>
        private void AddFieldToList()
        {
            // Clearing first makes repeated calls rebuild the list instead of appending
            // duplicates; with duplicates getKeyValue would return the first matching row.
            dpList.Clear();
            // Each row's type comes from GetTypeCode on the current property value, such as
            // "Boolean", "Int32", "Decimal" or "DateTime". Only "Boolean" later changes how
            // getKeyValue returns the value. Defaults are the raw stored form, "0"/"1" for flags.
            dpList.Add(ValueToModel("SaleCanNgtvStk", "0", "是否允许负库存销售", this.SaleCanNgtvStk.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("CanRcpSale", "0", "处方销售是否走特价", this.CanRcpSale.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsSellor", "0", "收银员默认销售员", this.IsSellor.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsUnSupSellor", "0", "挂单提单销售员默认当前销售员", this.IsUnSupSellor.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("BringAmtInCash", "0", "销售金额带入到收银金额", this.BringAmtInCash.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsCashBox", "0", "结账完毕直接弹出钱箱", this.IsCashBox.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtBill", "0", "销售端默认选择打印小票", this.IsPrtBill.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsSaleInOut", "0", "销售端先进先出", this.IsSaleInOut.GetTypeCode().ToString()));
            // GradeRate gets type "Decimal" and IntegraiWay gets "Int32"; getKeyValue passes both
            // through as text for the numeric TryParse calls in InitField.
            dpList.Add(ValueToModel("GradeRate", "0", "积分系数", this.GradeRate.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IntegraiWay", "1", "积分方式", this.IntegraiWay.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("GradeRateYuan", "1", "满多少元", this.GradeRateYuan.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("GradeRateFen", "1", "积多少分", this.GradeRateFen.GetTypeCode().ToString()));
            // MaxPayMode is seeded with "5", which matches the default InitField uses when the row
            // is absent.
            dpList.Add(ValueToModel("MaxPayMode", "5", "最多允许的支付类型", this.MaxPayMode.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsCreditCard", "0", "是否有信用卡和多货币结帐", this.IsCreditCard.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsAutoSum", "1", "结账是否自动填写金额", this.IsAutoSum.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("HaveStock", "0", "是否只显示有库存的基础商品信息", this.HaveStock.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("SaleFavorableBuyIn", "0", "优惠价不低于成本价", this.SaleFavorableBuyIn.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("SaleBatchPackI", "1", "一级监管码是否默认先进先出", this.SaleBatchPackI.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsVerifyPrice", "1", "验证添加商品价格是否为0", this.IsVerifyPrice.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsEditSettlementWay", "0", "可修改打折比例和实收总金额", this.IsEditSettlementWay.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsAutomaticOut", "0", "自动带出上一次所选科室、医生、调配员、审方员", this.IsAutomaticOut.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsRatioSale", "0", "是否按照倍数销售", this.IsRatioSale.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsMultiPrint", "0", "多标签打印", this.IsMultiPrint.GetTypeCode().ToString()));
            // StartTime is seeded with "0" and type "DateTime"; InitField cannot parse "0" as a
            // date, so this row yields DateTime.MinValue.
            dpList.Add(ValueToModel("StartTime", "0", "下载批量信息时间", this.StartTime.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsSpecialDrugType", "0", "按照特殊药品分类限购", this.IsSpecialDrugType.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsSltBatchNoSale", "0", "选择批号销售", this.IsSltBatchNoSale.GetTypeCode().ToString()));
            // The birthday window is seeded as "7" days on each side, the same defaults InitField
            // uses.
            dpList.Add(ValueToModel("BirthDayBefor", "7", "生日前几天", this.BirthDayBefor.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("BirthDayAfter", "7", "生日后几天", this.BirthDayAfter.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("UserIsDoctor", "0", "处方验证医师密码", this.UserIsDoctor.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsEnablePrompt", "0", "启用特殊药品或处方药弹出框提示", this.IsEnablePrompt.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("RegAutoGoodName", "0", "是否自动填写登记处方单药品信息", this.RegAutoGoodName.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("RegBefore", "0", "是否先登记处方单信息后销售", this.RegBefore.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsSpecialValidation", "0", "特殊药品是否验证", this.IsSpecialValidation.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsContent", "0", "必须填写处方内容", this.IsContent.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsRegMessage", "0", "必须填写处方科室及人员信息", this.IsRegMessage.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("CanSaleRcpDrg", "0", "收银程序可销售处方药", this.CanSaleRcpDrg.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("CanRegSaleRcpDrg", "0", "处方药是否必须通过登记处方销售", this.CanRegSaleRcpDrg.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("CloseUsefulDate", "0", "近效期提醒(近效期催销时间)", this.CloseUsefulDate.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsBirthDay", "0", "是否提示会员生日", this.IsBirthDay.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsSaleIntegral", "0", "按照时间段销售商品会员双倍积分", this.IsSaleIntegral.GetTypeCode().ToString()));
            // The double-points window bounds are seeded with "0", giving DateTime.MinValue for
            // both once InitField parses them.
            dpList.Add(ValueToModel("IsSaleIntegralStartTime", "0", "按照时间段销售商品会员双倍积分开始时间", this.IsSaleIntegralStartTime.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsSaleIntegralEndTime", "0", "按照时间段销售商品会员双倍积分结束时间", this.IsSaleIntegralEndTime.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsUseIdentityRead", "0", "使用二代身份证阅读器", this.IsUseIdentityRead.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsMemberAmt", "0", "是否打印会员余额", this.IsMemberAmt.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsClearSeller", "0", "结账清除销售员", this.IsClearSeller.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsUseFstreport", "0", "是否启用扩展打印样式", this.IsUseFstreport.GetTypeCode().ToString()));
            // The type is taken from YbPort.GetTypeCode(), which gives "String" while the field
            // holds text; if the property has been set to null, this call throws
            // NullReferenceException.
            dpList.Add(ValueToModel("YbPort", "", "读卡器端口", this.YbPort.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPharmacists", "0", "是否允许药师审方", this.IsPharmacists.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsFormatA", "1", "交班小票打印模式", this.IsFormatA.GetTypeCode().ToString()));

            // 打印设置
            dpList.Add(ValueToModel("ChnTitle", "药品零售清单", "清单中文标题", "string"));
            dpList.Add(ValueToModel("EngTitle", "RETAIL LIST", "清单英文标题", "string"));
            dpList.Add(ValueToModel("TitleFontStyle", "宋体", "标题字形", "string"));
            dpList.Add(ValueToModel("TitleFontSize", "9", "标题字体大小", this.TitleFontSize.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("ChnTailTag", "祝您健康!", "中文尾标", "string"));
            dpList.Add(ValueToModel("EngTailTag", "Thank You!!", "英文尾标", "string"));
            dpList.Add(ValueToModel("TailTagFontStyle", "宋体", "尾标字形", "string"));
            dpList.Add(ValueToModel("TailTagFontSize", "9", "标题字体大小", this.TailTagFontSize.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("AdMsg", "", "广告语", "string"));
            dpList.Add(ValueToModel("AdMsgFontStyle", "宋体", "广告语字形", "string"));
            dpList.Add(ValueToModel("AdMsgFontSize", "9", "标题字体大小", this.AdMsgFontSize.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("SubjectFontStyle", "宋体", "主体信息字形", "string"));
            dpList.Add(ValueToModel("SubjectFontSize", "9", "主体信息字体大小", this.SubjectFontSize.GetTypeCode().ToString()));

            // Receipt print flags follow; only IsAutoPrtList, IsPrtOPrice, IsPrtMemGrate,
            // IsPrtSellerCode, HerbIsPrtPrince and IsPrtBillNo are seeded "1", and the rest of
            // this group start at "0".
            dpList.Add(ValueToModel("IsAutoPrtList", "1", "是否收银自动打印清单", this.IsAutoPrtList.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtGoodCode", "0", "清单是否打印货品编码", this.IsPrtGoodCode.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtOPrice", "1", "打折优惠时是否打印原价", this.IsPrtOPrice.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtMemGrate", "1", "是否打印会员积分", this.IsPrtMemGrate.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtMemberName", "0", "是否打印会员姓名", this.IsPrtMemberName.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtMemberCardNo", "0", "是否打印会员卡号", this.IsPrtMemberCardNo.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtSeller", "0", "小票是否打印销售员姓名", this.IsPrtSeller.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtSellerCode", "1", "小票是否打印销售员代码", this.IsPrtSellerCode.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("HerbIsPrtPrince", "1", "中药是否不打印价格", this.HerbIsPrtPrince.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("HerbIsPrtStk", "0", "中药是否打印仓位", this.HerbIsPrtStk.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtStyleOrigin", "0", "是否打印规格、产地", this.IsPrtStyleOrigin.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtBtchNoValidPeriod", "0", "是否打印批号、有效期", this.IsPrtBtchNoValidPeriod.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtApvNo", "0", "是否打印批准文号", this.IsPrtApvNo.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtEntp", "0", "是否打印生产企业", this.IsPrtEntp.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtBillNo", "1", "是否打印单号", this.IsPrtBillNo.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtTempGrade", "0", "打印销售单积分", this.IsPrtTempGrade.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPayType", "0", "小票打印支付类型与金额", this.IsPayType.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtUpSpan", "0", "小票上间距", this.IsPrtUpSpan.GetTypeCode().ToString()));
            // IsPrtNum and IsPrtSplit are both seeded with "1" and read back as ints.
            dpList.Add(ValueToModel("IsPrtNum", "1", "一式几联", this.IsPrtNum.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtSplit", "1", "间隔行", this.IsPrtSplit.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtSpeDrgType", "0", "打印特殊药品分类", this.IsPrtSpeDrgType.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrtRX", "0", "打印处方", this.IsPrtRX.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsMemberPrice", "0", "会员价", this.IsMemberPrice.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrintHolder", "0", "是否打印上市许可持有人", this.IsPrintHolder.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsSalePersonCode", "0", "打印销售员代码", this.IsSalePersonCode.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsSalePersonName", "0", "打印销售员名称", this.IsSalePersonName.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrintName", "0", "中药不打印商品名称", this.IsPrintName.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsTotalIntegral", "0", "小票打印会员累计积分", this.IsTotalIntegral.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsDiscountAmount", "0", "打印优惠金额", this.IsDiscountAmount.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsOriginalPriceAmt", "0", "打印原价总金额", this.IsOriginalPriceAmt.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPrintDetail", "0", "中药不打印明细", this.IsPrintDetail.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsSaleTime", "0", "打印销售时间", this.IsSaleTime.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsBYBBXType", "0", "打印医保药分类", this.IsBYBBXType.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsGoodPrintDetail", "0", "商品不打印明细", this.IsGoodPrintDetail.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsPayListType", "0", "小票打印支付明细与金额", this.IsPayListType.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("IsDoesType", "0", "打印剂型", this.IsDoesType.GetTypeCode().ToString()));
            dpList.Add(ValueToModel("PrintStyle", "0", "打印方式", this.PrintStyle.GetTypeCode().ToString()));
            // BRows is seeded with "5"; its type "Int32" comes from the int property.
            dpList.Add(ValueToModel("BRows", "5", "切纸行数(并口打印)", this.BRows.GetTypeCode().ToString()));
            // The serial port row defaults to an empty string and uses the literal "string" type.
            dpList.Add(ValueToModel("ComNum", "", "串口打印端口", "string"));
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void InitField()
        {
            // Each line asks getKeyValue for the key's text and writes the parsed value into the
            // field. bool.TryParse accepts only "true"/"false", so flags rely on getKeyValue's "1"
            // conversion. Example: stored SaleCanNgtvStk "1" becomes "true", then true; stored
            // "yes" becomes "false", then false.
            bool.TryParse(getKeyValue("SaleCanNgtvStk", "0", "是否允许负库存销售", this.SaleCanNgtvStk.GetTypeCode().ToString()), out this._salecanngtvstk);
            // IsPtpIntegral is read here, but AddFieldToList adds no row for it, so after
            // AddFieldToList it takes the passed default "0" and becomes false.
            bool.TryParse(getKeyValue("IsPtpIntegral", "0", "特价商品是否参与积分", this.IsPtpIntegral.GetTypeCode().ToString()), out this._isptpintegral);
            bool.TryParse(getKeyValue("CanRcpSale", "0", "处方销售是否走特价", this.CanRcpSale.GetTypeCode().ToString()), out this._canrcpsale);
            bool.TryParse(getKeyValue("IsSellor", "0", "收银员默认销售员", this.IsSellor.GetTypeCode().ToString()), out this._isSellor);
            bool.TryParse(getKeyValue("IsUnSupSellor", "0", "挂单提单销售员默认当前销售员", this.IsUnSupSellor.GetTypeCode().ToString()), out this._isUnSupSellor);
            bool.TryParse(getKeyValue("BringAmtInCash", "0", "销售金额带入到收银金额", this.BringAmtInCash.GetTypeCode().ToString()), out this._BringAmtInCash);
            bool.TryParse(getKeyValue("IsCashBox", "0", "结账完毕直接弹出钱箱", this.IsCashBox.GetTypeCode().ToString()), out this._isCashBox);
            bool.TryParse(getKeyValue("IsPrtBill", "0", "销售端默认选择打印小票", this.IsPrtBill.GetTypeCode().ToString()), out this._IsPrtBill);
            bool.TryParse(getKeyValue("IsSaleInOut", "0", "销售端先进先出", this.IsSaleInOut.GetTypeCode().ToString()), out this._issaleinout);
            // decimal.TryParse uses the current culture; on failure it writes 0, so text like
            // "1,5" can parse differently depending on the machine's decimal separator.
            decimal.TryParse(getKeyValue("GradeRate", "0", "积分系数", this.GradeRate.GetTypeCode().ToString()), out this._graderate);
            // IntegraiWay falls back to "1"; a stored "2" selects the coefficient mode described
            // on the property.
            int.TryParse(getKeyValue("IntegraiWay", "1", "积分方式", this.IntegraiWay.GetTypeCode().ToString()), out this._integraiWay);
            decimal.TryParse(getKeyValue("GradeRateYuan", "1", "满多少元", this.GradeRateYuan.GetTypeCode().ToString()), out this._gradeRateYuan);
            decimal.TryParse(getKeyValue("GradeRateFen", "1", "积多少分", this.GradeRateFen.GetTypeCode().ToString()), out this._gradeRateFen);
            int.TryParse(getKeyValue("MaxPayMode", "5", "最多允许的支付类型", this.MaxPayMode.GetTypeCode().ToString()), out this._maxpaymode);
            // This default is "1", so with no stored row the flag becomes true, whereas
            // AddFieldToList seeds the same key with "0".
            bool.TryParse(getKeyValue("SaleFavorableBuyIn", "1", "优惠价不低于成本价", this.SaleFavorableBuyIn.GetTypeCode().ToString()), out this._salefavorablebuyin);
            bool.TryParse(getKeyValue("IsCreditCard", "0", "是否有信用卡和多货币结帐", this.IsCreditCard.GetTypeCode().ToString()), out this._iscreditcard);
            bool.TryParse(getKeyValue("IsAutoSum", "1", "结账是否自动填写金额", this.IsAutoSum.GetTypeCode().ToString()), out this._isautosum);
            bool.TryParse(getKeyValue("HaveStock", "0", "是否只显示有库存的基础商品信息", this.HaveStock.GetTypeCode().ToString()), out this._havestock);
            bool.TryParse(getKeyValue("SaleBatchPackI", "1", "一级监管码是否默认先进先出", this.SaleBatchPackI.GetTypeCode().ToString()), out this._salebatchpacki);
            bool.TryParse(getKeyValue("IsVerifyPrice", "1", "验证添加商品价格是否为0", this.IsVerifyPrice.GetTypeCode().ToString()), out this._isVerifyPrice);
            bool.TryParse(getKeyValue("IsEditSettlementWay", "0", "可修改打折比例和实收总金额", this.IsEditSettlementWay.GetTypeCode().ToString()), out this._isEditSettlementWay);
            bool.TryParse(getKeyValue("IsAutomaticOut", "0", "自动带出上一次所选科室、医生、调配员、审方员", this.IsAutomaticOut.GetTypeCode().ToString()), out this._isAutomaticOut);
            bool.TryParse(getKeyValue("IsRatioSale", "0", "是否按照倍数销售", this.IsRatioSale.GetTypeCode().ToString()), out this._isRatioSale);
            bool.TryParse(getKeyValue("IsMultiPrint", "0", "多标签打印", this.IsMultiPrint.GetTypeCode().ToString()), out this._isMultiPrint);
            // DateTime.TryParse uses the current culture. When no row exists the default "0" is
            // tried, fails, and _startTime becomes DateTime.MinValue.
            DateTime.TryParse(getKeyValue("StartTime", "0", "下载批量信息时间", this.StartTime.GetTypeCode().ToString()), out this._startTime);
            bool.TryParse(getKeyValue("IsSpecialDrugType", "0", "按照特殊药品分类限购", this.IsSpecialDrugType.GetTypeCode().ToString()), out this._isSpecialDrugType);
            // With no row the default "7" gives 7. A row with an empty value makes getKeyValue
            // return "", so int.TryParse fails and the window becomes 0 days.
            int.TryParse(getKeyValue("BirthDayBefor", "7", "生日前几天", this.BirthDayBefor.GetTypeCode().ToString()), out this._birthDayBefor);
            int.TryParse(getKeyValue("BirthDayAfter", "7", "生日后几天", this.BirthDayAfter.GetTypeCode().ToString()), out this._birthDayAfter);
            bool.TryParse(getKeyValue("IsSltBatchNoSale", "0", "选择批号销售", this.IsSltBatchNoSale.GetTypeCode().ToString()), out this._issltbatchnosale);
            bool.TryParse(getKeyValue("UserIsDoctor", "0", "处方验证医师密码", this.UserIsDoctor.GetTypeCode().ToString()), out this._userisdoctor);
            bool.TryParse(getKeyValue("IsEnablePrompt", "0", "启用特殊药品或处方药弹出框提示", this.IsEnablePrompt.GetTypeCode().ToString()), out this._isEnablePrompt);
            bool.TryParse(getKeyValue("RegAutoGoodName", "0", "是否自动填写登记处方单药品信息", this.RegAutoGoodName.GetTypeCode().ToString()), out this._regautogoodname);
            bool.TryParse(getKeyValue("RegBefore", "0", "是否先登记处方单信息后销售", this.RegBefore.GetTypeCode().ToString()), out this._regbefore);
            bool.TryParse(getKeyValue("IsSpecialValidation", "0", "特殊药品是否验证", this.IsSpecialValidation.GetTypeCode().ToString()), out this._isSpecialValidation);
            bool.TryParse(getKeyValue("IsContent", "0", "必须填写处方内容", this.IsContent.GetTypeCode().ToString()), out this._isContent);
            bool.TryParse(getKeyValue("IsRegMessage", "0", "必须填写处方科室及人员信息", this.IsRegMessage.GetTypeCode().ToString()), out this._isRegMessage);
            bool.TryParse(getKeyValue("CanSaleRcpDrg", "0", "收银程序可销售处方药", this.CanSaleRcpDrg.GetTypeCode().ToString()), out this._cansalercpdrg);
            bool.TryParse(getKeyValue("CanRegSaleRcpDrg", "0", "处方药是否必须通过登记处方销售", this.CanRegSaleRcpDrg.GetTypeCode().ToString()), out this._canregsalercpdrg);
            bool.TryParse(getKeyValue("CloseUsefulDate", "0", "近效期提醒(近效期催销时间)", this.CloseUsefulDate.GetTypeCode().ToString()), out this._closeusefuldate);
            bool.TryParse(getKeyValue("IsBirthDay", "0", "是否提示会员生日", this.IsBirthDay.GetTypeCode().ToString()), out this._isBirthDay);
            bool.TryParse(getKeyValue("IsPharmacists", "0", "是否允许药师审方", this.IsPharmacists.GetTypeCode().ToString()), out this._isPharmacists);
            bool.TryParse(getKeyValue("IsFormatA", "1", "交班小票打印模式", this.IsFormatA.GetTypeCode().ToString()), out this._isFormatA);
            bool.TryParse(getKeyValue("IsUseIdentityRead", "0", "使用二代身份证阅读器", this.IsUseIdentityRead.GetTypeCode().ToString()), out this._isUseIdentityRead);
            bool.TryParse(getKeyValue("IsSaleIntegral", "0", "按照时间段销售商品会员双倍积分", this.IsSaleIntegral.GetTypeCode().ToString()), out this._isSaleIntegral);
            // Both window bounds parse independently; nothing here checks that the start is
            // earlier than the end.
            DateTime.TryParse(getKeyValue("IsSaleIntegralStartTime", "0", "按照时间段销售商品会员双倍积分开始时间", this.IsSaleIntegralStartTime.GetTypeCode().ToString()), out this._isSaleIntegralStartTime);
            DateTime.TryParse(getKeyValue("IsSaleIntegralEndTime", "0", "按照时间段销售商品会员双倍积分结束时间", this.IsSaleIntegralEndTime.GetTypeCode().ToString()), out this._isSaleIntegralEndTime);
            bool.TryParse(getKeyValue("IsMemberAmt", "0", "是否打印会员余额", this.IsMemberAmt.GetTypeCode().ToString()), out this._isMemberAmt);
            bool.TryParse(getKeyValue("IsClearSeller", "0", "结账清除销售员", this.IsClearSeller.GetTypeCode().ToString()), out this._isClearSeller);
            bool.TryParse(getKeyValue("IsUseFstreport", "0", "是否启用扩展打印演示", this.IsUseFstreport.GetTypeCode().ToString()), out this._isUseFstreport);

            // Read with type "string", so the stored text is used as is. With no row, the default
            // "" replaces the field's initial "AUTO".
            this._YbPort = getKeyValue("YbPort", "", "读卡器端口", "string");

            // 打印设置
            this._chntitle = getKeyValue("ChnTitle", "药品零售清单", "清单中文标题", "string");
            this._engtitle = getKeyValue("EngTitle", "RETAIL LIST", "清单英文标题", "string");
            this._titlefontstyle = getKeyValue("TitleFontStyle", "宋体", "标题字形", "string");
            // int.TryParse always writes its out argument, 0 on failure, so the field ends as the
            // parsed size or 0 whatever this assignment sets.
            this._titlefontsize = 9;
            int.TryParse(getKeyValue("TitleFontSize", "9", "标题字体大小", this.TitleFontSize.GetTypeCode().ToString()), out this._titlefontsize);
            this._chntailtag = getKeyValue("ChnTailTag", "祝您健康!", "中文尾标", "string");
            this._engtailtag = getKeyValue("EngTailTag", "Thank You!!", "英文尾标", "string");
            this._tailtagfontstyle = getKeyValue("TailTagFontStyle", "宋体", "尾标字形", "string");
            // Tail-tag, ad and subject font sizes are parsed the same way: default "9" when the
            // key is absent, 0 when the stored text is not an integer.
            int.TryParse(getKeyValue("TailTagFontSize", "9", "标题字体大小", this.TailTagFontSize.GetTypeCode().ToString()), out this._tailtagfontsize);
            this._admsg = getKeyValue("AdMsg", "", "广告语", "string");
            this._admsgfontstyle = getKeyValue("AdMsgFontStyle", "宋体", "广告语字形", "string");
            int.TryParse(getKeyValue("AdMsgFontSize", "9", "标题字体大小", this.AdMsgFontSize.GetTypeCode().ToString()), out this._admsgfontsize);
            this._subjectfontstyle = getKeyValue("SubjectFontStyle", "宋体", "主体信息字形", "string");
            int.TryParse(getKeyValue("SubjectFontSize", "9", "主体信息字体大小", this.SubjectFontSize.GetTypeCode().ToString()), out this._subjectfontsize);

            // From here on, receipt print flags follow the same pattern; only the keys with
            // default "1" come out true when no row is stored.
            bool.TryParse(getKeyValue("IsAutoPrtList", "1", "是否收银自动打印清单", this.IsAutoPrtList.GetTypeCode().ToString()), out this._isautoprtlist);
            bool.TryParse(getKeyValue("IsPrtGoodCode", "0", "清单是否打印货品编码", this.IsPrtGoodCode.GetTypeCode().ToString()), out this._isprtgoodcode);
            bool.TryParse(getKeyValue("IsPrtOPrice", "1", "打折优惠时是否打印原价", this.IsPrtOPrice.GetTypeCode().ToString()), out this._isprtoprice);
            bool.TryParse(getKeyValue("IsPrtMemGrate", "1", "是否打印会员积分", this.IsPrtMemGrate.GetTypeCode().ToString()), out this._isprtmemgrate);
            bool.TryParse(getKeyValue("IsPrtMemberName", "0", "是否打印会员姓名", this.IsPrtMemberName.GetTypeCode().ToString()), out this._isPrtMemberName);
            bool.TryParse(getKeyValue("IsPrtMemberCardNo", "0", "是否打印会员卡号", this.IsPrtMemberCardNo.GetTypeCode().ToString()), out this._isPrtMemberCardNo);
            bool.TryParse(getKeyValue("IsPrtSeller", "0", "小票是否打印销售员姓名", this.IsPrtSeller.GetTypeCode().ToString()), out this._isprtseller);
            bool.TryParse(getKeyValue("IsPrtSellerCode", "1", "小票是否打印销售员代码", this.IsPrtSellerCode.GetTypeCode().ToString()), out this._isprtsellercode);
            bool.TryParse(getKeyValue("HerbIsPrtPrince", "1", "中药是否不打印价格", this.HerbIsPrtPrince.GetTypeCode().ToString()), out this._herbisprtprince);
            bool.TryParse(getKeyValue("HerbIsPrtStk", "0", "中药是否打印仓位", this.HerbIsPrtStk.GetTypeCode().ToString()), out this._herbisprtstk);
            bool.TryParse(getKeyValue("IsPrtStyleOrigin", "0", "是否打印规格、产地", this.IsPrtStyleOrigin.GetTypeCode().ToString()), out this._isprtstyleorigin);
            bool.TryParse(getKeyValue("IsPrtBtchNoValidPeriod", "0", "是否打印批号、有效期", this.IsPrtBtchNoValidPeriod.GetTypeCode().ToString()), out this._isprtbtchnovalidperiod);
            bool.TryParse(getKeyValue("IsPrtApvNo", "0", "是否打印批准文号", this.IsPrtApvNo.GetTypeCode().ToString()), out this._isprtapvno);
            bool.TryParse(getKeyValue("IsPrtEntp", "0", "是否打印生产企业", this.IsPrtEntp.GetTypeCode().ToString()), out this._isprtentp);
            bool.TryParse(getKeyValue("IsPrtBillNo", "1", "是否打印单号", this.IsPrtBillNo.GetTypeCode().ToString()), out this._isprtbillno);
            bool.TryParse(getKeyValue("IsPrtTempGrade", "0", "打印销售单积分", this.IsPrtTempGrade.GetTypeCode().ToString()), out this._isprttempgrade);
            bool.TryParse(getKeyValue("IsPayType", "0", "小票打印支付类型与金额", this.IsPayType.GetTypeCode().ToString()), out this._ispaytype);
            // Spacing, copy count and split values are ints; with no rows they load as 0, 1 and 1.
            int.TryParse(getKeyValue("IsPrtUpSpan", "0", "小票上间距", this.IsPrtUpSpan.GetTypeCode().ToString()), out this._isprtupspan);
            int.TryParse(getKeyValue("IsPrtNum", "1", "一式几联", this.IsPrtNum.GetTypeCode().ToString()), out this._isprtnum);
            int.TryParse(getKeyValue("IsPrtSplit", "1", "间隔行", this.IsPrtSplit.GetTypeCode().ToString()), out this._isprtsplit);
            bool.TryParse(getKeyValue("IsPrtSpeDrgType", "0", "打印特殊药品分类", this.IsPrtSpeDrgType.GetTypeCode().ToString()), out this._isPrtSpeDrgType);
            bool.TryParse(getKeyValue("IsPrtRX", "0", "打印处方", this.IsPrtRX.GetTypeCode().ToString()), out this._isPrtRX);


            bool.TryParse(getKeyValue("IsMemberPrice", "0", "会员价", this.IsMemberPrice.GetTypeCode().ToString()), out this._isMemberPrice);
            bool.TryParse(getKeyValue("IsPrintHolder", "0", "是否打印明细上市许可持有人", this.IsMemberPrice.GetTypeCode().ToString()), out this._isPrintHolder);
            bool.TryParse(getKeyValue("IsSalePersonCode", "0", "打印销售员代码", this.IsSalePersonCode.GetTypeCode().ToString()), out this._isSalePersonCode);
            bool.TryParse(getKeyValue("IsSalePersonName", "0", "打印销售员名称", this.IsSalePersonName.GetTypeCode().ToString()), out this._isSalePersonName);
            bool.TryParse(getKeyValue("IsPrintName", "0", "中药不打印商品名称", this.IsPrintName.GetTypeCode().ToString()), out this._isPrintName);
            bool.TryParse(getKeyValue("IsTotalIntegral", "0", "小票打印会员累计积分", this.IsTotalIntegral.GetTypeCode().ToString()), out this._isTotalIntegral);
            bool.TryParse(getKeyValue("IsDiscountAmount", "0", "打印优惠金额", this.IsDiscountAmount.GetTypeCode().ToString()), out this._isDiscountAmount);
            bool.TryParse(getKeyValue("IsOriginalPriceAmt", "0", "打印原价总金额", this.IsOriginalPriceAmt.GetTypeCode().ToString()), out this._isOriginalPriceAmt);
            bool.TryParse(getKeyValue("IsPrintDetail", "0", "中药不打印明细", this.IsPrintDetail.GetTypeCode().ToString()), out this._isPrintDetail);
            bool.TryParse(getKeyValue("IsSaleTime", "0", "打印销售时间", this.IsSaleTime.GetTypeCode().ToString()), out this._isSaleTime);
            bool.TryParse(getKeyValue("IsBYBBXType", "0", "打印医保药分类", this.IsBYBBXType.GetTypeCode().ToString()), out this._isBYBBXType);
            bool.TryParse(getKeyValue("IsGoodPrintDetail", "0", "商品不打印明细", this.IsGoodPrintDetail.GetTypeCode().ToString()), out this._isGoodPrintDetail);
            bool.TryParse(getKeyValue("IsPayListType", "0", "小票打印支付明细与金额", this.IsPayListType.GetTypeCode().ToString()), out this._ispaylisttype);
            bool.TryParse(getKeyValue("IsDoesType", "0", "打印剂型", this.IsDoesType.GetTypeCode().ToString()), out this._isDoesType);
            // PrintStyle and BRows default to "0" and "5"; non-integer stored text gives 0.
            int.TryParse(getKeyValue("PrintStyle", "0", "打印方式", this.PrintStyle.GetTypeCode().ToString()), out this._printstyle);
            int.TryParse(getKeyValue("BRows", "5", "切纸行数(并口打印)", this.BRows.GetTypeCode().ToString()), out this._brows);
            // The serial port stays a raw string; with no row it becomes "".
            this._comnum = getKeyValue("ComNum", "", "串口打印端口", "string");
        }

        /// <summary>
        /// 判断读取哪一个
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="DefaultValue"></param>
        /// <param name="Comment"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        private string getKeyValue(string Key, string DefaultValue, string Comment, string Type)
        {
            // hasResult separates a missing key, which takes the default, from a key whose stored
            // value is empty, which returns "".
            bool hasResult = false;
            string result = "";
            // A linear scan over dpList; the first row whose name matches wins, so any later
            // duplicate is ignored.
            foreach (JXC_S_DataParam dp in this.dpList)
            {
                // string.Equals here is case-sensitive and ordinal, so "isCashBox" does not match
                // "IsCashBox". A row whose ColumnName is null makes this call throw
                // NullReferenceException.
                if (dp.ColumnName.Equals(Key))
                {
                    hasResult = true;
                    // An empty or null stored value gives "" and still counts as found. Example:
                    // an "IsCashBox" row with "" returns "", which the Boolean step below turns
                    // into "false".
                    if (string.IsNullOrEmpty(dp.ColumnValue))
                    {
                        result = "";
                        break;
                    }
                    // For the two path keys, each doubled backslash collapses to one, undoing the
                    // doubling in UpdateList. Example: stored C:\\data returns C:\data.
                    if (dp.ColumnName == "MCDBuildFilePath" || dp.ColumnName == "MCDefaultPath")
                    {
                        result = dp.ColumnValue.ToString().Replace("\\\\", "\\");
                        break;
                    }
                    else
                    {
                        result = dp.ColumnValue; break;
                    }
                }
            }
            // Only a missing key uses the caller's default; the default then goes through the same
            // Boolean conversion as stored text.
            if (!hasResult)
            {
                result = DefaultValue;
            }
            // The type matches either "Boolean", as GetTypeCode gives, or "system.boolean" in any
            // case. Only an exact "1" becomes "true"; "0", "", "true" and "True" all become
            // "false", so stored flags must be "1" to read as set.
            if (Type.Equals("Boolean") || Type.ToLower().Equals("system.boolean"))
            {
                if (result.Equals("1")) result = "true";
                else result = "false";
            }
            // Non-Boolean values return as found, and InitField's TryParse calls decide what
            // happens to text they cannot parse.
            return result;
        }

        #endregion

        #region 数据字段集增， 改方法
        /// <summary>
        /// 全部更新
        /// </summary>
        /// <param name="dpList"></param>
        /// <returns></returns>
        public bool InsertList(List<JXC_S_DataParam> dpList)
        {
            return true;
        }
        /// <summary>
        /// 更新字典
        /// </summary>
        /// <returns></returns>
        public bool UpdateList()
        {
            // Reflection gives every public property of the singleton, including session values
            // such as PayMode and MaxSaleNO. Their order comes from reflection, so nothing should
            // depend on row order. Values are read from instance, the same object GetInstance
            // returns.
            PropertyInfo[] pc = instance.GetType().GetProperties();
            // The old rows are discarded, so after this call dpList holds exactly one row per
            // public property, with Comment and ColumnType left unset here.
            this.dpList.Clear();
            foreach (PropertyInfo p in pc)
            {
                JXC_S_DataParam dp = new JXC_S_DataParam();
                dp.ColumnName = p.Name;
                // Flags are stored as "1"/"0", the form getKeyValue converts back. Example:
                // IsCashBox true becomes "1", which later reads back as "true" and so true.
                if (p.PropertyType.ToString().Equals("System.Boolean"))
                {
                    if (p.GetValue(instance, null).ToString().ToLower().Equals("true")) dp.ColumnValue = "1";
                    else dp.ColumnValue = "0";
                }
                else
                {
                    // Other values use ToString, so ints, decimals and dates are written in the
                    // current culture, and InitField parses them back under that culture. A null
                    // string becomes an empty value.
                    object o = p.GetValue(instance, null);
                    if (o != null)
                        if (dp.ColumnName == "MCDefaultPath" || dp.ColumnName == "MCDBuildFilePath") dp.ColumnValue = o.ToString().Replace("\\", "\\\\");
                        else dp.ColumnValue = o.ToString();
                    else
                        dp.ColumnValue = string.Empty;
                }

                // Each property adds exactly one row, and property names are unique within the
                // class, so getKeyValue's first-match rule sees no duplicates from this path.
                this.dpList.Add(dp);
            }
            return true;
        }
        #endregion

        #region 设置参数方法
        public void setValue(string key, string value)
        {
        }
        #endregion

        #region 全局变量定义

        /// <summary> 设置系统开始用户使用BS 的时间   </summary>
        public DateTime StartTime
        {
            // The key "StartTime" links this property to its InitField row; renaming the property
            // would make UpdateList write a key that InitField never reads.
            get { return this._startTime; }
            set { this._startTime = value; }
        }
        /// <summary>
        /// 是否按照倍数销售
        /// </summary>
        public bool IsRatioSale
        {
            // Round-trips under "IsRatioSale": written as "1"/"0" by UpdateList and parsed back by
            // InitField.
            get { return this._isRatioSale; }
            set { this._isRatioSale = value; }
        }
        /// <summary>
        /// 多标签打印
        /// </summary>
        public bool IsMultiPrint
        {
            get { return this._isMultiPrint; }
            set { this._isMultiPrint = value; }
        }
        /// <summary>
        /// 按照特殊药品分类限购
        /// </summary>
        public bool IsSpecialDrugType
        {
            get { return this._isSpecialDrugType; }
            set { this._isSpecialDrugType = value; }
        }

        /// <summary>
        /// 自动带出上一次所选科室、医生、调配员、审方员
        /// </summary>
        public bool IsAutomaticOut
        {
            get { return this._isAutomaticOut; }
            set { this._isAutomaticOut = value; }
        }

        /// <summary>
        /// 可修改打折比例和实收总金额
        /// </summary>
        public bool IsEditSettlementWay
        {
            get { return this._isEditSettlementWay; }
            set { this._isEditSettlementWay = value; }
        }

        /// <summary>
        /// 必须填写处方内容
        /// </summary>
        public bool IsContent
        {
            get { return this._isContent; }
            set { this._isContent = value; }
        }

        /// <summary>
        /// 必须填写处方科室、人员信息
        /// </summary>
        public bool IsRegMessage
        {
            get { return this._isRegMessage; }
            set { this._isRegMessage = value; }
        }

        /// <summary>
        /// 是否允许药师审方
        /// </summary>
        public bool IsPharmacists
        {
            get { return this._isPharmacists; }
            set { this._isPharmacists = value; }
        }

        /// <summary>
        /// 交班小票打印模式
        /// </summary>
        public bool IsFormatA
        {
            // Defaults to true on load, because InitField passes "1" for "IsFormatA".
            get { return this._isFormatA; }
            set { this._isFormatA = value; }
        }

        /// <summary>
        /// 启用处方药
        /// </summary>
        public bool IsEnablePrompt
        {
            get { return this._isEnablePrompt; }
            set { this._isEnablePrompt = value; }
        }

        /// <summary>
        /// 验证零售价是否为0
        /// </summary>
        public bool IsVerifyPrice
        {
            // Defaults to true on load through key "IsVerifyPrice" with default "1".
            get { return this._isVerifyPrice; }
            set { this._isVerifyPrice = value; }
        }
        /// <summary>
        /// 特殊商品效期销售验证 
        /// </summary>
        public bool IsSpecialValidation
        {
            get { return this._isSpecialValidation; }
            set { this._isSpecialValidation = value; }
        }

        /// <summary> 一级监管码是否默认先进先出 </summary>
        public bool SaleBatchPackI
        {
            // Defaults to true on load through key "SaleBatchPackI" with default "1".
            get { return this._salebatchpacki; }
            set { this._salebatchpacki = value; }
        }

        public bool RegBefore
        {
            // Loaded from "RegBefore" with default "0"; the name matches the key, so UpdateList
            // preserves it.
            get { return this._regbefore; }
            set { this._regbefore = value; }
        }
        /// <summary> 作废 </summary>
        public int BRows
        {
            // An int loaded from "BRows" with default "5".
            get { return this._brows; }
            set { this._brows = value; }
        }

        /// <summary>
        /// 近效期提醒(近效期催销时间)
        /// </summary>
        public bool CloseUsefulDate
        {
            get { return this._closeusefuldate; }
            set { this._closeusefuldate = value; }
        }

        /// <summary> 是否按照时间段销售商品会员双倍积分 </summary>
        public bool IsSaleIntegral
        {
            get { return this._isSaleIntegral; }
            set { this._isSaleIntegral = value; }
        }

        /// <summary> 开始时间 </summary>
        public DateTime IsSaleIntegralStartTime
        {
            // DateTime.MinValue unless a stored row parses as a date under the current culture.
            get { return this._isSaleIntegralStartTime; }
            set { this._isSaleIntegralStartTime = value; }
        }

        /// <summary> 结束时间 </summary>
        public DateTime IsSaleIntegralEndTime
        {
            get { return this._isSaleIntegralEndTime; }
            set { this._isSaleIntegralEndTime = value; }
        }

        public bool RegAutoGoodName
        {
            get { return this._regautogoodname; }
            set { this._regautogoodname = value; }
        }
        /// <summary> 作废 </summary>
        public bool HaveStock
        {
            get { return this._havestock; }
            set { this._havestock = value; }
        }
        /// <summary> 该参数已作废，参见 hireSale 获取 </summary>
        public DateTime BillDate
        {
            // Not loaded by InitField; UpdateList still writes it as a "BillDate" row.
            get { return this._billDate; }
            set { this._billDate = value; }
        }
        /// <summary>
        /// 加载时，设置当前人员可以销售的次数有多少次？没有做内存标志
        /// </summary>
        public bool ISNeedNewSale
        {
            // Set true by the constructor; UpdateList writes it under "ISNeedNewSale", but
            // InitField has no key for it.
            get { return this._needNewSale; }
            set { this._needNewSale = value; }
        }
        //支付方式
        public int PayMode
        {
            // Holds PayModeRMP (0) or PayModeCard (1); the constructor starts it on PayModeRMP.
            get { return this._payMode; }
            set { this._payMode = value; }
        }
        public int CashRegisterNO
        {
            // Not part of InitField's keys; it stays 0 until a caller sets it.
            get { return this._CashRegisterNO; }
            set { this._CashRegisterNO = value; }
        }
        /// <summary>
        /// 正常销售=True, 优惠销售=False
        /// </summary>
        public bool IsRetail
        {
            // The constructor sets false; nothing in InitField changes it.
            get { return this._isRetail; }
            set { this._isRetail = value; }
        }
        public bool IsFavourable
        {
            // Backed by _isdiscount, so this property name, not the field name, is the key
            // UpdateList writes.
            get { return this._isdiscount; }
            set { this._isdiscount = value; }
        }
        public string PrintName
        {
            get { return this._printName; }
            set { this._printName = value; }
        }
        /// <summary>
        /// 医保打印票据名称
        /// </summary>
        public string PrintName_YB
        {
            get { return this._printName_YB; }
            set { this._printName_YB = value; }
        }
        /// <summary>
        /// 医保打印票据名称2
        /// </summary>
        public string PrintName_YB2
        {
            get { return this._printName_YB2; }
            set { this._printName_YB2 = value; }
        }
        /// <summary> 医保打印票据名称m_b门诊结算使用 </summary>
        public string PrintName_YB2_Mb
        {
            get { return this._printName_YB2_Mb; }
            set { this._printName_YB2_Mb = value; }
        }
        public string MaxSaleNO
        {
            // Null until set; UpdateList stores null as an empty string.
            get { return this._maxSaleNO; }
            set { this._maxSaleNO = value; }
        }
        public string MaxSuspendNO
        {
            get { return this._maxSuspendNO; }
            set { this._maxSuspendNO = value; }
        }
        /// <summary>
        /// 是否允许负库存销售
        /// </summary>
        public bool SaleCanNgtvStk
        {
            // Loaded from "SaleCanNgtvStk" with default "0", so negative-stock sale is off unless
            // a row holds "1".
            get { return this._salecanngtvstk; }
            set { this._salecanngtvstk = value; }
        }

        /// <summary> 作废 </summary>
        public bool IsPtpIntegral
        {
            get { return this._isptpintegral; }
            set { this._isptpintegral = value; }
        }
        /// <summary>
        /// 处方药销售是否走特价
        /// </summary>
        public bool CanRcpSale
        {
            get { return this._canrcpsale; }
            set { this._canrcpsale = value; }
        }

        /// <summary>
        /// 收银程序可销售处方药
        /// </summary>
        public bool CanSaleRcpDrg
        {
            get { return this._cansalercpdrg; }
            set { this._cansalercpdrg = value; }
        }

        /// <summary>
        /// 处方药是否必须通过登记处方销售
        /// </summary>
        public bool CanRegSaleRcpDrg
        {
            get { return this._canregsalercpdrg; }
            set { this._canregsalercpdrg = value; }
        }

        /// <summary>
        /// 收银员默认销售员
        /// </summary>
        public bool IsSellor
        {
            get { return this._isSellor; }
            set { this._isSellor = value; }
        }

        /// <summary>
        /// 挂单提单销售员默认当前销售员
        /// </summary>
        public bool IsUnSupSellor
        {
            get { return this._isUnSupSellor; }
            set { this._isUnSupSellor = value; }
        }

        /// <summary>
        /// 销售金额带入到收银金额
        /// </summary>
        public bool BringAmtInCash
        {
            get { return this._BringAmtInCash; }
            set { this._BringAmtInCash = value; }
        }

        /// <summary>
        /// 结账完毕直接弹出钱箱
        /// </summary>
        public bool IsCashBox
        {
            get { return this._isCashBox; }
            set { this._isCashBox = value; }
        }

        /// <summary>
        /// 销售端默认医保选择打印小票
        /// </summary>
        public bool IsPrtBill
        {
            get { return this._IsPrtBill; }
            set { this._IsPrtBill = value; }
        }

        /// <summary>
        /// 误差金额显示
        /// </summary>
        public bool IsDisAmount
        {
            get { return this._isDisAmount; }
            set { this._isDisAmount = value; }
        }
        /// <summary>
        /// 销售端先进先出
        /// </summary>
        public bool IsSaleInOut
        {
            get { return this._issaleinout; }
            set { this._issaleinout = value; }
        }

        /// <summary>
        /// 结账清除销售员
        /// </summary>
        public bool IsClearSeller
        {
            get { return this._isClearSeller; }
            set { this._isClearSeller = value; }
        }

        /// <summary>
        /// 积分系数
        /// </summary>
        public decimal GradeRate
        {
            // Decimal from "GradeRate"; text that cannot be parsed leaves 0.
            get { return this._graderate; }
            set { this._graderate = value; }
        }
        /// <summary>
        /// 积分方式--1.满多少积分几分，2.积分系数
        /// </summary>
        public int IntegraiWay
        {
            // Expected to be 1 or 2 per its summary; InitField falls back to 1 when no row exists,
            // and 0 when the text is not an integer.
            get { return this._integraiWay; }
            set { this._integraiWay = value; }
        }
        /// <summary>
        /// 满多少元
        /// </summary>
        public decimal GradeRateYuan
        {
            get { return this._gradeRateYuan; }
            set { this._gradeRateYuan = value; }
        }
        /// <summary>
        /// 积多少分
        /// </summary>
        public decimal GradeRateFen
        {
            get { return this._gradeRateFen; }
            set { this._gradeRateFen = value; }
        }

        /// <summary>
        /// 最多允许的支付类型
        /// </summary>
        public int MaxPayMode
        {
            // Loaded with default 5.
            get { return this._maxpaymode; }
            set { this._maxpaymode = value; }
        }

        /// <summary> 生日前几天 </summary>
        public int BirthDayBefor
        {
            // Loaded with default 7; an empty stored value gives 0.
            get { return this._birthDayBefor; }
            set { this._birthDayBefor = value; }
        }

        /// <summary> 生日后几天 </summary>
        public int BirthDayAfter
        {
            get { return this._birthDayAfter; }
            set { this._birthDayAfter = value; }
        }

        /// <summary>
        /// 清单中文标题
        /// </summary>
        public string ChnTitle
        {
            get { return this._chntitle; }
            set { this._chntitle = value; }
        }
        /// <summary>
        /// 清单英文标题
        /// </summary>
        public string EngTitle
        {
            get { return this._engtitle; }
            set { this._engtitle = value; }
        }
        /// <summary>
        /// 标题字形
        /// </summary>
        public string TitleFontStyle
        {
            get { return this._titlefontstyle; }
            set { this._titlefontstyle = value; }
        }
        /// <summary>
        /// 标题字体大小
        /// </summary>
        public int TitleFontSize
        {
            // Parsed from "TitleFontSize"; with no row it becomes 9, and with non-integer text it
            // becomes 0.
            get { return this._titlefontsize; }
            set { this._titlefontsize = value; }
        }
        /// <summary>
        /// 中文尾标
        /// </summary>
        public string ChnTailTag
        {
            get { return this._chntailtag; }
            set { this._chntailtag = value; }
        }
        /// <summary>
        /// 英文尾标
        /// </summary>
        public string EngTailTag
        {
            get { return this._engtailtag; }
            set { this._engtailtag = value; }
        }
        /// <summary>
        /// 尾标字形
        /// </summary>
        public string TailTagFontStyle
        {
            get { return this._tailtagfontstyle; }
            set { this._tailtagfontstyle = value; }
        }
        /// <summary>
        /// 尾标字体大小
        /// </summary>
        public int TailTagFontSize
        {
            get { return this._tailtagfontsize; }
            set { this._tailtagfontsize = value; }
        }
        /// <summary>
        /// 广告语
        /// </summary>
        public string AdMsg
        {
            get { return this._admsg; }
            set { this._admsg = value; }
        }
        /// <summary>
        /// 广告语字形
        /// </summary>
        public string AdMsgFontStyle
        {
            get { return this._admsgfontstyle; }
            set { this._admsgfontstyle = value; }
        }
        /// <summary>
        /// 广告语字体大小
        /// </summary>
        public int AdMsgFontSize
        {
            get { return this._admsgfontsize; }
            set { this._admsgfontsize = value; }
        }
        /// <summary>
        /// 主体信息字形
        /// </summary>
        public string SubjectFontStyle
        {
            get { return this._subjectfontstyle; }
            set { this._subjectfontstyle = value; }
        }
        /// <summary>
        /// 主体信息字体大小
        /// </summary>
        public int SubjectFontSize
        {
            get { return this._subjectfontsize; }
            set { this._subjectfontsize = value; }
        }
        /// <summary>
        /// 是否收银自动打印清单
        /// </summary>
        public bool IsAutoPrtList
        {
            get { return this._isautoprtlist; }
            set { this._isautoprtlist = value; }
        }
        /// <summary>
        /// 清单是否打印货品编码
        /// </summary>
        public bool IsPrtGoodCode
        {
            get { return this._isprtgoodcode; }
            set { this._isprtgoodcode = value; }
        }
        /// <summary>
        /// 打折优惠是否打印原价
        /// </summary>
        public bool IsPrtOPrice
        {
            get { return this._isprtoprice; }
            set { this._isprtoprice = value; }
        }
        /// <summary>
        /// 打印会员积分
        /// </summary>
        public bool IsPrtMemGrate
        {
            get { return this._isprtmemgrate; }
            set { this._isprtmemgrate = value; }
        }
        /// <summary>
        /// 打印会员姓名
        /// </summary>
        public bool IsPrtMemberName
        {
            get { return this._isPrtMemberName; }
            set { this._isPrtMemberName = value; }
        }

        /// <summary>
        /// 打印会员卡号
        /// </summary>
        public bool IsPrtMemberCardNo
        {
            get { return this._isPrtMemberCardNo; }
            set { this._isPrtMemberCardNo = value; }
        }

        /// <summary>
        /// 打印销售员姓名
        /// </summary>
        public bool IsPrtSeller
        {
            get { return this._isprtseller; }
            set { this._isprtseller = value; }
        }

        /// <summary>
        /// 打印销售员代码
        /// </summary>
        public bool IsPrtSellerCode
        {
            get { return this._isprtsellercode; }
            set { this._isprtsellercode = value; }
        }

        /// <summary>
        /// 中药是否不打印价格
        /// </summary>
        public bool HerbIsPrtPrince
        {
            get { return this._herbisprtprince; }
            set { this._herbisprtprince = value; }
        }

        /// <summary>
        /// 中药是否打印仓位
        /// </summary>
        public bool HerbIsPrtStk
        {
            get { return this._herbisprtstk; }
            set { this._herbisprtstk = value; }
        }

        /// <summary>
        /// 小票打印规格、产地
        /// </summary>
        public bool IsPrtStyleOrigin
        {
            get { return this._isprtstyleorigin; }
            set { this._isprtstyleorigin = value; }
        }
        /// <summary>
        /// 小票打印批号、有效期
        /// </summary>
        public bool IsPrtBtchNoValidPeriod
        {
            get { return this._isprtbtchnovalidperiod; }
            set { this._isprtbtchnovalidperiod = value; }
        }
        /// <summary>
        /// 小票打印批准文号
        /// </summary>
        public bool IsPrtApvNo
        {
            get { return this._isprtapvno; }
            set { this._isprtapvno = value; }
        }
        /// <summary>
        /// 小票打印生产企业
        /// </summary>
        public bool IsPrtEntp
        {
            get { return this._isprtentp; }
            set { this._isprtentp = value; }
        }
        /// <summary>
        /// 小票打印单号
        /// </summary>
        public bool IsPrtBillNo
        {
            get { return this._isprtbillno; }
            set { this._isprtbillno = value; }
        }
        /// <summary>
        /// 打印销售单积分
        /// </summary>
        public bool IsPrtTempGrade
        {
            get { return this._isprttempgrade; }
            set { this._isprttempgrade = value; }
        }
        /// <summary>
        /// 打印小票打印会员累计积分
        /// </summary>
        public bool IsTotalIntegral
        {
            get { return this._isTotalIntegral; }
            set { this._isTotalIntegral = value; }
        }
        /// <summary>
        /// 小票打印支付类型与金额
        /// </summary>
        public bool IsPayType
        {
            get { return this._ispaytype; }
            set { this._ispaytype = value; }
        }
        /// <summary>
        /// 小票打印支付明细与金额
        /// </summary>
        public bool IsPayListType
        {
            get { return this._ispaylisttype; }
            set { this._ispaylisttype = value; }
        }
        /// <summary>
        /// 小票上间距
        /// </summary>
        public int IsPrtUpSpan
        {
            get { return this._isprtupspan; }
            set { this._isprtupspan = value; }
        }
        /// <summary>
        /// 一式几联
        /// </summary>
        public int IsPrtNum
        {
            // Loaded from "IsPrtNum" with default "1".
            get { return this._isprtnum; }
            set { this._isprtnum = value; }
        }
        /// <summary>
        /// 间隔行
        /// </summary>
        public int IsPrtSplit
        {
            // Loaded from "IsPrtSplit" with default "1".
            get { return this._isprtsplit; }
            set { this._isprtsplit = value; }
        }
        /// <summary>
        /// 打印方式
        /// </summary>
        public int PrintStyle
        {
            get { return this._printstyle; }
            set { this._printstyle = value; }
        }
        /// <summary>
        /// 串口打印端口
        /// </summary>
        public string ComNum
        {
            get { return this._comnum; }
            set { this._comnum = value; }
        }
        /// <summary>
        /// 优惠价不低于成本价
        /// </summary>
        public bool SaleFavorableBuyIn
        {
            // With no stored row InitField makes this true, because its default there is "1".
            get { return this._salefavorablebuyin; }
            set { this._salefavorablebuyin = value; }
        }
        /// <summary>
        /// 是否启用信用卡及多币种结账
        /// </summary>
        public bool IsCreditCard
        {
            get { return this._iscreditcard; }
            set { this._iscreditcard = value; }
        }
        /// <summary>
        /// 结账是否自动填写金额
        /// </summary>
        public bool IsAutoSum
        {
            // Defaults to true on load through key "IsAutoSum" with default "1".
            get { return this._isautosum; }
            set { this._isautosum = value; }
        }
        /// <summary>
        /// 启用处方医生报单密码
        /// </summary>
        public bool UserIsDoctor
        {
            get { return this._userisdoctor; }
            set { this._userisdoctor = value; }
        }
        #region 打印特殊药品分类
        /// <summary>
        /// 打印特殊药品分类
        /// </summary>
        public bool IsPrtSpeDrgType
        {
            get
            {
                return this._isPrtSpeDrgType;
            }
            set
            {
                this._isPrtSpeDrgType = value;
            }
        }
        #endregion

        #region 打印处方
        /// <summary>
        /// 打印处方
        /// </summary>
        public bool IsPrtRX
        {
            get
            {
                return this._isPrtRX;
            }
            set
            {
                this._isPrtRX = value;
            }
        }
        #endregion

        /// <summary> 选择批号销售 </summary>
        public bool IsSltBatchNoSale
        {
            get { return this._issltbatchnosale; }
            set { this._issltbatchnosale = value; }
        }

        /// <summary> 提示会员生日 </summary>
        public bool IsBirthDay
        {
            get { return this._isBirthDay; }
            set { this._isBirthDay = value; }
        }

        #region 会员价是否启用
        /// <summary>
        /// 会员价
        /// </summary>
        public bool IsMemberPrice
        {
            // Round-trips under "IsMemberPrice"; false unless a stored row holds "1".
            get { return _isMemberPrice; }
            set { _isMemberPrice = value; }
        }
        #endregion
        #region 商品明细是否打印
        /// <summary>
        /// 商品明细是否打印
        /// </summary>
        public bool IsGoodPrintDetail
        {
            get { return _isGoodPrintDetail; }
            set { _isGoodPrintDetail = value; }
        }

        #endregion
        #region 销售时间是否打印
        /// <summary>
        /// 销售时间
        /// </summary>
        public bool IsSaleTime
        {
            get { return _isSaleTime; }
            set { _isSaleTime = value; }
        }
        #endregion

        #region 剂型是否打印
        /// <summary>
        /// 剂型
        /// </summary>
        public bool IsDoesType
        {
            get { return _isDoesType; }
            set { _isDoesType = value; }
        }
        #endregion

        #region 是否打印医保药分类
        /// <summary>
        /// 是否打印医保药分类
        /// </summary>
        public bool IsBYBBXType
        {
            get { return _isBYBBXType; }
            set { _isBYBBXType = value; }
        }
        #endregion

        #region 是否打印优惠金额
        /// <summary>
        /// 优惠金额
        /// </summary>
        public bool IsDiscountAmount
        {
            get { return _isDiscountAmount; }
            set { _isDiscountAmount = value; }
        }
        #endregion

        #region 是否打印原价总金额
        /// <summary>
        /// 原价总金额
        /// </summary>
        public bool IsOriginalPriceAmt
        {
            get { return _isOriginalPriceAmt; }
            set { _isOriginalPriceAmt = value; }
        }
        #endregion

        #region 销售员代码
        /// <summary>
        /// 销售员代码
        /// </summary>
        public bool IsSalePersonCode
        {
            get { return _isSalePersonCode; }
            set { _isSalePersonCode = value; }
        }
        #endregion

        #region 销售员姓名
        /// <summary>
        /// 销售员姓名
        /// </summary>
        public bool IsSalePersonName
        {
            get { return _isSalePersonName; }
            set { _isSalePersonName = value; }
        }
        #endregion

        #region 中药不打印商品名称
        /// <summary>
        /// 中药不打印商品名称
        /// </summary>
        public bool IsPrintName
        {
            get { return _isPrintName; }
            set { _isPrintName = value; }
        }
        #endregion

        #region 中药不打印明细
        /// <summary>
        /// 中药不打印明细
        /// </summary>
        public bool IsPrintDetail
        {
            get
            {
                return _isPrintDetail;
            }
            set
            {
                _isPrintDetail = value;
            }
        }
        #endregion

        /// <summary>
        /// 使用二代身份证阅读器
        /// </summary>
        public bool IsUseIdentityRead
        {
            get
            {
                return _isUseIdentityRead;
            }

            set
            {
                _isUseIdentityRead = value;
            }
        }

        #region 打印余额
        /// <summary>
        /// 打印余额
        /// </summary>
        public bool IsMemberAmt
        {
            get { return _isMemberAmt; }
            set { _isMemberAmt = value; }
        }
        #endregion

        #region 启用扩展打印
        /// <summary>
        /// 启用扩展打印
        /// </summary>
        public bool IsUseFstreport
        {
            get { return this._isUseFstreport; }
            set { this._isUseFstreport = value; }
        }
        #endregion

        #region 读卡器端口
        /// <summary>
        /// 读卡器端口
        /// </summary>
        public string YbPort
        {
            get
            {
                // Starts as "AUTO" from the field initializer, but once InitField runs it holds
                // the stored text, or "" when no "YbPort" row exists.
                return this._YbPort;
            }

            set
            {
                this._YbPort = value;
            }
        }
        #endregion

        #region 打印上市许可持有人
        /// <summary>
        /// 打印上市许可持有人
        /// </summary>
        public bool IsPrintHolder
        {
            get
            {
                // Loaded from key "IsPrintHolder" with default "0", so it is false unless a stored
                // row holds "1".
                return _isPrintHolder;
            }

            set
            {
                _isPrintHolder = value;
            }
        }
        #endregion

        #endregion
    }
}
