/*
 * Carries one detail line of an Rtnout order. The line holds a snapshot of the goods master data,
 * covering identity, packaging, regulatory, Yb mapping, pricing, stock and commission settings. It
 * also holds the line's own batch, dates and prices, the quantities from purchase through receipt
 * and acceptance to return, inspection results and the header's audit status. It derives from
 * BaseDto and implements IOrderDetailEntity. Apart from initial values, its only behaviour is the
 * Quantity alias over RtnoutQuantity.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class RtnoutListDto : BaseDto, IOrderDetailEntity
    {
        public string GoodCode { get; set; } = string.Empty;
        [Description("商品名称")] public string GoodName { get; set; } = string.Empty;
        [Description("通用名")] public string ProductName { get; set; } = string.Empty;
        [Description("条形码")] public string GoodBarCode { get; set; } = string.Empty;
        [Description("生产厂家")] public string Factory { get; set; } = string.Empty;
        [Description("生产地址")] public string FactoryAddress { get; set; } = string.Empty;
        [Description("助记码")] public string DoCode { get; set; } = string.Empty;
        [Description("剂型")] public string Dosform { get; set; } = string.Empty;
        [Description("品牌")] public string Brand { get; set; } = string.Empty;
        [Description("规格")] public string Spec { get; set; } = string.Empty;
        [Description("最小制剂单位")] public string MinPrepUnit { get; set; } = string.Empty;
        [Description("包装规格")] public string PackageSpec { get; set; } = string.Empty;
        [Description("批准文号")] public string Aprvno { get; set; } = string.Empty;
        [Description("上市许可持有人")] public string Holder { get; set; } = string.Empty;
        [Description("商品单位")] public string Unit { get; set; } = string.Empty;
        [Description("商品拆零单位")] public string ChaiLingUnit { get; set; } = string.Empty;
        [Description("商品ABC分类")] public string AbcClsfication { get; set; } = string.Empty;
        /// <summary>
        /// With the two fields below, these default to 36, "月" and "日". A line built without goods
        /// data therefore assumes a 36-month validity recorded to day precision.
        /// </summary>
        [Description("有效期时长")] public int UsefulTimeLen { get; set; } = 36;
        [Description("有效期时间单位")] public string UsefulTimeUnit { get; set; } = "月";
        [Description("时间精度")] public string UsefulAndMftTimeAccuracy { get; set; } = "日";
        [Description("所属经营范围")] public string BusinessScope { get; set; } = string.Empty;
        [Description("储存条件")] public string StorageCondition { get; set; } = string.Empty;
        [Description("生产企业许可证号")] public string ManufacturerLicenseNo { get; set; } = string.Empty;
        [Description("养护方式")] public string MaintenanceMethod { get; set; } = string.Empty;
        [Description("本位码")] public string GbCode { get; set; } = string.Empty;
        [Description("标准码")] public string StdCode { get; set; } = string.Empty;
        [Description("追溯标识码")] public string DICode { get; set; } = string.Empty;
        [Description("检测报告编号")] public string QualityReportNo { get; set; } = string.Empty;
        [Description("医保标准代码")] public string MedicalInsuranceCode { get; set; } = string.Empty;
        [Description("医保品名")] public string MedicalInsuranceName { get; set; } = string.Empty;
        [Description("医保生产厂家名")] public string MedicalInsuranceFactory { get; set; } = string.Empty;
        [Description("医保处方用药分类")] public string MedicalInsurancePrescriptionCategory { get; set; } = string.Empty;
        [Description("医保药品分类")] public string MedicalInsuranceDrugCategory { get; set; } = string.Empty;
        [Description("已完成对照上传的医保代码")] public string ProjectCode { get; set; } = string.Empty;
        [Description("用法用量")] public string EachDos { get; set; } = string.Empty;
        [Description("适应症")] public string EfccAtd { get; set; } = string.Empty;
        [Description("禁忌药品")] public string ContraindicatedDrugs { get; set; } = string.Empty;
        [Description("注意事项")] public string Precautions { get; set; } = string.Empty;
        [Description("特殊商品类型")] public string SpecialGoodsType { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, but it starts as GoodsStatus.Normal, so it is null only when code assigns
        /// null; GoodType, by contrast, starts null.
        /// </summary>
        [Description("状态")] public GoodsStatus? GoodsState { get; set; } = GoodsStatus.Normal;
        [Description("商品标准类型")] public GoodsType? GoodType { get; set; }
        [Description("药品/器械分类")] public int DrugType { get; set; }
        [Description("包装数量")] public int? PackageQty { get; set; }
        [Description("购进/销售单位")] public string TradingUnit { get; set; } = string.Empty;
        [Description("商品库存数量")] public int StockQuantity { get; set; }
        /// <summary>
        /// DateTime.Now.Date is evaluated each time an instance is constructed and gives local
        /// midnight of that day. UsefulDate below gets the same value, so an unfilled line shows
        /// equal production and validity dates rather than DateTime.MinValue.
        /// </summary>
        [Description("生产日期")] public DateTime MftDate { get; set; } = DateTime.Now.Date;
        [Description("有效期")] public DateTime UsefulDate { get; set; } = DateTime.Now.Date;
        [Description("商品拆零库存数量")] public int ChaiLingStockQuantity { get; set; }
        /// <summary>
        /// SalePrice and ChaiLingSalePrice are non-nullable and read 0 when unset. MemberPrice,
        /// MinSalePrice and the last buy-in prices are nullable, so only for those can "not set" be
        /// told apart from 0.
        /// </summary>
        [Description("商品价格")] public decimal SalePrice { get; set; }
        [Description("会员价")] public decimal? MemberPrice { get; set; }
        [Description("最低售价")] public decimal? MinSalePrice { get; set; }
        [Description("最新进价")] public decimal? LastBuyinPrice { get; set; }
        [Description("最新拆零进价")] public decimal? LastChaiLingBuyinPrice { get; set; }
        [Description("商品拆零售价")] public decimal ChaiLingSalePrice { get; set; }
        [Description("是否允许拆零")] public bool IsAllowChaiLing { get; set; }
        [Description("拆零转换比")] public int? ChaiLingRate { get; set; }
        [Description("限购数量")] public int? LimitQuantity { get; set; }
        [Description("预警库存数量")] public int? WarningStockQuantity { get; set; }
        [Description("是否完成首营登记")] public bool IsFirstApvRegistered { get; set; }
        [Description("是否允许销售时临时调整价格")] public bool? IsAllowPosEditSalePrice { get; set; }
        [Description("是否允许销售时调整打折比例")] public bool? IsAllowPosEditDiscount { get; set; }
        [Description("是否进口药品")] public bool? IsImportedDrug { get; set; }
        [Description("积分系数")] public decimal? PointRate { get; set; }
        [Description("是否启用提成")] public bool? IsUseCommission { get; set; }
        /// <summary>
        /// All commission settings here are nullable values held on the line; nothing in this class
        /// calculates CommissionAmt or any other amount from them.
        /// </summary>
        [Description("提成方式类别")] public CommissionType? CommissionType { get; set; }
        [Description("固定提成金额值")] public decimal? CommissionFixedAmount { get; set; }
        [Description("按销售价格提成比例值")] public decimal? CommissionSalesPriceRate { get; set; }
        [Description("按销售利润提成比例值")] public decimal? CommissionProfitRate { get; set; }
        [Description("批准文号有效期至")]
        public DateTime? AprvnoExpiryDate { get; set; }
        [Description("最大库存数量")] public int? MaxStockQuantity { get; set; }
        [Description("最小库存数量")] public int? MinStockQuantity { get; set; }
        [Description("是否完成医保对码")] public bool? IsMedicalInsuranceMapped { get; set; }
        [Description("是否四类药")] public bool? IsFourCategoryDrug { get; set; }
        [Description("是否限制性用药")] public bool? IsRestrictedDrug { get; set; }
        [Description("是否为标准信息")] public bool? IsStandardInfo { get; set; }
        [Description("单据编号")] public string OrderNo { get; set; }
        [Description("批号")] public string BatchNo { get; set; }
        /// <summary>
        /// Marks this line as counted in the split unit. IsAllowChaiLing above is the separate
        /// goods-level permission.
        /// </summary>
        [Description("是否拆零")] public bool IsChaiLing { get; set; }
        [Description("单价")] public decimal Price { get; set; }
        /// <summary>
        /// Stored, not computed: nothing here keeps it equal to Price times Quantity, so code that
        /// changes either value must update it too.
        /// </summary>
        [Description("合计金额")] public decimal TotalAmt { get; set; }
        [Description("成本价格")] public decimal CostPrice { get; set; }
        /// <summary>
        /// Text forms of the production and validity dates, kept apart from MftDate and UsefulDate;
        /// changing one form does not update the other.
        /// </summary>
        [Description("生产日期")] public string MftDateEx { get; set; }
        [Description("有效期")] public string UsefulDateEx { get; set; }
        [Description("供应商Id")] public string SupplierId { get; set; }
        public string SupplierName { get; set; } = string.Empty;
        [Description("行号")] public int Index { get; set; }
        /// <summary>
        /// These five counts follow a line from purchase to return: purchased, received, accepted
        /// as qualified, unqualified and returned. None is derived from another here.
        /// </summary>
        [Description("采购数量")] public int PurchaseQuantity { get; set; }
        [Description("到货数量")] public int RecvQuantity { get; set; }
        [Description("验收数量（合格数量）")] public int QualifiedQuantity { get; set; }
        [Description("不合格数量")] public int UnQualifiedQuantity { get; set; }
        [Description("退出数量")] public int RtnoutQuantity { get; set; }
        public string GoodsUnit { get; set; } = string.Empty;
        [Description("数量（退出数量）")]
        public int Quantity { get => RtnoutQuantity; set => RtnoutQuantity = value; }
        public string PackCase { get; set; }
        public string FaceCase { get; set; }
        public string QltyCase { get; set; }
        public string VerifyRst { get; set; }
        public string UnqlfRsn { get; set; }
        public string SourceBuyinListId { get; set; }
        public DateTime OrderTime { get; set; }
        public string GoodTypeName { get; set; } = string.Empty;
        public string StockName { get; set; }
        /// <summary>
        /// Holds the header's audit status on the line itself; nothing here keeps it in step with
        /// the header.
        /// </summary>
        public AuditStatus MainAuditStatus { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until assigned, unlike the Details list in
        /// RtnoutInfoDto.
        /// </summary>
        public List<TradeMoncodeEntity> MonCodeList { get; set; }
        public int ReturnedByOthers { get; set; }
    }
}
