using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using System.Collections.Generic;
using FreeSql.DataAnnotations;
using System;
using System.ComponentModel;
using Jalvanor.Erp.Models.Dtos.Base;

namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// 商品信息表
/// </summary>
[Table(DisableSyncStructure = true)]
public class GoodsBaseinfoDto : BaseDto, IAttachmentContainer, ITenant, IAbsoluteRowNumberModel
{
    /// <summary>
    /// 商品标准类型（不含自定义）
    /// </summary>
    [Description("商品标准类型（不含自定义）")]
    public GoodsType GoodType { get; set; }

    /// <summary>
    /// A plain int with no Description, so its allowed values are not fixed here. The batch cost
    /// record carries the same field, labelled as drug/device classification.
    /// </summary>
    public int DrugType { get; set; }

    /// <summary>
    /// 包装数量
    /// </summary>
    [Description("包装数量")]
    public int PackageQty { get; set; }

    /// <summary>
    /// 库存数量
    /// </summary>
    [Description("库存数量")]
    public int StockQuantity { get; set; }

    /// <summary>
    /// 拆零库存数量
    /// </summary>
    [Description("拆零库存数量")]
    public int ChaiLingStockQuantity { get; set; }

    /// <summary>
    /// 零售价
    /// </summary>
    [Description("零售价")]
    public decimal SalePrice { get; set; }

    /// <summary>
    /// 会员价
    /// </summary>
    [Description("会员价")]
    public decimal MemberPrice { get; set; }

    /// <summary>
    /// 最低售价
    /// </summary>
    [Description("最低售价")]
    public decimal MinSalePrice { get; set; }

    /// <summary>
    /// 最新进价
    /// </summary>
    [Description("最新进价")]
    public decimal LastBuyinPrice { get; set; }

    /// <summary>
    /// 最新进价
    /// </summary>
    [Description("最新进价")]
    public decimal LastChaiLingBuyinPrice { get; set; }

    /// <summary>
    /// 限购数量
    /// </summary>
    [Description("限购数量")]
    public int LimitQuantity { get; set; }

    /// <summary>
    /// 预警库存数量
    /// </summary>
    [Description("预警库存数量")]
    public int WarningStockQuantity { get; set; }

    /// <summary>
    /// 是否允许拆零
    /// </summary>
    [Description("是否允许拆零")]
    public bool IsAllowChaiLing { get; set; }

    /// <summary>
    /// 拆零转换比
    /// </summary>
    [Description("拆零转换比")]
    public int ChaiLingRate { get; set; }

    /// <summary>
    /// 拆零零售价
    /// </summary>
    [Description("拆零零售价")]
    public decimal ChaiLingSalePrice { get; set; }

    /// <summary>
    /// 是否完成首营登记
    /// </summary>
    [Description("是否完成首营登记")]
    public bool IsFirstApvRegistered { get; set; }

    /// <summary>
    /// 是否允许销售时临时调整价格
    /// </summary>
    [Description("是否允许销售时临时调整价格")]
    public bool IsAllowPosEditSalePrice { get; set; }

    /// <summary>
    /// 是否允许销售时调整打折比例
    /// </summary>
    [Description("是否允许销售时调整打折比例")]
    public bool IsAllowPosEditDiscount { get; set; }

    /// <summary>
    /// 是否进口药品
    /// </summary>
    [Description("是否进口药品")]
    public bool IsImportedDrug { get; set; }

    /// <summary>
    /// 积分系数
    /// </summary>
    [Description("积分系数")]
    public decimal PointRate { get; set; }

    /// <summary>
    /// The switch for the commission values that follow. CommissionType defaults to None, so a new
    /// instance with this false has no commission configured.
    /// </summary>
    public bool IsUseCommission { get; set; }

    /// <summary>
    /// 固定提成金额值
    /// </summary>
    [Description("固定提成金额值")]
    public decimal CommissionFixedAmount { get; set; }

    /// <summary>
    /// 按销售价格提成比例值
    /// </summary>
    [Description("按销售价格提成比例值")]
    public decimal CommissionSalesPriceRate { get; set; }

    /// <summary>
    /// 按销售利润提成比例值
    /// </summary>
    [Description("按销售利润提成比例值")]
    public decimal CommissionProfitRate { get; set; }

    /// <summary>
    /// 批准文号有效期至
    /// </summary>
    [Description("批准文号有效期至")]
    public DateTime? AprvnoExpiryDate { get; set; }

    /// <summary>
    /// 最大库存数量
    /// </summary>
    [Description("最大库存数量")]
    public int MaxStockQuantity { get; set; }

    /// <summary>
    /// 最小库存数量
    /// </summary>
    [Description("最小库存数量")]
    public int MinStockQuantity { get; set; }

    /// <summary>
    /// 绑定货位Id
    /// </summary>
    [Description("绑定货位Id")]
    public string StockId { get; set; }

    /// <summary>
    /// 默认货位Id
    /// </summary>
    [Description("默认货位Id")]
    public string? DefaultShelfId { get; set; }

    /// <summary>
    /// 默认货位名称
    /// </summary>
    [Description("默认货位名称")]
    public string? DefaultShelfName { get; set; }

    /// <summary>
    /// 默认仓库Id
    /// </summary>
    [Description("默认仓库Id")]
    public string DefaultWarehouseId { get; set; }

    /// <summary>
    /// 默认仓库名称
    /// </summary>
    [Description("默认仓库名称")]
    public string DefaultWarehouseName { get; set; }

    /// <summary>
    /// 是否完成医保对码
    /// </summary>
    [Description("是否完成医保对码")]
    public bool IsMedicalInsuranceMapped { get; set; }

    /// <summary>
    /// 是否四类药
    /// </summary>
    [Description("是否四类药")]
    public bool IsFourCategoryDrug { get; set; }

    /// <summary>
    /// 是否限制性用药
    /// </summary>
    [Description("是否限制性用药")]
    public bool IsRestrictedDrug { get; set; }

    /// <summary>
    /// 质量标准
    /// </summary>
    [Description("质量标准")]
    public string? QltyStandard { get; set; }

    /// <summary>
    /// 是否为标准信息
    /// </summary>
    [Description("是否为标准信息")]
    public bool IsStandardInfo { get; set; }

    /// <summary>
    /// Column(IsIgnore) keeps FreeSql from mapping this to a column. The value exists only in
    /// memory and must be set after the query, never read back from the table.
    /// </summary>
    [Column(IsIgnore = true)] public int RowNumber { get; set; }
    /// <summary>
    /// Not mapped by FreeSql either. It is a display flag, set per result and never stored.
    /// </summary>
    [Column(IsIgnore = true)] public bool ShowRowNumber { get; set; }
    /// <summary>
    /// Not mapped by FreeSql. Like RowNumber, it is filled after loading and is lost on save.
    /// </summary>
    [Column(IsIgnore = true)] public int Idx { get; set; }

    /// <summary>
    /// Read-only and always mirrors GoodCode, so it changes whenever GoodCode changes. With no
    /// setter, a deserializer cannot fill it from input.
    /// </summary>
    public string BusiOrderNo { get => GoodCode; }
    /// <summary>
    /// String form of Id, recomputed on every read. It has no setter, so it cannot be assigned
    /// separately from Id.
    /// </summary>
    public string BusiId { get => Id.ToString(); }
    /// <summary>
    /// Unlike the string members below, this has no initializer, so it stays null until assigned.
    /// Callers must allow for null here.
    /// </summary>
    public string Image { get; set; }

    /// <summary>
    /// 商品码
    /// </summary>
    [Description("商品码")]
    public string GoodCode { get; set; } = string.Empty;

    /// <summary>
    /// 商品名称
    /// </summary>
    [Description("商品名称")]
    public string GoodName { get; set; } = string.Empty;

    /// <summary>
    /// 通用名
    /// </summary>
    [Description("通用名")]
    public string ProductName { get; set; } = string.Empty;

    /// <summary>
    /// 条形码
    /// </summary>
    [Description("条形码")]
    public string GoodBarCode { get; set; } = string.Empty;

    /// <summary>
    /// 生产厂家
    /// </summary>
    [Description("生产厂家")]
    public string Factory { get; set; } = string.Empty;

    /// <summary>
    /// 生产地址
    /// </summary>
    [Description("生产地址")]
    public string FactoryAddress { get; set; } = string.Empty;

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
    /// 品牌
    /// </summary>
    [Description("品牌")]
    public string Brand { get; set; } = string.Empty;

    /// <summary>
    /// 规格
    /// </summary>
    [Description("规格")]
    public string Spec { get; set; } = string.Empty;

    /// <summary>
    /// 最小制剂单位
    /// </summary>
    [Description("最小制剂单位")]
    public string MinPrepUnit { get; set; } = string.Empty;

    /// <summary>
    /// 包装规格
    /// </summary>
    [Description("包装规格")]
    public string PackageSpec { get; set; } = string.Empty;

    /// <summary>
    /// 批准文号
    /// </summary>
    [Description("批准文号")]
    public string Aprvno { get; set; } = string.Empty;

    /// <summary>
    /// 上市许可持有人
    /// </summary>
    [Description("上市许可持有人")]
    public string Holder { get; set; } = string.Empty;

    /// <summary>
    /// 商品ABC分类
    /// </summary>
    [Description("商品ABC分类")]
    public string AbcClsfication { get; set; } = string.Empty;

    /// <summary>
    /// 主单位
    /// </summary>
    [Description("主单位")]
    public string Unit { get; set; } = string.Empty;

    /// <summary>
    /// 拆零单位
    /// </summary>
    [Description("拆零单位")]
    public string ChaiLingUnit { get; set; } = string.Empty;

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
    /// 提成方式类别
    /// </summary>
    [Description("提成方式类别")]
    public CommissionType CommissionType { get; set; } = CommissionType.None;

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
    /// 已完成对照上传的医保代码
    /// </summary>
    [Description("已完成对照上传的医保代码")]
    public string ProjectCode { get; set; } = string.Empty;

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
    /// 追溯码标识码，器械UDI-DI码
    /// </summary>
    [Description("追溯码标识码，器械UDI-DI码")]
    public string DICode { get; set; } = string.Empty;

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
    /// Kept as free text, not an enum. It defaults to empty, so an empty value has to be treated as
    /// "no special type".
    /// </summary>
    public string SpecialGoodsType { get; set; } = string.Empty;

    /// <summary>
    /// 状态
    /// </summary>
    [Description("状态")]
    public GoodsStatus State { get; set; } = GoodsStatus.Normal;

    /// <summary>
    /// Defaults to empty, not null, so a missing category reads as an empty name.
    /// </summary>
    public string GoodsCategoryName { get; set; } = string.Empty;


    /// <summary>
    /// 匹配的包装级别
    /// </summary>
    [Column(IsIgnore = true)]
    public int MatchedPackageLevel { get; set; } = 1;

    /// <summary>
    /// 匹配的数量
    /// </summary>
    [Column(IsIgnore = true)]
    public int MatchedPackageQty { get; set; } = 1;
}

/// <summary>
/// 商品药品扩展
/// </summary>
[Table(DisableSyncStructure = true)]
public class GoodsBaseinfoYaojianDto : GoodsBaseinfoYaojianEntity
{
    /// <summary>
    /// Starts as an empty list, so it is never null unless explicitly set to null. Callers can add
    /// to it or enumerate it without a null check.
    /// </summary>
    public List<string> MatchedImageUrls { get; set; } = new List<string>();
}

/// <summary>
/// 商品医保扩展
/// </summary>
[Table(DisableSyncStructure = true)]
public class GoodsBaseinfoYibaoDto : GoodsBaseinfoYibaoEntity { }

/// <summary>
/// The result of a product list query: one page of products plus per-type counts.
/// </summary>
public class GoodsBaseinfoListResultDto
{
    /// <summary>
    /// Initialized to an empty page, so a query with no matches still returns a non-null Page.
    /// </summary>
    public PageList<GoodsBaseinfoDto> Page { get; set; } = new PageList<GoodsBaseinfoDto>();
    /// <summary>
    /// Starts as an empty list, never null by default. No statistics shows up as an empty list.
    /// </summary>
    public List<GoodsTypeStatItem> TypeStats { get; set; } = new List<GoodsTypeStatItem>();
}
