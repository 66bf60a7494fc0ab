/*
 * Flattens a goods record and the settings of a points-redemption plan into one row. A single
 * query result can then list an item with its prices, stock, regulatory codes and
 * medical-insurance mapping, next to the points it costs, the prize form, the quantity and the
 * redemption window. The class holds data only: the plan fields follow the goods fields, and no
 * logic ties the two groups together.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Entites;
using System;

namespace Jalvanor.Erp.Models.Dtos
{


    /// <summary>
    /// As with the other DTOs here, FreeSql's code-first sync is switched off, so no table is
    /// created or altered for this class.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class MemberIntegralPlanDto : Base.BaseDto
    {
        /// <summary>
        /// Marked virtual, as are a few more goods fields below, so a subclass may override them;
        /// the remaining properties are not virtual.
        /// </summary>
        public virtual string GoodCode { get; set; } = string.Empty;    // 商品编号

        public virtual string GoodName { get; set; } = string.Empty;    // 商品名称

        public virtual string ProductName { get; set; } = string.Empty;   // 通用名

        public string GoodBarCode { get; set; } = string.Empty;   // 国际条码

        public virtual string Factory { get; set; } = string.Empty;     // 生产厂家

        public virtual string FactoryAddress { get; set; } = string.Empty;  // 厂家地址

        public string DoCode { get; set; } = string.Empty;       // 助记码

        public string Dosform { get; set; } = string.Empty;      // 剂型

        public GoodsType? GoodType { get; set; }      // 商品类型（药品、保健品、食品等）

        public string Brand { get; set; } = string.Empty;       // 商品品牌

        /// <summary>
        /// Kept as a raw int, unlike GoodType, so no enum type limits the values it can hold.
        /// </summary>
        public int DrugType { get; set; }   // 药品分类（处方药、OTC等）

        public virtual string Spec { get; set; } = string.Empty;       // 规格

        public string MinPrepUnit { get; set; } = string.Empty;  // 小制剂单位

        public int? PackageQty { get; set; }     // 小制剂包装数量

        public virtual string PackageSpec { get; set; } = string.Empty;    // 小制剂包装规格

        public virtual string Aprvno { get; set; } = string.Empty;      // 批准文号

        public virtual string Holder { get; set; } = string.Empty;      // 上市许可证持有人

        public string Unit { get; set; } = string.Empty;         // 商品单位

        public string ChaiLingUnit { get; set; } = string.Empty; // 药品拆零单位

        public string AbcClsfication { get; set; } = string.Empty;  // ABC分类

        /// <summary>
        /// Read together with UsefulTimeUnit: with the defaults, a new record states a shelf life
        /// of 36 of that unit, so changing either default changes what the pair means.
        /// </summary>
        public int UsefulTimeLen { get; set; } = 36; // 有效期时间长度

        public string UsefulTimeUnit { get; set; } = "月"; // 有效期时间单位

        public string UsefulAndMftTimeAccuracy { get; set; } = "日";// 生产日期和有效期精度（年、月、日）

        public decimal SalePrice { get; set; }        // 销售价

        /// <summary>
        /// Nullable, unlike SalePrice, so a missing member price, minimum price or past buy-in
        /// price can be told apart from a price of zero.
        /// </summary>
        public decimal? MemberPrice { get; set; }     // 会员价

        public decimal? MinSalePrice { get; set; }    // 最低售价

        public decimal? LastBuyinPrice { get; set; }      // 历史进价

        public decimal? LastChaiLingBuyinPrice { get; set; }      // 拆零历史进价

        public decimal ChaiLingSalePrice { get; set; }    // 药品拆零售价

        public bool IsAllowChaiLing { get; set; } = false; // 是否允许拆零销售

        /// <summary>
        /// Nullable, so a record can allow ChaiLing selling yet carry no conversion ratio; code
        /// that converts between whole and ChaiLing quantities has to handle null.
        /// </summary>
        public int? ChaiLingRate { get; set; }    // 拆零转换比例

        public int StockQuantity { get; set; }     // 药品库存数量

        public int ChaiLingStockQuantity { get; set; } = 0; // 药品拆零库存数据

        public int? LimitQuantity { get; set; }   // 限量数

        public int? WarningStockQuantity { get; set; } // 预警库存数量

        public bool IsFirstApvRegistered { get; set; } // 进口商品

        public string BusinessScope { get; set; } = string.Empty;  // 经营范围

        public string StorageCondition { get; set; } = string.Empty;  // 储存条件

        public string ManufacturerLicenseNo { get; set; } = string.Empty;  // 医疗器械生产企业许可证号

        public string MaintenanceMethod { get; set; } = string.Empty;   // 养护方式

        public string GbCode { get; set; } = string.Empty; // 国家本位码

        public string StdCode { get; set; } = string.Empty; // 国家药品自编码

        public string DICode { get; set; } = string.Empty; // 配送企业国家药品自编码

        public string QualityReportNo { get; set; } = string.Empty;    //质量报告书编号

        public string MedicalInsuranceCode { get; set; } = string.Empty;  // 医保三目录对码编码

        public string MedicalInsuranceName { get; set; } = string.Empty;  // 医保目录品名

        public string MedicalInsuranceFactory { get; set; } = string.Empty; // 医保目录厂家

        public string MedicalInsurancePrescriptionCategory { get; set; } = string.Empty;    // 医保目录处方类型

        public string MedicalInsuranceDrugCategory { get; set; } = string.Empty;    // 医保目录用药类型

        public string ProjectCode { get; set; } = string.Empty; // 项目编码

        public string EachDos { get; set; } = string.Empty; // 每次剂量和单位

        public string EfccAtd { get; set; } = string.Empty; // 功效主治

        public string ContraindicatedDrugs { get; set; } = string.Empty;    // 禁忌药物

        public string Precautions { get; set; } = string.Empty; // 使用注意事项

        public string SpecialGoodsType { get; set; } = string.Empty;    // 特殊药品类型

        /// <summary>
        /// Nullable yet initialised to GoodsStatus.Normal, so it is null only when something sets
        /// it to null.
        /// </summary>
        public GoodsStatus? GoodsState { get; set; } = GoodsStatus.Normal; // 商品状态

        public string Content { get; set; } = string.Empty;//活动内容(信息)

        /// <summary>
        /// The nullable bool flags from here down have a third, unset state besides true and false.
        /// </summary>
        public bool? IsAllowPosEditSalePrice { get; set; }// pos手工修改售价

        public bool? IsAllowPosEditDiscount { get; set; }// pos手工修改折扣

        public bool? IsImportedDrug { get; set; } // 进口商品

        public decimal? PointRate { get; set; }  // 积分倍数

        public bool? IsUseCommission { get; set; }// 是否使用提成方案

        public CommissionType? CommissionType { get; set; }// 提成方式

        public decimal? CommissionFixedAmount { get; set; }// 固定提成金额

        public decimal? CommissionSalesPriceRate { get; set; }// 销售价提成率 

        public decimal? CommissionProfitRate { get; set; }// 利润提成率

        public DateTime? AprvnoExpiryDate { get; set; }// 批准文号有效期

        public int? MaxStockQuantity { get; set; }// 药品库存数量上限

        public int? MinStockQuantity { get; set; }// 药品库存数量下限

        public bool? IsMedicalInsuranceMapped { get; set; }// 是否在医保目录对码表

        public bool? IsFourCategoryDrug { get; set; }// 是否属于四类药品

        public bool? IsRestrictedDrug { get; set; }// 是否属于专有药品

        public bool? IsStandardInfo { get; set; }// 是否是标准信息



        //积分换购模板积分兑换独有

        public string PlanName { get; set; }
        /// <summary>
        /// Stored as float while the amounts in this class are decimal, so combining it with them
        /// needs an explicit conversion.
        /// </summary>
        public float IntegralQty { get; set; }     //  积分数量   
        public IntegralPrizeMode PrizeMode { get; set; }    //  奖品形式   
        public bool IsChaiLing { get; set; }    //  拆零  
        /// <summary>
        /// Both window ends default to DateTime.MinValue rather than null, so a plan whose dates
        /// were never filled in carries that value for start and end.
        /// </summary>
        public DateTime PrizeEndTime { get; set; } = DateTime.MinValue;   //  截止时间   
        public int Quantity { get; set; }     //  商品数量    
        public DateTime PrizeStartTime { get; set; } = DateTime.MinValue; //  开始时间    
        public bool IsSaveToSaleOrder { get; set; } = false;
        /// <summary>
        /// PrizeName and PlanName have no initialiser, so unlike most strings in this class they
        /// start as null.
        /// </summary>
        public string PrizeName { get; set; }
        public decimal PrizeTotalAmt { get; set; }
        public decimal BlanceAmount { get; set; }
        public bool IsAllowCheckoutDeduct { get; set; }

    }
}
