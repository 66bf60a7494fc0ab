using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 询价请求单明细Dto
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class RfqListDto : BaseDto, IOrderDetailEntity
    {
        /// <summary>
        /// 商品编码
        /// </summary>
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
        /// 条码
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
        /// 药品/器械分类
        /// </summary>
        [Description("药品/器械分类")]
        public int DrugType { get; set; }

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
        /// 商品拆零单位
        /// </summary>
        [Description("商品拆零单位")]
        public string ChaiLingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 商品标准类型
        /// </summary>
        [Description("商品标准类型")]
        public GoodsType? GoodType { get; set; }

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
        /// 包装数量
        /// </summary>
        [Description("包装数量")]
        public int? PackageQty { get; set; }

        /// <summary>
        /// 检测报告编号
        /// </summary>
        [Description("检测报告编号")]
        public string QualityReportNo { get; set; } = string.Empty;

        /// <summary>
        /// 商品库存数量
        /// </summary>
        [Description("商品库存数量")]
        public int StockQuantity { get; set; }

        /// <summary>
        /// 商品拆零库存数量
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
        /// 商品状态
        /// </summary>
        [Description("状态")]
        public GoodsStatus? GoodsState { get; set; } = GoodsStatus.Normal;

        /// <summary>
        /// 购进/销售单位
        /// </summary>
        [Description("购进/销售单位")]
        public string TradingUnit { get; set; } = string.Empty;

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
        /// 商品限购数量
        /// </summary>
        [Description("限购数量")]
        public int? LimitQuantity { get; set; }

        /// <summary>
        /// 预警库存数量
        /// </summary>
        [Description("预警库存数量")]
        public int? WarningStockQuantity { get; set; }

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
        /// 是否进口药品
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
        /// 提成方式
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
        /// 是否完成医保对码
        /// </summary>
        [Description("是否完成医保对码")]
        public bool? IsMedicalInsuranceMapped { get; set; }

        /// <summary>
        /// 已完成对照上传的医保代码
        /// </summary>
        [Description("已完成对照上传的医保代码")]
        public string ProjectCode { get; set; } = string.Empty;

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
        /// 是否为标准信息
        /// </summary>
        [Description("是否为标准信息")]
        public bool? IsStandardInfo { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        [Description("单据编号")]
        public string OrderNo { get; set; }

        /// <summary>
        /// 批号
        /// </summary>
        [Description("批号")]
        public string BatchNo { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [Description("生产日期")]
        public DateTime MftDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// 有效期时间
        /// </summary>
        [Description("有效期")]
        public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// 是否拆零
        /// </summary>
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        [Description("单价")]
        public decimal Price { get; set; }

        /// <summary>
        /// 合计金额
        /// </summary>
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        /// <summary>
        /// 成本价格
        /// </summary>
        [Description("成本价格")]
        public decimal CostPrice { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [Description("生产日期")]
        public string MftDateEx { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        [Description("有效期")]
        public string UsefulDateEx { get; set; }

        /// <summary>
        /// 供应商Id
        /// </summary>
        [Description("供应商Id")]
        public string SupplierId { get; set; }

        /// <summary>
        /// 行号
        /// </summary>
        [Description("行号")]
        public int Index { get; set; }

        /// <summary>
        /// 需求数量
        /// </summary>
        [Description("需求数量")]
        public int RequestQuantity { get; set; }

        /// <summary>
        /// 数量（IOrderDetailEntity 接口要求，映射到 RequestQuantity）
        /// </summary>
        [Description("数量（需求数量）")]
        public int Quantity
        {
            // Quantity has no storage of its own, so code that only knows IOrderDetailEntity reads
            // the demanded quantity straight from RequestQuantity, and the two can never disagree.
            get => RequestQuantity;
            // Writing Quantity overwrites RequestQuantity. When Newtonsoft.Json fills this object
            // from JSON that carries both names, whichever of the two appears later in the payload
            // sets the value.
            set => RequestQuantity = value;
        }

        /// <summary>
        /// 选中的报价Id
        /// </summary>
        [Description("选中的报价Id")]
        public string SelectedQuoteId { get; set; }

        /// <summary>
        /// 最佳报价供应商Id
        /// </summary>
        [Description("最佳报价供应商Id")]
        public string BestOfferSupplierId { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        [Description("单位")]
        public string Unit { get; set; }
    }
}
