using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using  Jalvanor.Erp.Models.Common.Enums;
namespace Jalvanor.Erp.Models.Dtos;

/// <summary>
/// This DTO is mapped by FreeSql with DisableSyncStructure set, so FreeSql never creates or alters
/// a table from it. It can carry joined or aggregated columns that no physical table has. It
/// combines product master fields with per-period movement subtotals: purchase, return out, sale,
/// sale return, loss and stocktake shortage, each as a quantity and an amount, plus the stock
/// quantity at the start of the period and for the period.
/// </summary>
[Table(DisableSyncStructure = true)]
public class GoodsBatchRecordSubtotalDto : BaseDto
{
    /// <summary>
    /// 商品标准类型
    /// </summary>
    public GoodsType? GoodType { get; set; }
    /// <summary>
    /// 药品/器械分类
    /// 1000-药品,2000-器械
    /// </summary>
    public int DrugType { get; set; }
    /// <summary>
    /// 包装数量
    /// </summary>
    public int? PackageQty { get; set; }
    /// <summary>
    /// 商品库存数量
    /// </summary>
    public int StockQuantity { get; set; }
    /// <summary>
    /// 商品拆零库存数量
    /// </summary>
    public int ChaiLingStockQuantity { get; set; }
    /// <summary>
    /// 商品价格
    /// </summary>
    public decimal SalePrice { get; set; }
    /// <summary>
    /// 会员价
    /// </summary>
    public decimal? MemberPrice { get; set; }
    /// <summary>
    /// 最低售价
    /// </summary>
    public decimal? MinSalePrice { get; set; }
    /// <summary>
    /// 最新进价
    /// </summary>
    public decimal? LastBuyinPrice { get; set; }
    /// <summary>
    /// 最新拆零进价
    /// </summary>
    public decimal? LastChaiLingBuyinPrice { get; set; }
    /// <summary>
    /// 商品拆零售价
    /// </summary>
    public decimal ChaiLingSalePrice { get; set; }
    /// <summary>
    /// 是否允许拆零
    /// </summary>
    public bool IsAllowChaiLing { get; set; }
    /// <summary>
    /// 拆零转换比
    /// </summary>
    public int? ChaiLingRate { get; set; }
    /// <summary>
    /// 限购数量
    /// </summary>
    public int? LimitQuantity { get; set; }
    /// <summary>
    /// 预警库存数量
    /// </summary>
    public int? WarningStockQuantity { get; set; }
    /// <summary>
    /// 是否完成首营登记
    /// </summary>
    public bool IsFirstApvRegistered { get; set; }
    /// <summary>
    /// 是否允许销售时临时调整价格
    /// </summary>
    public bool? IsAllowPosEditSalePrice { get; set; }
    /// <summary>
    /// 是否允许销售时调整打折比例
    /// </summary>
    public bool? IsAllowPosEditDiscount { get; set; }
    /// <summary>
    /// 是否进口药品
    /// </summary>
    public bool? IsImportedDrug { get; set; }
    /// <summary>
    /// 积分系数
    /// </summary>
    public decimal? PointRate { get; set; }
    /// <summary>
    /// 是否启用提成
    /// </summary>
    public bool? IsUseCommission { get; set; }
    /// <summary>
    /// 提成方式类别
    /// 固定金额(1)/按销售价格百分比提成(2)/按销售利润百分比提成(3)
    /// </summary>
    public CommissionType? CommissionType { get; set; }
    /// <summary>
    /// 固定提成金额值
    /// </summary>
    public decimal? CommissionFixedAmount { get; set; }
    /// <summary>
    /// 按销售价格提成比例值
    /// </summary>
    public decimal? CommissionSalesPriceRate { get; set; }
    /// <summary>
    /// 按销售利润提成比例值
    /// </summary>
    public decimal? CommissionProfitRate { get; set; }
    /// <summary>
    /// 批准文号有效期至
    /// </summary>
    public DateTime? AprvnoExpiryDate { get; set; }
    /// <summary>
    /// 最大库存数量
    /// </summary>
    public int? MaxStockQuantity { get; set; }
    /// <summary>
    /// 最小库存数量
    /// </summary>
    public int? MinStockQuantity { get; set; }
    /// <summary>
    /// 是否完成医保对码
    /// </summary>
    public bool? IsMedicalInsuranceMapped { get; set; } = default;
    /// <summary>
    /// 是否四类药
    /// </summary>
    public bool? IsFourCategoryDrug { get; set; }
    /// <summary>
    /// 是否限制性用药
    /// </summary>
    public bool? IsRestrictedDrug { get; set; }
    /// <summary>
    /// 是否为标准信息
    /// </summary>
    public bool? IsStandardInfo { get; set; }
    /// <summary>
    /// 是否为拆零商品
    /// </summary>
    public bool IsChaiLing { get; set; }

    /// <summary>
    /// 商品码
    /// </summary>
    public virtual string GoodCode { get; set; } = string.Empty;
    /// <summary>
    /// 商品名称
    /// </summary>
    public virtual string GoodName { get; set; } = string.Empty;
    /// <summary>
    /// 通用名
    /// </summary>
    public virtual string ProductName { get; set; } = string.Empty;
    /// <summary>
    /// 条形码
    /// </summary>
    public string GoodBarCode { get; set; } = string.Empty;
    /// <summary>
    /// 生产厂家
    /// </summary>
    public virtual string Factory { get; set; } = string.Empty;
    /// <summary>
    /// 生产地址
    /// </summary>
    public virtual string FactoryAddress { get; set; } = string.Empty;
    /// <summary>
    /// 助记码
    /// </summary>
    public string DoCode { get; set; } = string.Empty;
    /// <summary>
    /// 剂型
    /// </summary>
    public string Dosform { get; set; } = string.Empty;
    /// <summary>
    /// 品牌
    /// </summary>
    public string Brand { get; set; } = string.Empty;
    /// <summary>
    /// 规格
    /// </summary>
    public virtual string Spec { get; set; } = string.Empty;
    /// <summary>
    /// 最小制剂单位
    /// </summary>
    public string MinPrepUnit { get; set; } = string.Empty;
    /// <summary>
    /// 包装规格
    /// </summary>
    public virtual string PackageSpec { get; set; } = string.Empty;
    /// <summary>
    /// 批准文号
    /// </summary>
    public virtual string Aprvno { get; set; } = string.Empty;
    /// <summary>
    /// 上市许可持有人
    /// </summary>
    public virtual string Holder { get; set; } = string.Empty;
    /// <summary>
    /// 商品单位
    /// </summary>
    public string Unit { get; set; } = string.Empty;
    /// <summary>
    /// 商品拆零单位
    /// </summary>
    public string ChaiLingUnit { get; set; } = string.Empty;
    /// <summary>
    /// 商品ABC分类
    /// </summary>
    public string AbcClsfication { get; set; } = string.Empty;
    /// <summary>
    /// 有效期时长
    /// </summary>
    public int UsefulTimeLen { get; set; } = 36;
    /// <summary>
    /// 有效期时间单位
    /// </summary>
    public string UsefulTimeUnit { get; set; } = "月";
    /// <summary>
    /// 时间精度
    /// </summary>
    public string UsefulAndMftTimeAccuracy { get; set; } = "日";
    /// <summary>
    /// 所属经营范围
    /// </summary>
    public string BusinessScope { get; set; } = string.Empty;
    /// <summary>
    /// 储存条件
    /// </summary>
    public string StorageCondition { get; set; } = string.Empty;
    /// <summary>
    /// 生产企业许可证号
    /// </summary>
    public string ManufacturerLicenseNo { get; set; } = string.Empty;
    /// <summary>
    /// 养护方式
    /// </summary>
    public string MaintenanceMethod { get; set; } = string.Empty;
    /// <summary>
    /// 本位码
    /// </summary>
    public string GbCode { get; set; } = string.Empty;
    /// <summary>
    /// 标准码
    /// </summary>
    public string StdCode { get; set; } = string.Empty;
    /// <summary>
    /// 追溯标识码
    /// </summary>
    /// <remarks>首条记录时必填</remarks>
    public string DICode { get; set; } = string.Empty;
    /// <summary>
    /// 检测报告编号
    /// </summary>
    public string QualityReportNo { get; set; } = string.Empty;
    /// <summary>
    /// 医保标准代码
    /// </summary>
    public string MedicalInsuranceCode { get; set; } = string.Empty;
    /// <summary>
    /// 医保品名
    /// </summary>
    public string MedicalInsuranceName { get; set; } = string.Empty;
    /// <summary>
    /// 医保生产厂家名
    /// </summary>
    public string MedicalInsuranceFactory { get; set; } = string.Empty;
    /// <summary>
    /// 医保处方用药分类
    /// </summary>
    public string MedicalInsurancePrescriptionCategory { get; set; } = string.Empty;
    /// <summary>
    /// 医保药品分类
    /// </summary>
    public string MedicalInsuranceDrugCategory { get; set; } = string.Empty;
    /// <summary>
    /// 已完成对照上传的医保代码
    /// </summary>
    public string ProjectCode { get; set; } = string.Empty;
    /// <summary>
    /// 用法用量
    /// </summary>
    public string EachDos { get; set; } = string.Empty;
    /// <summary>
    /// 适应症
    /// </summary>
    public string EfccAtd { get; set; } = string.Empty;
    /// <summary>
    /// 禁忌药品
    /// </summary>
    public string ContraindicatedDrugs { get; set; } = string.Empty;
    /// <summary>
    /// 注意事项
    /// </summary>
    public string Precautions { get; set; } = string.Empty;
    /// <summary>
    /// 特殊商品类型
    /// </summary>
    /// <remarks>CF-高值耗材；GJ-国家贵重药品；DB-国家特殊管理药品（毒药）</remarks>
    public string SpecialGoodsType { get; set; } = string.Empty;
    /// <summary>
    /// 状态
    /// </summary>
    public GoodsStatus? GoodsState { get; set; } = GoodsStatus.Normal;

    /// <summary>
    /// 商品单位
    /// </summary>
    public virtual string GoodsUnit
    {
        // The unit is derived from IsChaiLing and is never stored. A row with IsChaiLing true
        // reports ChaiLingUnit and any other row reports Unit. For example, with Unit "盒",
        // ChaiLingUnit "片" and IsChaiLing true, the getter returns "片".
        get
        {
            // IsChaiLing is a plain bool, so a row that never sets it falls back to Unit.
            if (IsChaiLing)
            {
                return ChaiLingUnit;
            }
            return Unit;
        }
        // The setter is empty on purpose, so a serializer or mapper can write GoodsUnit without
        // failing. The written value is discarded, and the next read is computed again from
        // IsChaiLing. To change the unit, set Unit or ChaiLingUnit instead.
        set { }
    }
    /// <summary>
    /// 进货数量
    /// </summary>
    public int BuyQuantity { get; set; }
    /// <summary>
    /// 进货金额
    /// </summary>
    public decimal BuyTotalAmt { get; set; }
    /// <summary>
    /// 退货数量
    /// </summary>
    public int RtnOutQuantity { get; set; }
    /// <summary>
    /// 退货金额
    /// </summary>
    public decimal RtnOutTotalAmt { get; set; }
    /// <summary>
    /// 销售数量
    /// </summary>
    public int SaleQuantity { get; set; }
    /// <summary>
    /// 销售金额
    /// </summary>
    public decimal SaleTotalAmt { get; set; }
    /// <summary>
    /// 销售退回数量
    /// </summary>
    public int RtnInQuantity { get; set; }
    /// <summary>
    /// 销售退回金额
    /// </summary>
    public decimal RtnInTotalAmt { get; set; }
    /// <summary>
    /// 报损数量
    /// </summary>
    public int LoQuantity { get; set; }
    /// <summary>
    /// 报损金额
    /// </summary>
    public decimal LoTotalAmt { get; set; }
    /// <summary>
    /// 盘亏数量
    /// </summary>
    public int XhQuantity { get; set; }
    /// <summary>
    /// 盘亏金额
    /// </summary>
    public decimal XhTotalAmt { get; set; }
    /// <summary>
    /// 期初库存数量
    /// </summary>
    public int FirstStockQuantity { get; set; }
    /// <summary>
    /// 期间库存数量
    /// </summary>
    public int LastStockQuantity { get; set; }
}
