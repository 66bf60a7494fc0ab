using System;
using System.Collections.Generic;
using System.ComponentModel;
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// 盘点单商品明细DTO
/// </summary>
[Table(DisableSyncStructure = true)]
public class InventoryDetailDto
    : BaseDto, IOrderDetailEntity
{

    #region   进货信息

    /// <summary>
    ///   商品编码
    /// </summary>
    public string GoodCode { get; set; } = string.Empty;

    /// <summary>
    ///   商品名称
    /// </summary>
    [Description("商品名称")]
    public string GoodName { get; set; } = string.Empty;

    /// <summary>
    ///   通用名
    /// </summary>
    [Description("通用名")]
    public string ProductName { get; set; } = string.Empty;

    /// <summary>
    ///  商品类型
    /// </summary>
    [Description("商品标准类型")]
    public GoodsType? GoodType { get; set; }

    /// <summary>
    ///   药品/器械分类
    /// </summary>
    [Description("药品/器械分类")]
    public int DrugType { get; set; }

    /// <summary>
    ///   商品条码
    /// </summary>
    [Description("条形码")]
    public string GoodBarCode { get; set; } = string.Empty;

    /// <summary>
    /// 生产厂家
    /// </summary>
    [Description("生产厂家")]
    public string Factory { get; set; } = string.Empty;

    /// <summary>
    ///    生产厂家 地址
    /// </summary>
    [Description("生产地址")]
    public string FactoryAddress { get; set; } = string.Empty;

    /// <summary>
    ///   提示链接符及输入方式
    /// </summary>
    [Description("助记码")]
    public string DoCode { get; set; } = string.Empty;

    /// <summary>
    ///  剂型
    /// </summary>
    [Description("剂型")]
    public string Dosform { get; set; } = string.Empty;

    /// <summary>
    ///  商品品牌
    /// </summary>
    [Description("品牌")]
    public string Brand { get; set; } = string.Empty;

    /// <summary>
    ///  规格
    /// </summary>
    [Description("规格")]
    public string Spec { get; set; } = string.Empty;

    /// <summary>
    ///   最小制剂单位
    /// </summary>
    [Description("最小制剂单位")]
    public string MinPrepUnit { get; set; } = string.Empty;

    /// <summary>
    ///   包装规格
    /// </summary>
    [Description("包装规格")]
    public string PackageSpec { get; set; } = string.Empty;

    /// <summary>
    /// 包装数量
    /// </summary>
    [Description("包装数量")]
    public int? PackageQty { get; set; }

    /// <summary>
    ///   批准文号
    /// </summary>
    [Description("批准文号")]
    public string Aprvno { get; set; } = string.Empty;

    /// <summary>
    ///  上市许可持有人
    /// </summary>>
    [Description("上市许可持有人")]
    public string Holder { get; set; } = string.Empty;

    /// <summary>
    ///   商品单位
    /// </summary>
    [Description("商品单位")]
    public string Unit { get; set; } = string.Empty;

    /// <summary>
    ///   拆零单位
    /// </summary>
    [Description("商品拆零单位")]
    public string ChaiLingUnit { get; set; } = string.Empty;

    /// <summary>
    ///   商品库存数量
    /// </summary>
    [Description("商品库存数量")]
    public int StockQuantity { get; set; }

    /// <summary>
    ///   商品拆零库存数量
    /// </summary>
    [Description("商品拆零库存数量")]
    public int ChaiLingStockQuantity { get; set; }

    /// <summary>
    ///   商品价格
    /// </summary>
    [Description("商品价格")]
    public decimal SalePrice { get; set; }

    /// <summary>
    ///   会员价
    /// </summary>
    [Description("会员价")]
    public decimal? MemberPrice { get; set; }

    /// <summary>
    ///   最低售价
    /// </summary>
    [Description("最低售价")]
    public decimal? MinSalePrice { get; set; }

    /// <summary>
    ///   最新进价
    /// </summary>
    [Description("最新进价")]
    public decimal? LastBuyinPrice { get; set; }

    /// <summary>
    ///   最新拆零进价
    /// </summary>
    [Description("最新拆零进价")]
    public decimal? LastChaiLingBuyinPrice { get; set; }

    /// <summary>
    ///   商品拆零售价
    /// </summary>
    [Description("商品拆零售价")]
    public decimal ChaiLingSalePrice { get; set; }

    /// <summary>
    ///   是否允许拆零
    /// </summary>
    [Description("是否允许拆零")]
    public bool IsAllowChaiLing { get; set; } = false;

    /// <summary>
    ///  拆零转换比
    /// </summary>
    [Description("拆零转换比")]
    public int? ChaiLingRate { get; set; }

    /// <summary>
    /// 限购数量
    /// </summary>
    [Description("限购数量")]
    public int? LimitQuantity { get; set; }

    /// <summary>
    ///   预警库存数量
    /// </summary>
    [Description("预警库存数量")]
    public int? WarningStockQuantity { get; set; }

    /// <summary>
    ///  是否完成首营登记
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
    ///   是否进口药品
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

    #region 入库信息

    /// <summary>
    ///  单据编号
    /// </summary>
    [Description("单据编号")]
    public string OrderNo { get; set; } = null!;

    /// <summary>
    /// 批号
    /// </summary>
    [Description("批号")]
    public string BatchNo { get; set; } = null!;

    /// <summary>
    /// 是否拆零
    /// </summary>
    [Description("是否拆零")]
    public bool IsChaiLing { get; set; } = false;

    /// <summary>
    ///  单价
    /// </summary>
    [Description("单价")]
    public decimal Price { get; set; }

    /// <summary>
    ///  合计金额
    /// </summary>
    [Description("合计金额")]
    public decimal TotalAmt { get; set; } = 0;

    /// <summary>
    ///   成本价格
    /// </summary>
    [Description("成本价格")]
    public decimal CostPrice { get; set; }

    /// <summary>
    ///    生产日期
    /// </summary>
    [Description("生产日期")]
    public string MftDateEx { get; set; } = null!;
    /// <summary>
    ///  生产日期
    /// </summary>
    [Description("生产日期")]
    public DateTime MftDate { get; set; } = DateTime.Now.Date;

    /// <summary>
    /// 有效期
    /// </summary>
    [Description("有效期")]
    public string UsefulDateEx { get; set; } = null!;

    /// <summary>
    ///有效期
    /// </summary>
    [Description("有效期")]
    public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

    /// <summary>
    ///有效期时长
    /// </summary>
    [Description("有效期时长")]
    public int UsefulTimeLen { get; set; } = 36;

    /// <summary>
    ///有效期时间单位
    /// </summary>
    [Description("有效期时间单位")]
    public string UsefulTimeUnit { get; set; } = "月";

    /// <summary>
    /// 时间精度
    /// </summary>
    [Description("时间精度")]
    public string UsefulAndMftTimeAccuracy { get; set; } = "日";

    /// <summary>
    /// 供应商Id
    /// </summary>
    [Description("供应商Id")]
    public string SupplierId { get; set; } = null!;

    /// <summary>
    /// 供应商名称
    /// </summary>
    public string SupplierName { get; set; } = string.Empty;

    /// <summary>
    ///   商品供应商ABC分类
    /// </summary>
    [Description("商品ABC分类")]
    public string AbcClsfication { get; set; } = string.Empty;

    /// <summary>
    /// 所属经营范围
    /// </summary>
    [Description("所属经营范围")]
    public string BusinessScope { get; set; } = string.Empty;

    /// <summary>
    ///   商品储存条件
    /// </summary>
    [Description("储存条件")]
    public string StorageCondition { get; set; } = string.Empty;

    /// <summary>
    ///   生产企业许可证号
    /// </summary>
    [Description("生产企业许可证号")]
    public string ManufacturerLicenseNo { get; set; } = string.Empty;

    /// <summary>
    ///   供应商养护方式
    /// </summary>
    [Description("养护方式")]
    public string MaintenanceMethod { get; set; } = string.Empty;

    /// <summary>
    ///   商品本位码
    /// </summary>
    [Description("本位码")]
    public string GbCode { get; set; } = string.Empty;

    /// <summary>
    /// 标准码
    /// </summary>
    [Description("标准码")]
    public string StdCode { get; set; } = string.Empty;

    /// <summary>
    ///   商品追溯标识码
    /// </summary>
    [Description("追溯标识码")]
    public string DICode { get; set; } = string.Empty;

    /// <summary>
    ///   检测报告编号
    /// </summary>
    [Description("检测报告编号")]
    public string QualityReportNo { get; set; } = string.Empty;

    /// <summary>
    ///   医保标准代码
    /// </summary>
    [Description("医保标准代码")]
    public string MedicalInsuranceCode { get; set; } = string.Empty;

    /// <summary>
    ///   医保品名
    /// </summary>
    [Description("医保品名")]
    public string MedicalInsuranceName { get; set; } = string.Empty;

    /// <summary>
    ///   医保生产厂家名
    /// </summary>
    [Description("医保生产厂家名")]
    public string MedicalInsuranceFactory { get; set; } = string.Empty;

    /// <summary>
    ///   医保处方用药分类
    /// </summary>
    [Description("医保处方用药分类")]
    public string MedicalInsurancePrescriptionCategory { get; set; } = string.Empty;

    /// <summary>
    ///   医保药品分类
    /// </summary>
    [Description("医保药品分类")]
    public string MedicalInsuranceDrugCategory { get; set; } = string.Empty;

    /// <summary>
    /// 已完成对照上传的医保代码
    /// </summary>
    [Description("已完成对照上传的医保代码")]
    public string ProjectCode { get; set; } = string.Empty;

    /// <summary>
    ///   商品用法用量
    /// </summary>
    [Description("用法用量")]
    public string EachDos { get; set; } = string.Empty;

    /// <summary>
    ///   商品适应症
    /// </summary>
    [Description("适应症")]
    public string EfccAtd { get; set; } = string.Empty;

    /// <summary>
    ///    禁忌药品
    /// </summary>
    [Description("禁忌药品")]
    public string ContraindicatedDrugs { get; set; } = string.Empty;

    /// <summary>
    ///  注意事项
    /// </summary>
    [Description("注意事项")]
    public string Precautions { get; set; } = string.Empty;

    /// <summary>
    /// 特殊商品类型
    /// </summary>
    [Description("特殊商品类型")]
    public string SpecialGoodsType { get; set; } = string.Empty;

    /// <summary>
    ///  状态
    /// </summary>
    [Description("状态")]
    public GoodsStatus? GoodsState { get; set; } = GoodsStatus.Normal;

    #endregion

    /// <summary>
    ///  购进/销售单位
    /// </summary>
    [Description("购进/销售单位")]
    public string TradingUnit { get; set; } = string.Empty;

    /// <summary>
    ///  商品单位
    /// </summary>
    public string GoodsUnit { get; set; } = string.Empty;

    #region   盘点信息

    /// <summary>
    ///   行号
    /// </summary>
    [Description("行号")]
    public int Index { get; set; }

    /// <summary>
    /// 盘点前数量
    /// </summary>
    [Description("盘点前数量")]
    public virtual int PreQuantity { get; set; }

    /// <summary>
    ///   实盘数量
    /// </summary>
    [Description("实盘数量")]
    public int AfterQuantity { get; set; }

    /// <summary>
    ///   实盘数量（AfterQuantity 的别名）
    /// </summary>
    public int Quantity
    {
        // Quantity has no storage of its own. It reads and writes AfterQuantity, so setting either
        // name changes the same counted value. Code that fills both in sequence keeps whichever it
        // assigns last.
        get { return AfterQuantity; }
        // The setter passes any int straight through, including zero or a negative value. No range
        // check happens here, so any limit on counted quantities has to be enforced by the caller.
        set { AfterQuantity = value; }
    }

    /// <summary>
    ///   差异数量
    /// </summary>
    public int DiffAmount { get; set; } = 0;

    /// <summary>
    ///  差异原因
    /// </summary>
    [Description("差异原因")]
    public string DiffReason { get; set; } = null!;

    /// <summary>
    ///  差异处理方式
    /// </summary>
    [Description("差异处理方式")]
    public string DiffHandleMethod { get; set; } = null!;

    /// <summary>
    ///  货位号
    /// </summary>
    [Description("货位号")]
    public string LocationCode { get; set; } = null!;

    /// <summary>
    ///  仓库Id
    /// </summary>
    [Description("仓库Id")]
    public string WarehouseId { get; set; } = null!;

    /// <summary>
    ///  备注
    /// </summary>
    [Description("备注")]
    public string Remark { get; set; } = null!;

    /// <summary>
    /// 盘点状态
    /// </summary>
    [Description("盘点状态")]
    public CountStatus CountStatus { get; set; }

    /// <summary>
    /// 扫码累加次数
    /// </summary>
    [Description("扫码累加次数")]
    public int ScanCount { get; set; } = 0;

    /// <summary>
    /// 追溯码
    /// </summary>
    [Description("追溯码")]
    public string? TraceCode { get; set; }

    /// <summary>
    /// 最后扫码时间
    /// </summary>
    [Description("最后扫码时间")]
    public DateTime? ScannedAt { get; set; }

    /// <summary>
    /// 最后扫码操作员
    /// </summary>
    [Description("最后扫码操作员")]
    public string? ScannedBy { get; set; }

    /// <summary>
    /// 是否可疑
    /// </summary>
    [Description("是否可疑")]
    public bool IsSuspect { get; set; } = false;

    /// <summary>
    /// 可疑原因
    /// </summary>
    [Description("可疑原因")]
    public string? SuspectReason { get; set; }

    /// <summary>
    /// 损耗容差（单位数量）
    /// </summary>
    [Description("损耗容差")]
    public decimal DiffTolerance { get; set; } = 0;

    /// <summary>
    /// 签名链Id
    /// </summary>
    [Description("签名链Id")]
    public string? SignatureChainId { get; set; }

    /// <summary>
    /// 所属轮次
    /// </summary>
    [Description("所属轮次")]
    public int Round { get; set; } = 1;

    /// <summary>
    /// 最后修改轮次
    /// </summary>
    [Description("最后修改轮次")]
    public int LastModifyRound { get; set; } = 1;
}
#endregion

/// <summary>
/// This is a non-persisted pairing of one count header with its line items. DisableSyncStructure
/// stops FreeSql from creating or altering a table for this class when the schema is synced.
/// </summary>
[Table(DisableSyncStructure = true)]
public class InventoryInfoDto
{
    /// <summary>
    /// Main starts out null even though its type is declared non-nullable, so it must be assigned
    /// before anything reads it. Details, by contrast, always starts as an empty list, which makes
    /// a header with no lines a valid shape.
    /// </summary>
    public InventoryMainDto Main { get; set; } = null!;

    /// <summary>
    /// This list begins empty rather than null, so callers can add to it or enumerate it straight
    /// away. Nothing here checks that the details belong to Main or that their line numbers are
    /// unique.
    /// </summary>
    public List<InventoryDetailDto> Details { get; set; } = new List<InventoryDetailDto>();
}

/// <summary>
/// 盘点主单DTO
/// </summary>
[Table(DisableSyncStructure = true)]
public class InventoryMainDto :
    BaseTradeMainWithAuditDto
{
    /// <summary>
    /// 盘点责任人ID
    /// </summary>
    [Description("盘点责任人ID")]
    public string? ResponsiblePersonId { get; set; }

    /// <summary>
    /// 盘点责任人姓名
    /// </summary>
    [FreeSql.DataAnnotations.Column(IsIgnore = true)]
    [Description("盘点责任人姓名")]
    public string? ResponsiblePersonName { get; set; }

    /// <summary>
    /// 盘点开始时间
    /// </summary>
    [Description("盘点开始时间")]
    public DateTime? InventoryStartTime { get; set; }

    /// <summary>
    /// 盘点结束时间
    /// </summary>
    [Description("盘点结束时间")]
    public DateTime? InventoryEndTime { get; set; }

    /// <summary>
    /// 总盈亏数量
    /// </summary>
    [Description("总盈亏数量")]
    public int TotalDiffQuantity { get; set; } = 0;

    /// <summary>
    /// 总盈亏金额
    /// </summary>
    [Description("总盈亏金额")]
    public decimal TotalDiffAmount { get; set; } = 0;

    /// <summary>
    /// 盘点状态
    /// </summary>
    [Description("盘点状态")]
    public InventoryStatus InventoryStatus { get; set; }

    /// <summary>
    /// 备注信息
    /// </summary>
    [Description("备注信息")]
    public string Remark { get; set; } = null!;

    /// <summary>
    /// 异步展开进度
    /// </summary>
    [Description("异步展开进度")]
    public int ExpansionProgress { get; set; } = 0;

    /// <summary>
    /// 异步展开状态
    /// </summary>
    [Description("异步展开状态")]
    public string ExpansionStatus { get; set; } = null!;

    /// <summary>
    /// 订单类型
    /// </summary>
    [Description("订单类型")]
    public override OrderType OrderType { get; set; } = OrderType.PD;

    /// <summary>
    /// 盘点类型
    /// </summary>
    [Description("盘点类型")]
    public string InventoryType { get; set; } = "全盘";

    /// <summary>
    /// 盘点轮次
    /// </summary>
    [Description("盘点轮次")]
    public int InventoryRound { get; set; } = 1;

    /// <summary>
    /// 父盘点单Id
    /// </summary>
    [Description("父盘点单Id")]
    public string? ParentInventoryId { get; set; }

    /// <summary>
    /// 复盘触发策略：
    ///   All=全量复盘 / Diff=仅有差异品种（默认） / None=不复盘
    /// </summary>
    [Description("复盘触发策略")]
    public string RecountBy { get; set; } = "Diff";

    /// <summary>
    /// 是否盲盘
    /// </summary>
    [Description("是否盲盘")]
    public bool IsBlindMode { get; set; } = false;

    /// <summary>
    /// 冻结策略
    ///   None=不冻结 / Local=盘点期间冻结 / Global=全局冻结
    /// </summary>
    [Description("冻结策略")]
    public string FreezePolicy { get; set; } = null!;

    /// <summary>冻结起始时间</summary>
    [Description("冻结起始时间")]
    public DateTime? FreezeStartTime { get; set; }

    /// <summary>冻结结束时间</summary>
    [Description("冻结结束时间")]
    public DateTime? FreezeEndTime { get; set; }

    /// <summary>分类盘点过滤（经营分类列表，逗号分隔）</summary>
    [Description("分类盘点过滤")]
    public string CategoryFilter { get; set; } = null!;

    /// <summary>分区盘点过滤（货位前缀列表，逗号分隔）</summary>
    [Description("分区盘点过滤")]
    public string LocationFilter { get; set; } = null!;

    /// <summary>冗余字段：已盘点明细数</summary>
    [Description("已盘点明细数")]
    public int TotalCountedItems { get; set; } = 0;

    /// <summary>冗余字段：有差异明细数</summary>
    [Description("有差异明细数")]
    public int TotalDiffRows { get; set; } = 0;

    /// <summary>乐观锁版本号</summary>
    [Description("乐观锁版本")]
    public int RowVersion { get; set; } = 0;

    /// <summary>强制追溯码盘点（true=逐码扫描；false=整批件）</summary>
    [Description("强制追溯码盘点")]
    public bool TraceCodeRequired { get; set; } = false;

    /// <summary>GSP 特殊品类标记（冷链/麻精/危化/易制毒，逗号分隔）</summary>
    [Description("GSP特殊品类")]
    public string GspCategoryTag { get; set; } = null!;

    /// <summary>待复盘子单数</summary>
    [Description("待复盘子单数")]
    public int ParentWaitingCount { get; set; } = 0;
}

/// <summary>
/// 盘点库存列表DTO（用于查询库存批次）
/// </summary>
[Table(DisableSyncStructure = true)]
public class InventoryStockListDto
{
    /// <summary>
    /// This row lists one stock batch for a stock-taking query. DisableSyncStructure on the class
    /// keeps FreeSql from mapping it to a table of its own. GoodsUnit and CostTotalAmt are computed
    /// on read, and since they have no setters there is nothing to store back.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// The item code is the same field name used on InventoryDetailDto. Keeping the names aligned
    /// matters for any mapping between the batch listing and the count lines.
    /// </summary>
    [Description("商品编码")]
    public string GoodCode { get; set; } = string.Empty;

    [Description("商品名称")]
    public string GoodName { get; set; } = string.Empty;

    /// <summary>
    /// Unlike the detail DTO, GoodType here is not nullable, so a missing value arrives as the
    /// enum's default.
    /// </summary>
    [Description("商品类型")]
    public GoodsType GoodType { get; set; }

    [Description("生产厂家")]
    public string Factory { get; set; } = string.Empty;

    [Description("包装规格")]
    public string PackageSpec { get; set; } = string.Empty;

    [Description("规格")]
    public string Spec { get; set; } = string.Empty;

    /// <summary>
    /// Both dates are non-nullable DateTime fields with no initialiser, so an unfilled row carries
    /// DateTime.MinValue rather than null.
    /// </summary>
    [Description("生产日期")]
    public DateTime MftDate { get; set; }

    [Description("有效期")]
    public DateTime UsefulDate { get; set; }

    /// <summary>
    /// Unit is the main unit. GoodsUnit returns this value whenever IsChaiLing is false.
    /// </summary>
    [Description("主单位")]
    public string Unit { get; set; } = string.Empty;

    /// <summary>
    /// ChaiLingUnit is the split-pack unit. GoodsUnit returns it only when IsChaiLing is true, even
    /// if it is empty.
    /// </summary>
    [Description("拆零单位")]
    public string ChaiLingUnit { get; set; } = string.Empty;

    // 拆零时取拆零单位，否则取主单位
    public string GoodsUnit =>  IsChaiLing ? ChaiLingUnit : Unit;

    /// <summary>
    /// Each listing row is keyed by item code plus batch number. A single item with several batches
    /// appears as several rows.
    /// </summary>
    [Description("批号")]
    public string BatchNo { get; set; } = string.Empty;

    /// <summary>
    /// This flag decides both which unit GoodsUnit reports and how StockQuantity should be read:
    /// split-pack units when it is true, main units otherwise.
    /// </summary>
    [Description("是否拆零")]
    public bool IsChaiLing { get; set; }

    /// <summary>
    /// The quantity is in the unit that GoodsUnit reports. It feeds CostTotalAmt directly, so a
    /// negative stock value gives a negative cost total.
    /// </summary>
    [Description("库存数量")]
    public int StockQuantity { get; set; }

    /// <summary>
    /// This is a non-nullable int here, whereas the detail DTO's field of the same name is
    /// nullable. A missing warning level therefore arrives as 0.
    /// </summary>
    [Description("预警库存数量")]
    public int WarningStockQuantity { get; set; }

    /// <summary>
    /// This is the per-unit cost that CostTotalAmt multiplies by the quantity. It has to be in the
    /// same unit as StockQuantity for the product to mean anything.
    /// </summary>
    [Description("成本单价（移动加权平均）")]
    public decimal CostPrice { get; set; }

    /// <summary>
    /// 合计成本金额 = 当前数量 × 成本单价
    /// </summary>
    public decimal CostTotalAmt => StockQuantity * CostPrice;

    /// <summary>
    /// This is a stored total, and nothing on this class derives it.
    /// </summary>
    [Description("进货总金额")]
    public decimal TotalBuyinAmt { get; set; }

    /// <summary>
    /// This is a stored total, and nothing on this class derives it.
    /// </summary>
    [Description("销售总金额")]
    public decimal TotalSaleAmt { get; set; }

    /// <summary>
    /// The main-unit retail price. There is a separate split-pack price, so which one applies
    /// depends on IsChaiLing.
    /// </summary>
    [Description("当前零售价")]
    public decimal SalePrice { get; set; }

    /// <summary>
    /// The split-pack retail price, which pairs with ChaiLingUnit.
    /// </summary>
    [Description("当前拆零售价")]
    public decimal ChaiLingSalePrice { get; set; }
}

/// <summary>
/// 医疗企业营业执照DTO
/// </summary>
public class MedicalEnterpriseLicenseDto
{
    /// <summary>
    ///    医疗药品执业许可证
    /// </summary>
    [Newtonsoft.Json.JsonProperty("医疗药品经营企业许可证编号")]
    public string LicenseNumber { get; set; } = string.Empty;

    /// <summary>
    ///   企业名称
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业名称")]
    public string CompanyName { get; set; } = string.Empty;

    /// <summary>
    ///   企业名称（精简）
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业名称_精简")]
    public string CompanyNameSimple { get; set; } = string.Empty;

    /// <summary>
    ///   企业注册地
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业注册地址")]
    public string CompanyRegisterAddress { get; set; } = string.Empty;

    /// <summary>
    ///   企业注册地
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业注册地址_省份")]
    public string CompanyRegisterAddressProvince { get; set; } = string.Empty;

    /// <summary>
    ///   企业注册地
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业注册地址_城市")]
    public string CompanyRegisterAddressCity { get; set; } = string.Empty;

    /// <summary>
    ///   企业注册地
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业注册地址_区域")]
    public string CompanyRegisterAddressArea { get; set; } = string.Empty;

    /// <summary>
    ///   企业注册地
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业注册地址_国家行政编码")]
    public string CompanyRegisterAddressAreaCode { get; set; } = string.Empty;

    /// <summary>
    ///   企业法人
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业法人代表")]
    public string LegalRepresentative { get; set; } = string.Empty;

    /// <summary>
    ///   企业负责人
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业负责人")]
    public string Manager { get; set; } = string.Empty;

    /// <summary>
    ///   企业质量负责人
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业质量负责人")]
    public string QualityManager { get; set; } = string.Empty;

    /// <summary>
    ///   企业经营方式
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业经营方式")]
    public string CompanyOperationMode { get; set; } = string.Empty;

    /// <summary>
    ///   企业经营范围
    /// </summary>
    [Newtonsoft.Json.JsonProperty("企业经营范围")]
    public string CompanyBusinessScope { get; set; } = string.Empty;

    /// <summary>
    ///   许可证批准日期
    /// </summary>
    [Newtonsoft.Json.JsonProperty("医疗药品经营企业许可证批准日期")]
    public string LicenseApproveDate { get; set; } = string.Empty;

    /// <summary>
    ///   许可证失效日期
    /// </summary>
    [Newtonsoft.Json.JsonProperty("医疗药品经营企业许可证有效期")]
    public string LicenseExpiryDate { get; set; } = string.Empty;

    /// <summary>
    /// 发证机构
    /// </summary>
    [Newtonsoft.Json.JsonProperty("医疗药品经营企业许可证发证机构")]
    public string LicenseIssuingAuthority { get; set; } = string.Empty;

    /// <summary>
    /// 许可证状态
    /// </summary>
    [Newtonsoft.Json.JsonProperty("医疗药品经营企业许可证状态")]
    public string LicenseStatus { get; set; } = string.Empty;

    /// <summary>
    ///   打标，标识为国内还是国外数据
    /// </summary>
    [Newtonsoft.Json.JsonProperty("数据编码")]
    public string DataCode { get; set; } = string.Empty;
}

/// <summary>
/// 医疗企业营业执照DTO
/// </summary>
public class MedicalEnterpriseLicenseDtoJ
{
    /// <summary>
    ///    医疗药品执业许可证
    /// </summary>
    public string LicenseNumber { get; set; } = string.Empty;

    /// <summary>
    ///   企业名称
    /// </summary>
    public string CompanyName { get; set; } = string.Empty;

    /// <summary>
    ///   企业名称（精简）
    /// </summary>
    public string CompanyNameSimple { get; set; } = string.Empty;

    /// <summary>
    ///   企业注册地
    /// </summary>
    public string CompanyRegisterAddress { get; set; } = string.Empty;

    /// <summary>
    ///   企业注册地
    /// </summary>
    public string CompanyRegisterAddressProvince { get; set; } = string.Empty;

    /// <summary>
    ///   企业注册地
    /// </summary>
    public string CompanyRegisterAddressCity { get; set; } = string.Empty;

    /// <summary>
    ///   企业注册地
    /// </summary>
    public string CompanyRegisterAddressArea { get; set; } = string.Empty;

    /// <summary>
    ///   企业注册地
    /// </summary>
    public string CompanyRegisterAddressAreaCode { get; set; } = string.Empty;

    /// <summary>
    ///   企业法人
    /// </summary>
    public string LegalRepresentative { get; set; } = string.Empty;

    /// <summary>
    ///   企业负责人
    /// </summary>
    public string Manager { get; set; } = string.Empty;

    /// <summary>
    ///   企业质量负责人
    /// </summary>
    public string QualityManager { get; set; } = string.Empty;

    /// <summary>
    ///   企业经营方式
    /// </summary>
    public string CompanyOperationMode { get; set; } = string.Empty;

    /// <summary>
    ///   企业经营范围
    /// </summary>
    public string CompanyBusinessScope { get; set; } = string.Empty;

    /// <summary>
    ///   许可证批准日期
    /// </summary>
    public string LicenseApproveDate { get; set; } = string.Empty;

    /// <summary>
    ///   许可证失效日期
    /// </summary>
    public string LicenseExpiryDate { get; set; } = string.Empty;

    /// <summary>
    /// 发证机构
    /// </summary>
    public string LicenseIssuingAuthority { get; set; } = string.Empty;

    /// <summary>
    /// 许可证状态
    /// </summary>
    public string LicenseStatus { get; set; } = string.Empty;

    /// <summary>
    ///   打标，标识为国内还是国外数据
    /// </summary>
    public string DataCode { get; set; } = string.Empty;
}

/// <summary>
/// This carries the query string echoed back inside a licence lookup response. The JSON key is
/// mapped through JsonProperty, so renaming the C# property does not change the wire format.
/// </summary>
public class IndexConditionDto
{
    /// <summary>
    ///  索引条件(查询参数字符串)
    /// </summary>
    [Newtonsoft.Json.JsonProperty("索引字符串")]
    public string IndexString { get; set; } = string.Empty;
}

/// <summary>
/// 医疗企业营业执照Post请求返回结果DTO
/// </summary>
public class MedicalEnterpriseLicenseRequestResultDto
{
    /// <summary>
    ///   索引条件
    /// </summary>
    [Newtonsoft.Json.JsonProperty("索引条件")]
    public IndexConditionDto IndexCondition { get; set; } = new IndexConditionDto();

    /// <summary>
    ///   索引状态
    /// </summary>
    [Newtonsoft.Json.JsonProperty("索引状态")]
    public string IndexStatus { get; set; } = string.Empty;

    /// <summary>
    ///   总数据数量
    /// </summary>
    [Newtonsoft.Json.JsonProperty("索引总数量")]
    public string IndexTotalCount { get; set; } = string.Empty;

    /// <summary>
    /// 总页数
    /// </summary>
    [Newtonsoft.Json.JsonProperty("索引总页数")]
    public string IndexTotalPages { get; set; } = string.Empty;

    /// <summary>
    ///   每页数量
    /// </summary>
    [Newtonsoft.Json.JsonProperty("索引页容量")]
    public string IndexPageSize { get; set; } = string.Empty;

    /// <summary>
    ///   索引页序号
    /// </summary>
    [Newtonsoft.Json.JsonProperty("索引页序号")]
    public string IndexPageNumber { get; set; } = string.Empty;

    /// <summary>
    ///   索引数据
    /// </summary>
    [Newtonsoft.Json.JsonProperty("索引实体信息")]
    public List<MedicalEnterpriseLicenseDto> IndexEntityInfo { get; set; } = new List<MedicalEnterpriseLicenseDto>();
}

/// <summary>
/// 索引条件DTO
/// </summary>
public class IndexConditionDtoJ
{
    /// <summary>
    /// This class has no JsonProperty mapping, so Newtonsoft.Json reads and writes the key
    /// IndexString as written here. It does not use the mapped key that IndexConditionDto uses.
    /// </summary>
    public string IndexString { get; set; } = string.Empty;
}


/// <summary>
/// This is the same shape as MedicalEnterpriseLicenseRequestResultDto but without JsonProperty
/// attributes, so it serialises using the C# property names. IndexCondition is still typed as
/// IndexConditionDto, which keeps the mapped JSON key and not the key of IndexConditionDtoJ. The
/// paging counts are all strings, so callers must parse them, and an empty string means no value
/// was supplied.
/// </summary>
public class MedicalEnterpriseLicenseRequestResultDtoJ
{
    /// <summary>
    ///   索引条件
    /// </summary>
    public IndexConditionDto IndexCondition { get; set; } = new IndexConditionDto();

    /// <summary>
    ///   索引状态
    /// </summary>
    public string IndexStatus { get; set; } = string.Empty;

    /// <summary>
    ///   总数据数量
    /// </summary>
    public string IndexTotalCount { get; set; } = string.Empty;

    /// <summary>
    /// 总页数
    /// </summary>
    public string IndexTotalPages { get; set; } = string.Empty;

    /// <summary>
    ///   每页数量
    /// </summary>
    public string IndexPageSize { get; set; } = string.Empty;

    /// <summary>
    ///   索引页序号
    /// </summary>
    public string IndexPageNumber { get; set; } = string.Empty;

    /// <summary>
    ///   索引数据
    /// </summary>
    public List<MedicalEnterpriseLicenseDtoJ> IndexEntityInfo { get; set; } = new List<MedicalEnterpriseLicenseDtoJ>();
}

/// <summary>
/// 医保药品对照查询入参
/// </summary>
public class MedicalInsuranceLookupInput
{
    /// <summary>生产厂家名称关键字（模糊，可空）</summary>
    public string Keyword { get; set; } = string.Empty;

    /// <summary>生产厂家名（精确，可空）</summary>
    public string Factory { get; set; } = string.Empty;

    /// <summary>药品类型（"化学药" / "生物药品" / "中成药" / "器械" 等，可空）</summary>
    public string GoodType { get; set; } = string.Empty;

    /// <summary>页码（默认 1）</summary>
    public int PageNo { get; set; } = 1;

    /// <summary>每页条数（默认 20）</summary>
    public int PageSize { get; set; } = 20;
}

/// <summary>
/// 单条医保药品对照查询结果
/// </summary>
public class MedicalInsuranceLookupResult
{
    /// <summary>
    /// This is the insurance-side code. On InventoryDetailDto it sits beside ProjectCode, which
    /// holds the code whose mapping upload has finished.
    /// </summary>
    public string MedicalInsuranceCode { get; set; } = string.Empty;
    /// <summary>
    /// The name as it appears in the insurance catalogue. It can differ from ProductName below,
    /// which carries the generic name.
    /// </summary>
    public string MedicalInsuranceName { get; set; } = string.Empty;
    /// <summary>
    /// The manufacturer as the insurance catalogue records it. Factory below is kept separately, so
    /// the two may not match.
    /// </summary>
    public string MedicalInsuranceFactory { get; set; } = string.Empty;
    public string MedicalInsuranceDrugCategory { get; set; } = string.Empty;
    public string MedicalInsurancePrescriptionCategory { get; set; } = string.Empty;
    /// <summary>
    /// The field names in this block match InventoryDetailDto, so a picked value can be copied
    /// across by name.
    /// </summary>
    public string ProductName { get; set; } = string.Empty;
    public string Factory { get; set; } = string.Empty;
    public string Dosform { get; set; } = string.Empty;
    public string Spec { get; set; } = string.Empty;
    public string Aprvno { get; set; } = string.Empty;
    public string GbCode { get; set; } = string.Empty;
    public string Holder { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    public string MinPrepUnit { get; set; } = string.Empty;
    public string PackageSpec { get; set; } = string.Empty;
    /// <summary>
    /// This is a non-nullable int, so an absent package quantity reads as 0. On the detail DTO the
    /// same field is nullable, and there it would read as null.
    /// </summary>
    public int PackageQty { get; set; }
    public string EachDos { get; set; } = string.Empty;
    public string EfccAtd { get; set; } = string.Empty;
    /// <summary>
    /// This field has no same-named property on InventoryDetailDto.
    /// </summary>
    public string DrugExpy { get; set; } = string.Empty;
    /// <summary>
    /// Here GoodType is free text, using the same kind of values as the lookup input. On
    /// InventoryDetailDto the field of the same name is the GoodsType enum, so it cannot be copied
    /// across without a conversion.
    /// </summary>
    public string GoodType { get; set; } = string.Empty;
    /// <summary>
    /// This field has no same-named property on InventoryDetailDto.
    /// </summary>
    public string Matl { get; set; } = string.Empty;
    /// <summary>
    /// This field has no same-named property on InventoryDetailDto.
    /// </summary>
    public string McsType { get; set; } = string.Empty;
}

/// <summary>
/// 药品检索结果分页容器
/// </summary>
public class MedicalInsuranceLookupListResult
{
    /// <summary>
    /// The list holds one page of results and starts empty, never null. Total counts every match
    /// across all pages, not just List.Count.
    /// </summary>
    public List<MedicalInsuranceLookupResult> List { get; set; } = new List<MedicalInsuranceLookupResult>();
    /// <summary>
    /// Total together with PageSize gives the number of pages. For example, 45 matches at 20 per
    /// page makes 3 pages, and the last page holds 5 rows.
    /// </summary>
    public int Total { get; set; }
    /// <summary>
    /// These echo back the page that was actually served. Going by the lookup input's defaults,
    /// paging starts at 1.
    /// </summary>
    public int PageNo { get; set; }
    public int PageSize { get; set; }
}

/// <summary>
/// 药品库选单用户确认后的意图载体
/// </summary>
public class MedicalLookupSelection
{
    /// <summary>
    /// 药品库选中条目的业务字段快照
    /// </summary>
    public MedicalInsuranceLookupResult Medical { get; set; } = new MedicalInsuranceLookupResult();

    /// <summary>用户勾选确认的字段 tag 集合</summary>
    public HashSet<string> PickedFields { get; set; } = new HashSet<string>();
}
