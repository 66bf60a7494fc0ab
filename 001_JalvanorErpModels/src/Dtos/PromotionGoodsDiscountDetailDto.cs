using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;
using Jalvanor.Erp.Models.Dtos.Base;
namespace Jalvanor.Erp.Models.Dtos
{
    ///<summary>
    /// 折扣促销明细
    ///</summary>
    [Table(DisableSyncStructure = true)]
    public class PromotionGoodsDiscountDetailDto : BaseDto
    {
        /// <summary>
        /// Number of the order this discount line belongs to. With OrderType and GoodCode it places
        /// the line within its promotion order. Unlike the descriptive goods fields below, it has
        /// no default, so it stays null on a new instance until it is filled.
        /// </summary>
        public virtual string OrderNo { get; set; }

        /// <summary>
        /// 订单类型
        /// </summary>
        [Description("订单类型")]
        public virtual OrderType OrderType { get; set; }

        /// <summary>
        /// 商品内码
        /// </summary>
        public virtual string GoodCode { get; set; }

        #region 商品信息
        /// <summary>
        /// 商品名称
        /// </summary>
        [Description("商品名称")]
        public virtual string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 通用名
        /// </summary>
        [Description("通用名")]
        public virtual string ProductName { get; set; } = string.Empty;

        /// <summary>
        /// 条形码
        /// </summary>
        [Description("条形码")]
        public string GoodBarCode { get; set; } = string.Empty;

        /// <summary>
        /// 药企业生产厂家
        /// </summary>
        [Description("生产厂家")]
        public virtual string Factory { get; set; } = string.Empty;

        /// <summary>
        /// 生产地址
        /// </summary>
        [Description("生产地址")]
        public virtual string FactoryAddress { get; set; } = string.Empty;

        /// <summary>
        /// 助记码
        /// </summary>
        [Description("助记码")]
        public string DoCode { get; set; } = string.Empty;

        /// <summary>
        /// 剂型
        /// </summary>
        [Description("剂型")]
        public string Dosform { get; set; } = string.Empty;

        /// <summary>
        /// 商品品牌
        /// </summary>
        [Description("品牌")]
        public string Brand { get; set; } = string.Empty;

        /// <summary>
        /// 商品规格
        /// </summary>
        [Description("规格")]
        public virtual string Spec { get; set; } = string.Empty;

        /// <summary>
        /// 最小制剂单位
        /// </summary>
        [Description("最小制剂单位")]
        public string MinPrepUnit { get; set; } = string.Empty;

        /// <summary>
        /// 包装规格
        /// </summary>
        [Description("包装规格")]
        public virtual string PackageSpec { get; set; } = string.Empty;

        /// <summary>
        /// 商品的批准文号
        /// </summary>
        [Description("批准文号")]
        public virtual string Aprvno { get; set; } = string.Empty;

        /// <summary>
        /// 药企业上市许可持有人
        /// </summary>
        [Description("上市许可持有人")]
        public virtual string Holder { get; set; } = string.Empty;

        /// <summary>
        /// 商品标准类型
        /// </summary>
        [Description("商品标准类型")]
        public GoodsType? GoodType { get; set; }

        /// <summary>
        /// 药品器械分类
        /// </summary>
        [Description("药品/器械分类")]
        public int DrugType { get; set; }

        /// <summary>
        /// 商品单位
        /// </summary>
        [Description("商品单位")]
        public string Unit { get; set; } = string.Empty;

        /// <summary>
        /// 商品拆零单位
        /// </summary>
        [Description("商品拆零单位")]
        public string ChaiLingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 包装数量
        /// </summary>
        [Description("包装数量")]
        public int? PackageQty { get; set; }

        /// <summary>
        /// 商品ABC分类
        /// </summary>
        [Description("商品ABC分类")]
        public string AbcClsfication { get; set; } = string.Empty;

        /// <summary>
        /// 有效期时长
        /// </summary>
        [Description("有效期时长")]
        public int UsefulTimeLen { get; set; } = 36;

        /// <summary>
        /// 有效期时间单位
        /// </summary>
        [Description("有效期时间单位")]
        public string UsefulTimeUnit { get; set; } = "月";

        /// <summary>
        /// 时间精度
        /// </summary>
        [Description("时间精度")]
        public string UsefulAndMftTimeAccuracy { get; set; } = "日";

        /// <summary>
        /// 所属经营范围
        /// </summary>
        [Description("所属经营范围")]
        public string BusinessScope { get; set; } = string.Empty;

        /// <summary>
        /// 储存条件
        /// </summary>
        [Description("储存条件")]
        public string StorageCondition { get; set; } = string.Empty;

        /// <summary>
        /// 生产企业许可证号
        /// </summary>
        [Description("生产企业许可证号")]
        public string ManufacturerLicenseNo { get; set; } = string.Empty;       

        /// <summary>
        /// 养护方式
        /// </summary>
        [Description("养护方式")]
        public string MaintenanceMethod { get; set; } = string.Empty;

        /// <summary>
        /// 本位码
        /// </summary>
        [Description("本位码")]
        public string GbCode { get; set; } = string.Empty;

        /// <summary>
        /// 标准码
        /// </summary>
        [Description("标准码")]
        public string StdCode { get; set; } = string.Empty;

        /// <summary>
        /// 追溯标识码
        /// </summary>
        [Description("追溯标识码")]
        public string DICode { get; set; } = string.Empty;

        /// <summary>
        /// 检测报告编号
        /// </summary>
        [Description("检测报告编号")]
        public string QualityReportNo { get; set; } = string.Empty;

        /// <summary>
        /// 医保标准代码
        /// </summary>
        [Description("医保标准代码")]
        public string MedicalInsuranceCode { get; set; } = string.Empty;

        /// <summary>
        /// 医保品名
        /// </summary>
        [Description("医保品名")]
        public string MedicalInsuranceName { get; set; } = string.Empty;

        /// <summary>
        /// 医保生产厂家名
        /// </summary>
        [Description("医保生产厂家名")]
        public string MedicalInsuranceFactory { get; set; } = string.Empty;

        /// <summary>
        /// 医保处方用药分类
        /// </summary>
        [Description("医保处方用药分类")]
        public string MedicalInsurancePrescriptionCategory { get; set; } = string.Empty;

        /// <summary>
        /// 医保药品分类
        /// </summary>
        [Description("医保药品分类")]
        public string MedicalInsuranceDrugCategory { get; set; } = string.Empty;

        /// <summary>
        /// 已完成对照上传的医保代码
        /// </summary>
        [Description("已完成对照上传的医保代码")]
        public string ProjectCode { get; set; } = string.Empty;

        /// <summary>
        /// 用法用量
        /// </summary>
        [Description("用法用量")]
        public string EachDos { get; set; } = string.Empty;

        /// <summary>
        /// 适应症
        /// </summary>
        [Description("适应症")]
        public string EfccAtd { get; set; } = string.Empty;

        /// <summary>
        /// 禁忌药品
        /// </summary>
        [Description("禁忌药品")]
        public string ContraindicatedDrugs { get; set; } = string.Empty;

        /// <summary>
        /// 注意事项
        /// </summary>
        [Description("注意事项")]
        public string Precautions { get; set; } = string.Empty;

        /// <summary>
        /// 特殊商品类型
        /// </summary>
        [Description("特殊商品类型")]
        public string SpecialGoodsType { get; set; } = string.Empty;

        /// <summary>
        /// 商品库存数量
        /// </summary>
        [Description("商品库存数量")]
        public int StockQuantity { get; set; }

        /// <summary>
        ///  商品拆零库存数量
        /// </summary>
        [Description("商品拆零库存数量")]
        public int ChaiLingStockQuantity { get; set; }

        /// <summary>
        /// 商品价格
        /// </summary>
        [Description("商品价格")]
        public decimal SalePrice { get; set; }

        /// <summary>
        /// 会员价
        /// </summary>
        [Description("会员价")]
        public decimal? MemberPrice { get; set; }

        /// <summary>
        /// 最低售价
        /// </summary>
        [Description("最低售价")]
        public decimal? MinSalePrice { get; set; }

        /// <summary>
        /// 最新进价
        /// </summary>
        [Description("最新进价")]
        public decimal? LastBuyinPrice { get; set; }

        /// <summary>
        /// 最新拆零进价
        /// </summary>
        [Description("最新拆零进价")]
        public decimal? LastChaiLingBuyinPrice { get; set; }

        /// <summary>
        /// 商品拆零售价
        /// </summary>
        [Description("商品拆零售价")]
        public decimal ChaiLingSalePrice { get; set; }

        /// <summary>
        /// 是否允许拆零
        /// </summary>
        [Description("是否允许拆零")]
        public bool IsAllowChaiLing { get; set; }

        /// <summary>
        /// 拆零转换比
        /// </summary>
        [Description("拆零转换比")]
        public int? ChaiLingRate { get; set; }

        /// <summary>
        /// 限购数量
        /// </summary>
        [Description("限购数量")]
        public int? LimitQuantity { get; set; }

        /// <summary>
        /// 预警库存数量
        /// </summary>
        [Description("预警库存数量")]
        public int? WarningStockQuantity { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        [Description("状态")]
        public GoodsStatus? GoodsState { get; set; } = GoodsStatus.Normal;

        /// <summary>
        /// 是否完成首营登记
        /// </summary>
        [Description("是否完成首营登记")]
        public bool IsFirstApvRegistered { get; set; }

        /// <summary>
        /// 是否允许销售时临时调整价格
        /// </summary>
        [Description("是否允许销售时临时调整价格")]
        public bool? IsAllowPosEditSalePrice { get; set; }

        /// <summary>
        /// 是否允许销售时调整打折比例
        /// </summary>
        [Description("是否允许销售时调整打折比例")]
        public bool? IsAllowPosEditDiscount { get; set; }

        /// <summary>
        /// 进口药品
        /// </summary>
        [Description("是否进口药品")]
        public bool? IsImportedDrug { get; set; }

        /// <summary>
        /// 积分系数
        /// </summary>
        [Description("积分系数")]
        public decimal? PointRate { get; set; }

        /// <summary>
        /// 是否启用提成
        /// </summary>
        [Description("是否启用提成")]
        public bool? IsUseCommission { get; set; }

        /// <summary>
        /// 提成方式类别
        /// </summary>
        [Description("提成方式类别")]
        public CommissionType? CommissionType { get; set; }

        /// <summary>
        /// 固定提成金额值
        /// </summary>
        [Description("固定提成金额值")]
        public decimal? CommissionFixedAmount { get; set; }

        /// <summary>
        /// 按销售价格提成比例值
        /// </summary>
        [Description("按销售价格提成比例值")]
        public decimal? CommissionSalesPriceRate { get; set; }

        /// <summary>
        /// 按销售利润提成比例值
        /// </summary>
        [Description("按销售利润提成比例值")]
        public decimal? CommissionProfitRate { get; set; }

        /// <summary>
        /// 批准文号有效期至
        /// </summary>
        [Description("批准文号有效期至")]
        public DateTime? AprvnoExpiryDate { get; set; }

        /// <summary>
        /// 最大库存数量
        /// </summary>
        [Description("最大库存数量")]
        public int? MaxStockQuantity { get; set; }

        /// <summary>
        /// 最小库存数量
        /// </summary>
        [Description("最小库存数量")]
        public int? MinStockQuantity { get; set; }

        /// <summary>
        /// 是否完成医保对码
        /// </summary>
        [Description("是否完成医保对码")]
        public bool? IsMedicalInsuranceMapped { get; set; }

        /// <summary>
        /// 是否四类药
        /// </summary>
        [Description("是否四类药")]
        public bool? IsFourCategoryDrug { get; set; }

        /// <summary>
        /// 是否限制性用药
        /// </summary>
        [Description("是否限制性用药")]
        public bool? IsRestrictedDrug { get; set; }

        /// <summary>
        /// 是否为标准信息
        /// </summary>
        [Description("是否为标准信息")]
        public bool? IsStandardInfo { get; set; }
        #endregion

        /// <summary>
        /// Batch number of the goods line. It sits outside the goods-information region because it
        /// describes the stock lot and not the product master data, and it has no default, so it
        /// stays null when no batch is known. The fields that follow hold the discount rule.
        /// ConsumptionStart is the spend threshold, ConsumptionAmt is an optional nullable amount,
        /// and DiscountAmt is the value applied. The four boolean flags control how the promotion
        /// combines with membership, member prices, special offers and sale prices. They all
        /// default to false, so a row loaded without them switches every one off. PromotionInfo is
        /// created as an empty PromotionMainEntity instead of null, so reading its members never
        /// throws, but an empty object does not mean a promotion was found. The defaults in the
        /// goods region (36, "月", "日", GoodsStatus.Normal) apply only when the source leaves those
        /// columns unset.
        /// </summary>
        public virtual string BatchNo { get; set; }

        /// <summary>
        /// 特价促销方式
        /// </summary>
        public PromotionBase PromotionBase { get; set; }

        /// <summary>
        /// ConsumptionStart
        /// </summary>
        public decimal ConsumptionStart { get; set; }

        /// <summary>
        /// ConsumptionAmt
        /// </summary>
        public decimal? ConsumptionAmt { get; set; }

        /// <summary>
        /// DiscountAmt
        /// </summary>
        public decimal DiscountAmt { get; set; }

        /// <summary>
        /// MemberEffective
        /// </summary>
        public bool MemberEffective { get; set; }

        /// <summary>
        /// MemberPriceExcept
        /// </summary>
        public bool MemberPriceExcept { get; set; }

        /// <summary>
        /// SpecialOfferExcept
        /// </summary>
        public bool SpecialOfferExcept { get; set; }

        /// <summary>
        /// SalePriceExcept
        /// </summary>
        public bool SalePriceExcept { get; set; }

        /// <summary>
        /// 特价活动编码
        /// </summary>
        public virtual string PromotionId { get; set; } = string.Empty;

        #region 导航属性

        /// <summary>
        /// PromotionInfo
        /// </summary>
        public PromotionMainEntity PromotionInfo { get; set; } = new PromotionMainEntity();
        #endregion
    }
}
