using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 采购单主DTO
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PurchaseMainDto : BaseTradeMainWithAuditDto
    {
        /// <summary>
        /// 订单类型
        /// </summary>
        [Description("订单类型")]
        public override OrderType OrderType { get; set; } = OrderType.CG;

        /// <summary>
        /// 合计金额
        /// </summary>
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        /// <summary>
        /// 采购员Id
        /// </summary>
        [Description("采购员Id")]
        public string? PurchaserId { get; set; }

        /// <summary>
        /// 采购员
        /// </summary>
        [Column(IsIgnore = true)]
        [Description("采购员")]
        public string? PurchaserName { get; set; }

        /// <summary>
        /// 订单备注
        /// </summary>
        [Description("订单备注")]
        public string Remark { get; set; }

        /// <summary>
        /// 关联的采购单号
        /// </summary>
        [Description("关联的采购单号")]
        public string? PurchaseOrderNo 
        { 
            // PurchaseOrderNo is only a view of the inherited OrderNo, so both always hold the
            // same value. The private setter still lets serializers and the mapper write it, and
            // any write here overwrites OrderNo as well.
            get => OrderNo;
            private set => OrderNo = value;
        }

        /// <summary>
        /// 关联的收货/验收单号
        /// </summary>
        [Description("关联的收货/验收单号")]
        public string? TakeoverOrderNo { get; set; }

        /// <summary>
        /// 关联的入库单号
        /// </summary>
        [Description("关联的入库单号")]
        public string? BuyinOrderNo { get; set; }

        /// <summary>
        /// 关联的退货/验收单号
        /// </summary>
        [Description("关联的退货/验收单号")]
        public string? RtnoutOrderNo { get; set; }

        /// <summary>
        /// 执行提取动作的单据编号
        /// </summary>
        [Description("执行提取动作的单据编号")]
        public string? ExtractSourceOrder { get; set; }
    }

    /// <summary>
    /// 采购单明细DTO
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PurchaseListDto : BaseDto, IOrderDetailEntity
    {
        #region 关联商品信息(OrderDetailBase)

        /// <summary>
        /// 商品Id
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;
        /// <summary>
        /// 商品名称
        /// </summary>
        [Description("商品名称")]
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 商品通用名
        /// </summary>
        [Description("通用名")]
        public string ProductName { get; set; } = string.Empty;

        /// <summary>
        /// 条码
        /// </summary>
        [Description("条形码")]
        public string GoodBarCode { get; set; } = string.Empty;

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
        /// 上市许可持有人
        /// </summary>
        [Description("上市许可持有人")]
        public string Holder { get; set; } = string.Empty;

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
        /// 购进/销售单位
        /// </summary>
        [Description("购进/销售单位")]
        public string TradingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 生产日期
        /// </summary>
        [Description("生产日期")]
        public DateTime MftDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// 有效期
        /// </summary>
        [Description("有效期")]
        public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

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
        /// 批准文号有效期至
        /// </summary>
        [Description("批准文号有效期至")]
        public DateTime? AprvnoExpiryDate { get; set; }

        /// <summary>
        /// 本位码
        /// </summary>
        [Description("本位码")]
        public string GbCode { get; set; } = string.Empty;

        /// <summary>
        /// 商品是否允许医保销售
        /// </summary>
        [Description("是否允许医保销售")]
        public bool IsAllowInsurance { get; set; } = true;

        /// <summary>
        /// 是否允许进销存
        /// </summary>
        [Description("是否允许进销存")]
        public bool IsAllowInsStore { get; set; } = true;

        /// <summary>
        /// 是否允许采购
        /// </summary>
        [Description("是否允许采购")]
        public bool IsAllowPurchase { get; set; } = true;

        /// <summary>
        /// 商品是否允许连锁销售
        /// </summary>
        [Description("是否允许连锁销售")]
        public bool IsAllowBranchStoreSale { get; set; } = true;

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
        /// 是否为标准信息
        /// </summary>
        [Description("是否为标准信息")]
        public bool? IsStandardInfo { get; set; }

        /// <summary>
        /// 用法用量
        /// </summary>
        [Description("用法用量")]
        public string EachDos { get; set; } = string.Empty;

        /// <summary>
        /// 状态
        /// </summary>
        [Description("状态")]
        public GoodsStatus? GoodsState { get; set; } = GoodsStatus.Normal;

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
        /// 药品/器械分类
        /// </summary>
        [Description("药品/器械分类")]
        public int DrugType { get; set; }

        /// <summary>
        /// 商品标准类型
        /// </summary>
        [Description("商品标准类型")]
        public GoodsType? GoodType { get; set; }

        #endregion

        #region 上下文信息(OrderDetailBase)

        /// <summary>
        /// 单据编号
        /// </summary>
        [Description("单据编号")]
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// 批号
        /// </summary>
        [Description("批号")]
        public string BatchNo { get; set; } = string.Empty;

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
        public string MftDateEx { get; set; } = string.Empty;

        /// <summary>
        /// 有效期
        /// </summary>
        [Description("有效期")]
        public string UsefulDateEx { get; set; } = string.Empty;

        #endregion

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string SupplierName { get; set; } = string.Empty;

        /// <summary>
        /// 供应商Id
        /// </summary>
        [Description("供应商Id")]
        public string SupplierId { get; set; }

        /// <summary>
        /// ABC分类
        /// </summary>
        public string AbcClsfication { get; set; } = string.Empty;

        /// <summary>
        /// 商品单位(兼容InstoreDetailDto)
        /// </summary>
        public string GoodsUnit { get; set; } = string.Empty;

        /// <summary>
        /// 品种分类
        /// </summary>
        public string GoodTypeName { get; set; } = string.Empty;

        /// <summary>
        /// 货架名称
        /// </summary>
        public string ShelfName { get; set; } = string.Empty;

        /// <summary>
        /// 行号
        /// </summary>
        [Description("行号")]
        public int Index { get; set; }

        /// <summary>
        /// 采购数量
        /// </summary>
        [Description("采购数量")]
        public int PurchaseQuantity { get; set; }

        /// <summary>
        /// 数量（采购数量）
        /// </summary>
        [Description("数量（采购数量）")]
        public int Quantity
        {
            // Quantity and PurchaseQuantity share one backing value; setting either changes both,
            // so a mapper that fills both columns keeps whichever it writes last.
            get => PurchaseQuantity;
            set => PurchaseQuantity = value;
        }

        /// <summary>
        /// OrderTime, StockName and MainAuditStatus are header values carried on each line so a
        /// list of lines can be shown or filtered without joining the main order.
        /// </summary>
        public DateTime OrderTime { get; set; }
        public string StockName { get; set; }
        public AuditStatus MainAuditStatus { get; set; }

        /// <summary>
        /// 包装数量（1整等于多少拆零）
        /// </summary>
        public int? PackageQty { get; set; }

        /// <summary>
        /// 是否为拆零单位
        /// </summary>
        public bool IsRetailUnit { get; set; }
    }

    /// <summary>
    /// 采购单带扩展Search Info
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class PurchaseSearchInfoDto : PurchaseMainDto
    {
        /// <summary>
        /// An empty constructor is kept so serializers and the ORM can create the object; every
        /// default comes from the property initializers.
        /// </summary>
        public PurchaseSearchInfoDto()
        { 
        }

        /// <summary>
        /// Details starts as an empty list, never null, so callers can add lines or enumerate it
        /// without a null check.
        /// </summary>
        public System.Collections.Generic.List<PurchaseListDto> Details { get; set; } = new System.Collections.Generic.List<PurchaseListDto>();
    }

    #region Purchase Price Trend

    /// <summary>采购价格趋势 - 药品汇总</summary>
    [System.Serializable, Table(DisableSyncStructure = true)]
    public class PurchasePriceTrendGoodsItemDto
    {
        /// <summary>
        /// These are aggregates over the purchase history of one good. PurchaseTimes, TotalQuantity
        /// and TotalAmount are sums, and FirstPrice, LatestPrice, MinPrice and MaxPrice are picked
        /// from that history.
        /// </summary>
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Spec { get; set; } = string.Empty;
        public string Factory { get; set; } = string.Empty;
        public string DoCode { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public GoodsType GoodType { get; set; }
        public int PurchaseTimes { get; set; }
        public decimal LatestPrice { get; set; }
        public decimal MinPrice { get; set; }
        public decimal MaxPrice { get; set; }
        public decimal FirstPrice { get; set; }
        public DateTime LatestBuyinTime { get; set; }
        /// <summary>
        /// SupplierCount is the number of distinct suppliers the good was bought from in the
        /// aggregated rows.
        /// </summary>
        public int SupplierCount { get; set; }
        public int TotalQuantity { get; set; }
        public decimal TotalAmount { get; set; }

        /// <summary>价格变动百分比 = (最新价 - 首次价) / 首次价 * 100</summary>
        public decimal PriceChangePct
        {
            get
            {
                // A first price of zero or below would mean dividing by zero or give a meaningless
                // sign, so the change is reported as 0 in that case.
                if (FirstPrice <= 0) return 0;
                // The result is rounded to one decimal place. For example, a first price of 8.00
                // and a latest price of 9.00 give (9 - 8) / 8 * 100 = 12.5.
                return Math.Round((LatestPrice - FirstPrice) / FirstPrice * 100, 1);
            }
        }
    }

    /// <summary>采购价格趋势 - 单笔采购明细</summary>
    [System.Serializable, Table(DisableSyncStructure = true)]
    public class PurchasePriceTrendDetailDto
    {
        /// <summary>
        /// Each row is one purchase line of a good. Price and Quantity are in the line's
        /// TradingUnit, which can be a split (IsChaiLing) unit, so prices from different rows may
        /// not be comparable without conversion.
        /// </summary>
        public Guid Id { get; set; }
        public string GoodCode { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public int Quantity { get; set; }
        public decimal TotalAmt { get; set; }
        public string BatchNo { get; set; } = string.Empty;
        public bool IsChaiLing { get; set; }
        public string TradingUnit { get; set; } = string.Empty;
        public DateTime BuyinTime { get; set; }
        public string OrderNo { get; set; } = string.Empty;
        public string SupplierId { get; set; } = string.Empty;
        public string SupplierName { get; set; } = string.Empty;
        public string PurchaserName { get; set; } = string.Empty;
        public string AuditorName { get; set; } = string.Empty;
    }

    #endregion

    #region 处方销售登记 Dto

    /// <summary>
    /// 处方销售登记Dto
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class RcpforsaleDto : BaseDto
    {
        /// <summary>
        /// 关联销售单号
        /// </summary>
        public string? SaleOrderNo { get; set; }

        /// <summary>
        /// 业务时间
        /// </summary>
        public DateTime OrderTime { get; set; }

        /// <summary>
        /// 是否院内处方
        /// </summary>
        public bool IsInnerRcp { get; set; }

        /// <summary>
        /// 客户姓名
        /// </summary>
        public string? ClientName { get; set; }

        /// <summary>
        /// 性别
        /// </summary>
        public bool Sex { get; set; }

        /// <summary>
        /// 年龄
        /// </summary>
        public int Age { get; set; }

        /// <summary>
        /// 患者身份证号码
        /// </summary>
        public string? IDNum { get; set; }

        /// <summary>
        /// 客户联系方式
        /// </summary>
        public string? Contact { get; set; }

        /// <summary>
        /// 客户所在地址
        /// </summary>
        public string? Address { get; set; }

        /// <summary>
        /// 医院名称
        /// </summary>
        public string? HospitalName { get; set; }

        /// <summary>
        /// 科室ID
        /// </summary>
        public int DeptID { get; set; }

        /// <summary>
        /// 科室名称
        /// </summary>
        public string? DeptName { get; set; }

        /// <summary>
        /// 医师Id
        /// </summary>
        public int DoctID { get; set; }

        /// <summary>
        /// 医师姓名
        /// </summary>
        public string? DoctName { get; set; }

        /// <summary>
        /// 处方内容说明
        /// </summary>
        public string? RcpContent { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string? Remark { get; set; }

        /// <summary>
        /// 配送员Id
        /// </summary>
        public string? DeployId { get; set; }

        /// <summary>
        /// 配送员姓名
        /// </summary>
        public string? DeployName { get; set; }

        /// <summary>
        /// 执行者Id
        /// </summary>
        public string? PartyMemberId { get; set; }

        /// <summary>
        /// 执行者姓名
        /// </summary>
        public string? PartyMemberName { get; set; }

        /// <summary>
        /// 处方编号
        /// </summary>
        public string? CfNo { get; set; }

        /// <summary>
        /// 销售人员Id
        /// </summary>
        public string? OperatorId { get; set; }

        /// <summary>
        /// 销售人员姓名
        /// </summary>
        public string? OperatorName { get; set; }
    }

    #endregion
}
