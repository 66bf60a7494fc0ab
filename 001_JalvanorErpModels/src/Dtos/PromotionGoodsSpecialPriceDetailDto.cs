/*
 * Defines FreeSql-annotated data carriers for promotions: a per-goods special-price row, a
 * promotion header, and order-level discount and gift rows. Every class here is marked so that
 * FreeSql will not create or alter a table for it. The discount and gift rows hold a
 * PromotionMainEntity in PromotionInfo. They expose that header's fields through read-only
 * properties that FreeSql ignores, so those values come from whatever entity is attached when they
 * are read. The goods row combines the full product profile with promotion prices, sale limits and
 * order identifiers, and it implements IOrderDetailEntity.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;
namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// FreeSql's DisableSyncStructure stops CodeFirst from creating or altering a table for this
    /// type. Most string properties default to "" so bindings see an empty string rather than null.
    /// GoodCode, OrderNo and BatchNo have no initializer, so they start as null.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PromotionGoodsSpecialPriceDetailDto : BaseDto, IOrderDetailEntity
    {
        /// <summary>
        /// 商品条码
        /// </summary>
        public virtual string GoodCode { get; set; }
        /// <summary>
        /// Virtual so that a derived type can override it. GoodCode, ProductName, Factory,
        /// FactoryAddress, Spec, PackageSpec, Aprvno, Holder, OrderNo, OrderType, BatchNo and
        /// PromotionId are virtual as well; the other properties are not.
        /// </summary>
        [Description("商品名称")]
        public virtual string GoodName { get; set; } = string.Empty;
        [Description("通用名")]
        public virtual string ProductName { get; set; } = string.Empty;
        /// <summary>
        /// Nullable with no default, so null means no standard type has been assigned, which is
        /// different from any GoodsType value.
        /// </summary>
        [Description("商品标准类型")]
        public GoodsType? GoodType { get; set; }
        [Description("条形码")]
        public string GoodBarCode { get; set; } = string.Empty;
        [Description("生产厂家")]
        public virtual string Factory { get; set; } = string.Empty;
        [Description("生产地址")]
        public virtual string FactoryAddress { get; set; } = string.Empty;
        [Description("助记码")]
        public string DoCode { get; set; } = string.Empty;
        [Description("剂型")]
        public string Dosform { get; set; } = string.Empty;
        [Description("品牌")]
        public string Brand { get; set; } = string.Empty;
        [Description("规格")]
        public virtual string Spec { get; set; } = string.Empty;
        [Description("最小制剂单位")]
        public string MinPrepUnit { get; set; } = string.Empty;
        [Description("包装规格")]
        public virtual string PackageSpec { get; set; } = string.Empty;
        [Description("批准文号")]
        public virtual string Aprvno { get; set; } = string.Empty;
        [Description("上市许可持有人")]
        public virtual string Holder { get; set; } = string.Empty;
        [Description("商品单位")]
        public string Unit { get; set; } = string.Empty;
        /// <summary>
        /// A plain int with no enum or default, so it reads 0 until it is set.
        /// </summary>
        [Description("药品/器械分类")]
        public int DrugType { get; set; }
        /// <summary>
        /// Nullable, so "not given" (null) stays distinct from a package quantity of 0.
        /// </summary>
        [Description("包装数量")]
        public int? PackageQty { get; set; }
        [Description("商品ABC分类")]
        public string AbcClsfication { get; set; } = string.Empty;
        [Description("商品库存数量")]
        public int StockQuantity { get; set; }
        /// <summary>
        /// Held apart from StockQuantity; this class does not keep the two in step through
        /// ChaiLingRate.
        /// </summary>
        [Description("商品拆零库存数量")]
        public int ChaiLingStockQuantity { get; set; }
        /// <summary>
        /// SalePrice and ChaiLingSalePrice are non-nullable and read 0 when unset. MemberPrice,
        /// MinSalePrice and the two last purchase prices are nullable, so null means no value
        /// rather than a price of 0.
        /// </summary>
        [Description("商品价格")]
        public decimal SalePrice { get; set; }
        [Description("会员价")]
        public decimal? MemberPrice { get; set; }
        [Description("最低售价")]
        public decimal? MinSalePrice { get; set; }
        [Description("最新进价")]
        public decimal? LastBuyinPrice { get; set; }
        [Description("最新拆零进价")]
        public decimal? LastChaiLingBuyinPrice { get; set; }
        [Description("商品拆零售价")]
        public decimal ChaiLingSalePrice { get; set; }
        [Description("商品拆零单位")]
        public string ChaiLingUnit { get; set; } = string.Empty;
        [Description("是否允许拆零")]
        public bool IsAllowChaiLing { get; set; }
        /// <summary>
        /// Nullable even when IsAllowChaiLing is true, because nothing here ties the flag to having
        /// a rate.
        /// </summary>
        [Description("拆零转换比")]
        public int? ChaiLingRate { get; set; }
        [Description("限购数量")]
        public int? LimitQuantity { get; set; }
        [Description("预警库存数量")]
        public int? WarningStockQuantity { get; set; }
        /// <summary>
        /// Together with UsefulTimeUnit "月" and UsefulAndMftTimeAccuracy "日", a new instance
        /// describes a 36-month shelf life recorded to the day until a caller overwrites it.
        /// </summary>
        [Description("有效期时长")]
        public int UsefulTimeLen { get; set; } = 36;
        [Description("有效期时间单位")]
        public string UsefulTimeUnit { get; set; } = "月";
        [Description("时间精度")]
        public string UsefulAndMftTimeAccuracy { get; set; } = "日";
        [Description("所属经营范围")]
        public string BusinessScope { get; set; } = string.Empty;
        [Description("是否完成首营登记")]
        public bool IsFirstApvRegistered { get; set; }
        [Description("储存条件")]
        public string StorageCondition { get; set; } = string.Empty;
        [Description("生产企业许可证号")]
        public string ManufacturerLicenseNo { get; set; } = string.Empty;
        [Description("养护方式")]
        public string MaintenanceMethod { get; set; } = string.Empty;
        /// <summary>
        /// Both POS edit flags are nullable bools, so each has three states: true, false and null
        /// (not set).
        /// </summary>
        [Description("是否允许销售时临时调整价格")]
        public bool? IsAllowPosEditSalePrice { get; set; }
        [Description("是否允许销售时调整打折比例")]
        public bool? IsAllowPosEditDiscount { get; set; }
        [Description("是否进口药品")]
        public bool? IsImportedDrug { get; set; }
        [Description("本位码")]
        public string GbCode { get; set; } = string.Empty;
        [Description("标准码")]
        public string StdCode { get; set; } = string.Empty;
        [Description("追溯标识码")]
        public string DICode { get; set; } = string.Empty;
        [Description("检测报告编号")]
        public string QualityReportNo { get; set; } = string.Empty;
        /// <summary>
        /// 积分系数
        /// </summary>
        [Description("积分系数")]
        public decimal? PointRate { get; set; }
        [Description("是否启用提成")]
        public bool? IsUseCommission { get; set; }
        /// <summary>
        /// CommissionFixedAmount, CommissionSalesPriceRate and CommissionProfitRate are independent
        /// nullable values; this class does not restrict them to the one that matches
        /// CommissionType.
        /// </summary>
        [Description("提成方式类别")]
        public CommissionType? CommissionType { get; set; }
        [Description("固定提成金额值")]
        public decimal? CommissionFixedAmount { get; set; }
        [Description("按销售价格提成比例值")]
        public decimal? CommissionSalesPriceRate { get; set; }
        [Description("按销售利润提成比例值")]
        public decimal? CommissionProfitRate { get; set; }
        [Description("批准文号有效期至")]
        public DateTime? AprvnoExpiryDate { get; set; }
        /// <summary>
        /// Max and min stock are both nullable, and no check here keeps MinStockQuantity at or
        /// below MaxStockQuantity.
        /// </summary>
        [Description("最大库存数量")]
        public int? MaxStockQuantity { get; set; }
        [Description("最小库存数量")]
        public int? MinStockQuantity { get; set; }
        [Description("是否完成医保对码")]
        public bool? IsMedicalInsuranceMapped { get; set; }
        /// <summary>
        /// The medical-insurance text fields default to "" rather than null, the same as most
        /// strings in this class.
        /// </summary>
        [Description("医保标准代码")]
        public string MedicalInsuranceCode { get; set; } = string.Empty;
        [Description("医保品名")]
        public string MedicalInsuranceName { get; set; } = string.Empty;
        [Description("医保生产厂家名")]
        public string MedicalInsuranceFactory { get; set; } = string.Empty;
        [Description("医保处方用药分类")]
        public string MedicalInsurancePrescriptionCategory { get; set; } = string.Empty;
        [Description("医保药品分类")]
        public string MedicalInsuranceDrugCategory { get; set; } = string.Empty;
        [Description("已完成对照上传的医保代码")]
        public string ProjectCode { get; set; } = string.Empty;
        [Description("是否四类药")]
        public bool? IsFourCategoryDrug { get; set; }
        [Description("是否限制性用药")]
        public bool? IsRestrictedDrug { get; set; }
        [Description("是否为标准信息")]
        public bool? IsStandardInfo { get; set; }
        [Description("用法用量")]
        public string EachDos { get; set; } = string.Empty;
        [Description("适应症")]
        public string EfccAtd { get; set; } = string.Empty;
        [Description("禁忌药品")]
        public string ContraindicatedDrugs { get; set; } = string.Empty;
        [Description("注意事项")]
        public string Precautions { get; set; } = string.Empty;
        [Description("特殊商品类型")]
        public string SpecialGoodsType { get; set; } = string.Empty;
        /// <summary>
        /// Declared nullable but initialised to GoodsStatus.Normal, so it is null only when a
        /// caller explicitly assigns null.
        /// </summary>
        [Description("状态")]
        public GoodsStatus? GoodsState { get; set; }=GoodsStatus.Normal;
        /// <summary>
        /// 订单编号(可以是采购进货单,销售单,赠送单,也可以是借用单)
        /// </summary>
        public virtual string OrderNo { get; set; }
        /// <summary>
        /// 订单类型
        /// </summary>
        [Description("订单类型")]
        public virtual OrderType OrderType { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public virtual string BatchNo { get; set; }
        /// <summary>
        /// Defaults to "" rather than null, unlike OrderNo and BatchNo. Nothing here checks it
        /// against PromotionInfo.
        /// </summary>
        public virtual string PromotionId { get; set; } = string.Empty;
        /// <summary>
        /// 促销价
        /// </summary>
        public decimal PromotionPrice { get; set; } = 0;
        /// <summary>
        /// 会员促销价
        /// </summary>
        public decimal MemberPromotionPrice { get; set; } = 0;

        /// <summary>
        /// 促销折扣比
        /// </summary>
        public decimal PromotionRate { get; set; } = 100;
        /// <summary>
        /// 会员折扣比
        /// </summary>
        public decimal MemberPromotionRate { get; set; } = 100;

        /// <summary>
        /// 促销商品可销售数量
        /// </summary>
        public int PromotionNumber { get; set; } = 0;
        /// <summary>
        /// 已销售数量
        /// </summary>
        public int CumulativeNumber { get; set; } = 0;
        /// <summary>
        /// 可售时间段,每天
        /// </summary>
        public int CardDayNumber { get; set; } = 0;
        /// <summary>
        /// 可售时间段,每周
        /// </summary>
        public int CardWeekNumber { get; set; } = 0;
        /// <summary>
        /// 可售时间段,每月
        /// </summary>
        public int CardMonthNumber { get; set; } = 0;
        /// <summary>
        /// Starts as a new PromotionMainEntity, so reads see an empty header instead of null.
        /// Unlike the same property on the discount and gift rows, it has no IsIgnore attribute.
        /// </summary>
        public PromotionMainEntity PromotionInfo { get; set; } = new PromotionMainEntity();
        /// <summary>
        /// A plain int that reads 0 until set; this class does not number rows itself.
        /// </summary>
        [Description("行号")]
        public int Index { get; set; }

    }
    /// <summary>
    /// A new header covers every date and time. IsAllDate and IsAllTime start true, StartDate is
    /// DateTime.Today captured at construction, and EndDate is a fixed far-future date. StartTime
    /// and EndTime have no initializer and start null, while MonthPromotionDays and
    /// WeekPromotionDays start as "". OperatorName is marked IsIgnore, so FreeSql neither reads nor
    /// writes a column for it.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PromotionMainDto : BaseOrderMainWithAuditDto
    {
        /// <summary>
        /// 促销名称
        /// </summary>
        public string PromotionName { get; set; } = string.Empty;
        /// <summary>
        /// 是否执行促销
        /// </summary>
        public bool IsExecute { get; set; }
        /// <summary>
        /// 促销类型
        /// </summary>
        public PromotionType PromotionType { get; set; }

        /// <summary>
        /// 是否全日期
        /// </summary>
        public bool IsAllDate { get; set; } = true;
        /// <summary>
        /// 促销开始日期
        /// </summary>
        public DateTime StartDate { get; set; } = DateTime.Today;
        /// <summary>
        /// 促销结束日期
        /// </summary>
        public DateTime EndDate { get; set; } = new DateTime(2099, 01, 01);
        /// <summary>
        /// 全时段
        /// </summary>
        public bool IsAllTime { get; set; } = true;
        /// <summary>
        /// 执行时间段开始时间
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// 执行时间段结束时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 每月指定执行日期
        /// </summary>
        public string MonthPromotionDays { get; set; } = string.Empty;

        /// <summary>
        /// 每周指定执行日期
        /// 示例：周一周二周日--(1,2,7)
        /// </summary>
        public string WeekPromotionDays { get; set; } = string.Empty;
        /// <summary>
        /// 是否启用批次效期
        /// </summary>
        public bool IsUseGoodsBatch { get; set; }
        /// <summary>
        /// 是否只限会员使用
        /// </summary>
        public bool IsMemberOnly { get; set; }
        /// <summary>
        /// 可使用会员价格
        /// </summary>
        public bool IsAllowMemberPrice { get; set; }
        /// <summary>
        /// 只用于充值金额的订单
        /// </summary>
        public bool IsAllowSpecialPrice { get; set; }
        /// <summary>
        /// 是否使用促销价格与会员价中较低一项
        /// </summary>
        public bool IsUseMinPromotionPrice { get; set; }
        /// <summary>
        /// 是否整单赠
        /// </summary>
        public bool IsBillGift { get; set; }
        /// <summary>
        /// 是否使用固定搭配商品
        /// </summary>
        public bool IsSetGoodsList { get; set; }

        /// <summary>
        /// 复购限制类型
        /// </summary>
        public int SpecialRestrictionType { get; set; }

        /// <summary>
        /// 订单金额
        /// </summary>
        public decimal TotalPrice { get; set; }

        /// <summary>
        /// 创建人Id
        /// </summary>
        [Description("创建人Id")]
        public virtual string OperatorId { get; set; } = string.Empty;

        /// <summary>
        /// 创建人
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("创建人")]
        public virtual string OperatorName { get; set; }
    }
    /// <summary>
    /// One order-level discount row, tied to a promotion by PromotionId. DiscountRate and
    /// MemberDiscountRate start at 100 and DiscountType starts at 1. The properties below that read
    /// PromotionInfo supply the header values without storing them.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PromotionOrderDiscountDetailDto : BaseDto
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 促销Id
        /// </summary>
        public string PromotionId { get; set; } = string.Empty;
        /// <summary>
        /// 满足最低订单金额处理
        /// </summary>
        public decimal MinOrderAmount { get; set; }
        /// <summary>
        /// 满足最高订单金额处理
        /// </summary>
        public decimal MaxOrderAmount { get; set; }
        /// <summary>
        /// 订单折扣比
        /// </summary>
        public decimal DiscountRate { get; set; } = 100;
        /// <summary>
        /// 会员折扣比
        /// </summary>
        public decimal MemberDiscountRate { get; set; } = 100;
        /// <summary>
        /// 订单优惠金额
        /// </summary>
        public decimal DiscountAmount { get; set; }
        /// <summary>
        /// 折扣类型 1折扣率 2折让额
        /// </summary>
        public int DiscountType { get; set; } = 1;
        /// <summary>
        /// A read-only pass-through that FreeSql ignores, like every PromotionInfo property below
        /// it. Each one reads PromotionInfo when accessed, so replacing PromotionInfo changes all
        /// of them at once. Assigning null to PromotionInfo makes any of them throw
        /// NullReferenceException.
        /// </summary>
        [Column(IsIgnore = true)]
        public string PromotionName => PromotionInfo.PromotionName;
        [Column(IsIgnore = true)]
        public PromotionType PromotionType => PromotionInfo.PromotionType;
        [Column(IsIgnore = true)]
        public bool IsExecute => PromotionInfo.IsExecute;
        [Column(IsIgnore = true)]
        public DateTime StartDate => PromotionInfo.StartDate;
        [Column(IsIgnore = true)]
        public DateTime EndDate => PromotionInfo.EndDate;
        /// <summary>
        /// Returns PromotionInfo.IsAllTime under another name, so its value is exactly the header's
        /// all-time flag.
        /// </summary>
        [Column(IsIgnore = true)]
        public bool IsTimePromotion => PromotionInfo.IsAllTime;
        [Column(IsIgnore = true)]
        public string StartTime => PromotionInfo.StartTime;
        [Column(IsIgnore = true)]
        public string EndTime => PromotionInfo.EndTime;
        /// <summary>
        /// Passes MonthPromotionDays through unparsed under another name; WeekPromotion below does
        /// the same with WeekPromotionDays.
        /// </summary>
        [Column(IsIgnore = true)]
        public string MonthPromotion => PromotionInfo.MonthPromotionDays;


        [Column(IsIgnore = true)]
        public string WeekPromotion => PromotionInfo.WeekPromotionDays;

        [Column(IsIgnore = true)]
        public bool IsBillGift => PromotionInfo.IsBillGift;
        [Column(IsIgnore = true)]
        public bool IsSetGoodList => PromotionInfo.IsSetGoodsList;
        [Column(IsIgnore = true)]
        public int SpecialRestrictionType => PromotionInfo.SpecialRestrictionType;
        /// <summary>
        /// This is the header's TotalPrice, not a total computed for this discount row.
        /// </summary>
        [Column(IsIgnore = true)]
        public decimal TotalPrice => PromotionInfo.TotalPrice;
        /// <summary>
        /// These four have no IsIgnore, so FreeSql maps them like ordinary columns. They are set by
        /// callers, not derived from PromotionInfo.
        /// </summary>
        public bool IsChecked { get; set; }
        public bool IsMember { get; set; }
        public decimal OriginalPrice { get; set; }
        /// <summary>
        /// OriginalPrice and DiscountedPrice are stored values; this class does not compute either
        /// of them from DiscountRate, DiscountType or DiscountAmount.
        /// </summary>
        public decimal DiscountedPrice { get; set; }
        /// <summary>
        /// Virtual and ignored by FreeSql, so it is never filled from a column. It starts as an
        /// empty PromotionMainEntity so that the pass-throughs above return that entity's defaults
        /// instead of throwing.
        /// </summary>
        [Column(IsIgnore = true)]
        public virtual PromotionMainEntity PromotionInfo { get; set; } = new PromotionMainEntity();
    }
    /// <summary>
    /// One gift rule row for an order promotion. GiftQuantity starts at 1 and GiftTotalValue at 0.
    /// Header fields come through PromotionInfo in the same way as on the discount row.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PromotionOrderGiftDetailDto : BaseDto
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 促销Id
        /// </summary>
        public string PromotionId { get; set; } = string.Empty;
        /// <summary>
        /// 满足最低订单金额处理
        /// </summary>
        public decimal MinOrderAmount { get; set; }
        /// <summary>
        /// 赠送商品编码
        /// </summary>
        public string GiftGoodCode { get; set; } = string.Empty;
        /// <summary>
        /// 赠送数量
        /// </summary>
        public int GiftQuantity { get; set; } = 1;
        /// <summary>
        /// 赠送商品总价值
        /// </summary>
        public decimal GiftTotalValue { get; set; }
        /// <summary>
        /// Uses the same pattern as the discount row: read-only, ignored by FreeSql, evaluated
        /// against PromotionInfo on each access, and throwing NullReferenceException if
        /// PromotionInfo is null.
        /// </summary>
        [Column(IsIgnore = true)]
        public string PromotionName => PromotionInfo.PromotionName;
        [Column(IsIgnore = true)]
        public PromotionType PromotionType => PromotionInfo.PromotionType;
        [Column(IsIgnore = true)]
        public bool IsExecute => PromotionInfo.IsExecute;
        [Column(IsIgnore = true)]
        public DateTime StartDate => PromotionInfo.StartDate;
        [Column(IsIgnore = true)]
        public DateTime EndDate => PromotionInfo.EndDate;
        /// <summary>
        /// Mirrors PromotionInfo.IsAllTime despite its name.
        /// </summary>
        [Column(IsIgnore = true)]
        public bool IsTimePromotion => PromotionInfo.IsAllTime;
        [Column(IsIgnore = true)]
        public string StartTime => PromotionInfo.StartTime;
        [Column(IsIgnore = true)]
        public string EndTime => PromotionInfo.EndTime;
        [Column(IsIgnore = true)]
        public string MonthPromotion => PromotionInfo.MonthPromotionDays;
        [Column(IsIgnore = true)]
        public string WeekPromotion => PromotionInfo.WeekPromotionDays;
        [Column(IsIgnore = true)]
        public bool IsBillGift => PromotionInfo.IsBillGift;
        [Column(IsIgnore = true)]
        public bool IsSetGoodList => PromotionInfo.IsSetGoodsList;
        [Column(IsIgnore = true)]
        public int SpecialRestrictionType => PromotionInfo.SpecialRestrictionType;
        /// <summary>
        /// The header's TotalPrice, not a value specific to this gift row.
        /// </summary>
        [Column(IsIgnore = true)]
        public decimal TotalPrice => PromotionInfo.TotalPrice;
        /// <summary>
        /// From here on the properties are plain, mapped and without initializers, so the strings
        /// start as null rather than "".
        /// </summary>
        public bool IsChecked { get; set; }
        public bool IsMember { get; set; }
        /// <summary>
        /// Goods details stored next to GiftGoodCode; nothing in this class keeps GoodCode equal to
        /// GiftGoodCode.
        /// </summary>
        public string GoodCode { get; set; }
        public string GoodName { get; set; }
        public string GoodsUnit { get; set; }
        public decimal GoodsSalePrice { get; set; }
        public string Factory { get; set; }
        public string Spec { get; set; }
        public string PackageSpec { get; set; }
        public string GoodBarCode { get; set; }
        public string PromotionBase { get; set; }
        /// <summary>
        /// A decimal that reads 0 until set; it is not derived from GoodsSalePrice or
        /// GiftTotalValue.
        /// </summary>
        public decimal CutAmt { get; set; }
        /// <summary>
        /// These four flags default to false, and no member in this class reads them.
        /// </summary>
        public bool MemberEffective { get; set; }
        public bool MemberPriceExcept { get; set; }
        public bool SpecialOfferExcept { get; set; }
        public bool SalePriceExcept { get; set; }
        /// <summary>
        /// Ignored by FreeSql and initialised to an empty entity, so the pass-throughs above read
        /// that entity's defaults until a real header is attached.
        /// </summary>
        [Column(IsIgnore = true)]
        public virtual PromotionMainEntity PromotionInfo { get; set; } = new PromotionMainEntity();
    } 
}
