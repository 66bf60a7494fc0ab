/*
 * Holds one shortage registration: who asked for goods, how many and when, its processing and
 * audit state, and the purchase and arrival dates that follow. Alongside that it carries a full
 * copy of the product's master attributes, such as pricing, stock, ChaiLing, insurance and
 * commission settings. It is a plain property bag with defaults and no logic. DisableSyncStructure
 * keeps FreeSql from creating or altering a table from this type.
 */
using System;
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos.Base;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class TradeShortageRegistrationDto : BaseDto
    {
        /// <summary>
        /// Defaults to OrderType.QHDJ, so a new registration is typed without the caller setting
        /// it.
        /// </summary>
        public OrderType OrderType { get; set; } = OrderType.QHDJ;

        [Description("单据编号")]
        public string OrderNo { get; set; } = string.Empty;

        [Description("要货人")]
        public string Requester { get; set; } = string.Empty;

        [Description("联系方式")]
        public string RequesterContact { get; set; } = string.Empty;
        /// <summary>
        /// Held as text with a default of "0". Any quantity arithmetic or comparison needs parsing
        /// first, and non-numeric input is not rejected here.
        /// </summary>
        [Description("要货数量")]
        public string RequestQuantity { get; set; } = "0";

        /// <summary>
        /// Set from the local clock when the object is constructed, so an unassigned registration
        /// records its creation moment, not the moment it is saved.
        /// </summary>
        [Description("登记时间")]
        public DateTime RegistrationDate { get; set; } = DateTime.Now;

        [Description("登记人Id")]
        public string RegisterId { get; set; } = string.Empty;

        /// <summary>
        /// Free-form status text that starts empty; no enum or allowed set constrains it here.
        /// </summary>
        [Description("处理状态")]
        public string ProcessStatus { get; set; } = "";

        [Description("采购单号")]
        public string PurchaseOrderNo { get; set; } = string.Empty;

        /// <summary>
        /// Nullable, yet a new instance already holds a value, so HasValue reads true until null is
        /// assigned explicitly.
        /// </summary>
        [Description("供货商ID")]
        public Guid? SupplierId { get; set; } = Guid.Empty;

        /// <summary>
        /// A byte, so values run from 0 to 255. New registrations start at 1, and nothing here
        /// limits the range further.
        /// </summary>
        [Description("紧急程度")]
        public byte UrgencyLevel { get; set; } = 1;

        [Description("备注")]
        public string Remark { get; set; } = string.Empty;

        [Description("审核人")]
        public string Auditor { get; set; } = string.Empty;

        /// <summary>
        /// Nullable but pre-filled with DateTime.MinValue, so HasValue is true even before any
        /// audit. IsAudited is a separate flag, and nothing links the two.
        /// </summary>
        [Description("审核时间")]
        public DateTime? AuditDate { get; set; } = DateTime.MinValue;

        public string RegisterName { get; set; } = string.Empty;

        /// <summary>
        /// Starts null, unlike most strings here, which start empty. This and the other virtual
        /// product fields can be overridden by a derived type.
        /// </summary>
        public virtual string GoodCode { get; set; }

        [Description("商品标准类型")]
        public GoodsType? GoodType { get; set; }

        /// <summary>
        /// A plain int with no enum; the meaning of each value is not defined in this class.
        /// </summary>
        [Description("药品/器械分类")]
        public int DrugType { get; set; }

        [Description("商品名称")]
        public virtual string GoodName { get; set; }

        [Description("通用名")]
        public virtual string ProductName { get; set; } = string.Empty;

        [Description("条形码")]
        public string GoodBarCode { get; set; } = string.Empty;

        [Description("生产厂家")]
        public virtual string Factory { get; set; }

        [Description("生产地址")]
        public virtual string FactoryAddress { get; set; } = string.Empty;

        [Description("助记码")]
        public string DoCode { get; set; } = string.Empty;

        public virtual string Brand { get; set; }

        [Description("剂型")]
        public string Dosform { get; set; } = string.Empty;

        [Description("规格")]
        public virtual string Spec { get; set; }

        [Description("最小制剂单位")]
        public string MinPrepUnit { get; set; } = string.Empty;

        [Description("包装规格")]
        public virtual string PackageSpec { get; set; } = string.Empty;

        [Description("包装数量")]
        public int? PackageQty { get; set; }

        [Description("批准文号")]
        public virtual string Aprvno { get; set; } = string.Empty;

        [Description("上市许可持有人")]
        public virtual string Holder { get; set; } = string.Empty;

        /// <summary>
        /// Whole-unit stock and the ChaiLing stock below are independent ints. Nothing here
        /// converts one into the other or keeps them in step.
        /// </summary>
        [Description("商品库存数量")]
        public int StockQuantity { get; set; }

        [Description("商品拆零库存数量")]
        public int ChaiLingStockQuantity { get; set; }

        [Description("商品价格")]
        public decimal SalePrice { get; set; }

        /// <summary>
        /// The nullable prices tell "not set" apart from zero, while SalePrice above is
        /// non-nullable and starts at 0.
        /// </summary>
        [Description("会员价")]
        public decimal? MemberPrice { get; set; }

        [Description("最低售价")]
        public decimal? MinSalePrice { get; set; }

        [Description("最新进价")]
        public decimal? LastBuyinPrice { get; set; }

        [Description("最新拆零进价")]
        public decimal? LastChaiLingBuyinPrice { get; set; }

        [Description("商品单位")]
        public string Unit { get; set; } = string.Empty;

        [Description("商品拆零单位")]
        public string ChaiLingUnit { get; set; } = string.Empty;

        [Description("商品拆零售价")]
        public decimal ChaiLingSalePrice { get; set; }

        [Description("是否允许拆零")]
        public bool IsAllowChaiLing { get; set; }

        /// <summary>
        /// Nullable and not validated. Any code converting between Unit and ChaiLingUnit quantities
        /// has to handle a null or zero ratio itself.
        /// </summary>
        [Description("拆零转换比")]
        public int? ChaiLingRate { get; set; }

        /// <summary>
        /// Null means no limit value was given, which is not the same as 0.
        /// </summary>
        [Description("限购数量")]
        public int? LimitQuantity { get; set; }

        [Description("商品ABC分类")]
        public string AbcClsfication { get; set; } = string.Empty;

        [Description("预警库存数量")]
        public int? WarningStockQuantity { get; set; }

        [Description("是否完成首营登记")]
        public bool IsFirstApvRegistered { get; set; }

        /// <summary>
        /// A nullable bool has three states: true, false or unset. Callers decide how null is
        /// treated.
        /// </summary>
        [Description("是否允许销售时临时调整价格")]
        public bool? IsAllowPosEditSalePrice { get; set; }

        [Description("是否允许销售时调整打折比例")]
        public bool? IsAllowPosEditDiscount { get; set; }

        /// <summary>
        /// A new record defaults to a length of 36 in unit "月" with accuracy "日". The length only
        /// has meaning together with the unit, so changing one without the other alters the
        /// validity period.
        /// </summary>
        [Description("有效期时长")]
        public int UsefulTimeLen { get; set; } = 36;

        [Description("有效期时间单位")]
        public string UsefulTimeUnit { get; set; } = "月";

        [Description("时间精度")]
        public string UsefulAndMftTimeAccuracy { get; set; } = "日";

        [Description("所属经营范围")]
        public string BusinessScope { get; set; } = string.Empty;

        [Description("储存条件")]
        public string StorageCondition { get; set; } = string.Empty;

        [Description("是否进口药品")]
        public bool? IsImportedDrug { get; set; }

        [Description("生产企业许可证号")]
        public string ManufacturerLicenseNo { get; set; } = string.Empty;

        [Description("积分系数")]
        public decimal? PointRate { get; set; }

        [Description("养护方式")]
        public string MaintenanceMethod { get; set; } = string.Empty;

        [Description("本位码")]
        public string GbCode { get; set; } = string.Empty;

        [Description("标准码")]
        public string StdCode { get; set; } = string.Empty;

        [Description("追溯标识码")]
        public string DICode { get; set; } = string.Empty;

        [Description("是否启用提成")]
        public bool? IsUseCommission { get; set; }
        [Description("检测报告编号")]
        public string QualityReportNo { get; set; } = string.Empty;

        /// <summary>
        /// Nothing here ensures that only the amount or rate matching CommissionType is filled. The
        /// three value fields below are independent and may each be null.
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
        /// Max and min stock are independent nullable ints, with no check that the minimum stays at
        /// or below the maximum.
        /// </summary>
        [Description("最大库存数量")]
        public int? MaxStockQuantity { get; set; }

        [Description("最小库存数量")]
        public int? MinStockQuantity { get; set; }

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
        [Description("是否完成医保对码")]
        public bool? IsMedicalInsuranceMapped { get; set; }

        [Description("已完成对照上传的医保代码")]
        public string ProjectCode { get; set; } = string.Empty;

        [Description("用法用量")]
        public string EachDos { get; set; } = string.Empty;

        [Description("适应症")]
        public string EfccAtd { get; set; } = string.Empty;

        [Description("禁忌药品")]
        public string ContraindicatedDrugs { get; set; } = string.Empty;

        [Description("注意事项")]
        public string Precautions { get; set; } = string.Empty;

        [Description("是否四类药")]
        public bool? IsFourCategoryDrug { get; set; }

        [Description("是否限制性用药")]
        public bool? IsRestrictedDrug { get; set; }

        [Description("是否为标准信息")]
        public bool? IsStandardInfo { get; set; }

        [Description("特殊商品类型")]
        public string SpecialGoodsType { get; set; } = string.Empty;

        /// <summary>
        /// Nullable but pre-set to GoodsStatus.Normal, so it is non-null unless cleared.
        /// </summary>
        [Description("状态")]
        public GoodsStatus? GoodsState { get; set; } = GoodsStatus.Normal;

        /// <summary>
        /// The expected, purchase and arrival dates are nullable, and nothing enforces their order.
        /// </summary>
        [Description("预计到货时间")]
        public DateTime? ExpectedArrivalDate { get; set; }

        [Description("采购时间")]
        public DateTime? PurchaseDate { get; set; }

        [Description("到货时间")]
        public DateTime? ArrivalDate { get; set; }

        [Description("是否已审核")]
        public bool IsAudited { get; set; }
    }
}
