using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 订单明细实例
    /// 订单主表与明细是主从关系
    /// 注意此处主从关联关系不是用外键！是编号关联！
    /// </summary>
    [FreeSql.DataAnnotations.Table(DisableSyncStructure = true)]
    public class TakeoverListDto : BaseDto, IOrderDetailEntity
    {
        #region 1. 冗余商品信息字段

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
        /// 商品标准类型
        /// 商品类型：普通药品、中药饮片、医疗器械,中药材等
        /// </summary>
        [Description("商品标准类型")]
        public GoodsType? GoodType { get; set; }

        /// <summary>
        /// 药品/器械分类(一类药兼处方药等)
        /// </summary>
        [Description("药品/器械分类")]
        public int DrugType { get; set; }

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
        /// 商品单位
        /// </summary>
        [Description("商品单位")]
        public string Unit { get; set; } = string.Empty;

        /// <summary>
        /// 商品包装数量(1整件=?散件)
        /// </summary>
        [Description("包装数量")]
        public int? PackageQty { get; set; }

        /// <summary>
        /// 商品拆零单位
        /// </summary>
        [Description("商品拆零单位")]
        public string ChaiLingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 商品库存数量
        /// </summary>
        [Description("商品库存数量")]
        public int StockQuantity { get; set; }

        /// <summary>
        /// 商品拆零库存数量(按拆零单位计算)
        /// </summary>
        [Description("商品拆零库存数量")]
        public int ChaiLingStockQuantity { get; set; }

        /// <summary>
        /// 商品ABC分类
        /// A类：指高值药品（如抗肿瘤药、生物制品等）或毛利贡献度最高、经营额最大的前10% % 商品。
        /// B类：指中值药品（如心脑血管、肝病等慢性病用药）或毛利贡献率处于前10%-30%之间的商品。
        /// C类：指低值药品（如感冒药、滋补药等）或经营额占比低、毛利贡献小的剩余商品
        /// </summary>
        [Description("商品ABC分类")]
        public string AbcClsfication { get; set; } = string.Empty;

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
        /// 商品限购数量,最大正整数（结算付款时 限制商品的购买数量）
        /// </summary>
        [Description("限购数量")]
        public int? LimitQuantity { get; set; }

        /// <summary>
        /// 商品预警库存数量
        /// </summary>
        [Description("预警库存数量")]
        public int? WarningStockQuantity { get; set; }

        /// <summary>
        /// 商品属性状态 正常/停售/淘汰
        /// </summary>
        [Description("状态")]
        public GoodsStatus? GoodsState { get; set; } = GoodsStatus.Normal;

        /// <summary>
        /// 是否完成首营登记
        /// </summary>
        [Description("是否完成首营登记")]
        public bool IsFirstApvRegistered { get; set; } = false;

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
        /// 积分系数，计算积分时乘以
        /// </summary>
        [Description("积分系数")]
        public decimal? PointRate { get; set; }

        /// <summary>
        /// 启用提成时商品提成金额计算
        /// </summary>
        [Description("是否启用提成")]
        public bool? IsUseCommission { get; set; }

        /// <summary>
        /// 提成方式类型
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

        /// <summary>
        /// 购进/销售单位
        /// </summary>
        [Description("购进/销售单位")]
        public string TradingUnit { get; set; } = string.Empty;

        /// <summary>
        /// 生产企业许可证号
        /// </summary>
        [Description("生产企业许可证号")]
        public string ManufacturerLicenseNo { get; set; } = string.Empty;

        /// <summary>
        /// 储存条件
        /// </summary>
        [Description("储存条件")]
        public string StorageCondition { get; set; } = string.Empty;

        /// <summary>
        /// 所属经营范围
        /// </summary>
        [Description("所属经营范围")]
        public string BusinessScope { get; set; } = string.Empty;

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
        /// 特殊商品类型(肿瘤,苏芬)多个以逗号隔开
        /// </summary>
        [Description("特殊商品类型")]
        public string SpecialGoodsType { get; set; } = string.Empty;

        #region 接收时交收双方填写的信息

        /// <summary>
        /// 单据编号  作为订单编号来用（交收验收单新增编辑,接收库存）
        /// </summary>
        [Description("单据编号")]
        public string OrderNo { get; set; }

        /// <summary>
        /// 批号  (交收验收单新增编辑,接收库存)
        /// </summary>
        [Description("批号")]
        public string BatchNo { get; set; }

        /// <summary>
        /// 单价  (交收验收单新增编辑,接收库存)
        /// </summary>
        [Description("单价")]
        public decimal Price { get; set; }

        /// <summary>
        /// 金额（交收验收单新增编辑,接收库存）
        /// </summary>
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        /// <summary>
        /// 是否拆零操作(交收验收单新增编辑,接收库存)
        /// </summary>
        [Description("是否拆零")]
        public bool IsChaiLing { get; set; }

        /// <summary>
        /// 成本价格
        /// </summary>
        [Description("成本价格")]
        public decimal CostPrice { get; set; }

        /// <summary>
        /// 生产日期  (交收验收单新增编辑,接收库存) (字符串格式 YYYY-MM-dd
        /// </summary>
        [Description("生产日期")]
        public string MftDateEx { get; set; }

        /// <summary>
        /// 有效期 (交收验收单新增编辑,接收库存)(字符串格式 YYYY-MM-dd)
        /// </summary>
        [Description("有效期")]
        public string UsefulDateEx { get; set; }

        /// <summary>
        /// 生产日期（交收验收单新增编辑）
        /// </summary>
        [Description("生产日期")]
        public DateTime MftDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// 有效期（交收验收单新增编辑）
        /// </summary>
        [Description("有效期")]
        public DateTime UsefulDate { get; set; } = DateTime.Now.Date;

        /// <summary>
        /// 供应商Id （必须是普通供应商）（交收验收单新增编辑,接收库存）
        /// </summary>
        [Description("供应商Id")]
        public string SupplierId { get; set; }

        /// <summary>
        /// 行号（原单据中的行号） （交收验收单新增编辑,接收库存）
        /// </summary>
        [Description("行号")]
        public int Index { get; set; }
        #endregion

        /// <summary>
        /// 采购数量
        /// 采购数量
        /// </summary>
        [Description("采购数量")]
        public int PurchaseQuantity { get; set; }

        /// <summary>
        /// 到货数量
        /// 到货数量
        /// </summary>
        [Description("到货数量")]
        public int RecvQuantity { get; set; }

        /// <summary>
        /// 验收数量（合格数量）
        /// </summary>
        [Description("验收数量（合格数量）")]
        public int QualifiedQuantity { get; set; }

        /// <summary>
        /// 不合格数量
        /// </summary>
        [Description("不合格数量")]
        public int UnQualifiedQuantity { get; set; }

        /// <summary>
        /// 退出数量
        /// </summary>
        [Description("退出数量")]
        public int RtnoutQuantity { get; set; }


        /// <summary>
        /// 兼容性属性
        /// 数量（用于向下兼容，此属性等于验收数量/合格数量： 原采购转入库增加了check) 节点 则不存在验收数量，则等于原 采购数量 原进宙交收单不存在验收，则等于到货数量)）
        /// </summary>
        [Description("数量（验收/合格数量）")]
        public int Quantity { get => QualifiedQuantity; set => QualifiedQuantity = value; }



        /// <summary>
        /// 商品包装情况
        /// </summary>
        public string PackCase { get; set; }

        /// <summary>
        /// 外观情况
        /// </summary>
        public string FaceCase { get; set; }

        /// <summary>
        /// 质量情况
        /// </summary>
        public string QltyCase { get; set; }

        /// <summary>
        /// 检查情况描述
        /// </summary>
        public string VerifyRst { get; set; }

        /// <summary>
        /// 不合格商品备注
        /// </summary>
        public string UnqlfRsn { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime OrderTime { get; set; }

        /// <summary>
        /// 仓位编码/编号
        /// </summary>
        public string StockName { get; set; }
        #endregion



        #region 联表查询才会查出的字段

        /// <summary>
        /// 主表单据审核状态
        /// </summary>
        public AuditStatus MainAuditStatus { get; set; }

        /// <summary>
        /// 供应商名字
        /// </summary>
        public string SupplierName { get; set; } = string.Empty;

        /// <summary>
        /// 运输单位
        /// </summary>
        public string GoodsUnit { get; set; } = string.Empty;

        /// <summary>
        /// 商品类型
        /// </summary>
        public string GoodTypeName { get; set; } = string.Empty;

        /// <summary>
        /// 货架名字
        /// </summary>
        public string ShelfName { get; set; } = string.Empty;

        /// <summary>
        /// / 收货验收单明细显示关联的监管码
        /// </summary>
        public List<TradeMoncodeEntity> MonCodeList { get; set; } = null!;
        #endregion
    }

    #region 核心实体属性：Creator Tenant IsDelete etc...
    /// <summary>
    /// 需要 DisableSyncStructure= true 如果使用访问 FreeSqlContext
    /// </summary>
    [FreeSql.DataAnnotations.Table(DisableSyncStructure = true)]
    public class TakeoverMainDto : BaseTradeMainWithAuditDto
    {
        /// <summary>
        /// 总金额
        /// </summary>
        [Description("合计金额")]
        public decimal TotalAmt { get; set; }

        /// <summary>
        /// 订单备注信息
        /// </summary>
        [Description("订单备注")]
        public string Remark { get; set; } = null!;

        #region 岗位签名信息

        /// <summary>
        /// 采购员账号 userId
        /// </summary>
        [Description("采购员Id")]
        public string PurchaserId { get; set; } = null!;

        /// <summary>
        /// 采购员名字
        /// </summary>
        [Description("采购员")]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string PurchaserName { get; set; } = null!;

        /// <summary>
        /// 复核员账号 userId
        /// </summary>
        [Description("复核员Id")]
        public string RePsnId { get; set; } = null!;

        /// <summary>
        /// 复核员名字
        /// </summary>
        [Description("复核员")]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string RePsnName { get; set; } = null!;

        /// <summary>
        /// 收货员/仓管员账号 UserId
        /// </summary>
        [Description("收货员Id")]
        public string TakeoverId { get; set; } = null!;

        /// <summary>
        /// 收货员名字
        /// </summary>
        [Description("收货员")]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string TakeoverName { get; set; } = null!;

        /// <summary>
        /// 经手人账号 UserId
        /// </summary>
        [Description("经手人Id")]
        public string HandlerId { get; set; } = null!;

        /// <summary>
        /// 经手人名字
        /// </summary>
        [Description("经手人")]
        [FreeSql.DataAnnotations.Column(IsIgnore = true)]
        public string HandlerName { get; set; } = null!;
        #endregion

        #region 订单类核心字段
        ///<summary>
        ///交易
        ///</summary>
        [Description("待付款总额")]
        public decimal WaitPayAmt { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("已付款总额")]
        public decimal PaymentAmt { get; set; }
        #endregion


        #region 收货验收单状态
        /// <summary>
        /// 收货验收状态
        /// </summary>
        public TakeoverStatus TakeoverStatus { get; set; }

        /// <summary>
        /// 订单类型： 对应实现的 IteratorNodes 节点 key 将数据插入此表时 就能知道是哪一步产生 哪个单据
        /// </summary>
        [Description("订单类型")]
        public override OrderType OrderType { get; set; } = OrderType.SH;

        /// <summary>
        /// 关联的采购单，但可能为空（保存时如果不为空则以该字段为准，否则按单据类型指定规则生成默认值,） 每次操作都要根据传入的 关联单据编号查询此表数据合计出 状态和数量
        /// </summary>
        [Description("关联的采购单号")]
        public string PurchaseOrderNo { get; set; }

        /// <summary>
        /// 关联的收货/验收单号
        /// </summary>
        [Description("关联的收货/验收单号")]
        public string TakeoverOrderNo { get => OrderNo; private set => OrderNo = value; }

        /// <summary>
        /// 关联的入库单号
        /// </summary>
        [Description("关联的入库单号")]
        public string BuyinOrderNo { get; set; }

        /// <summary>
        /// 关联的退货/验收单号
        /// </summary>
        [Description("关联的退货/验收单号")]
        public string RtnoutOrderNo { get; set; }

        /// <summary>
        /// 执行出库动作时 关联的此前序列中的 单据编号
        /// 药店 出库只可能执行 拆零 或 转码 ，所以 此属性只保存 转码 拆零关联的上级单据的编号
        /// 若执行转码和拆零动作生成的出货单可能存在 两种情况
        /// 1.未被拆零，未被转码，那么该单据编号 无需填写
        /// 2.被拆零或被转码，那么该单据编号需要填写
        /// </summary>
        [Description("执行提取动作的单据编号")]
        public string ExtractSourceOrder { get; set; }


        /// <summary>
        /// 所关联的拒收单据单号
        /// </summary>
        [Description("关联的拒收单号")]
        public string RejectOrderNo { get; set; }


        ///<summary>
        ///交易
        ///</summary>
        public DateTime? KaiPiaoTime { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        public DateTime? QiYunTime { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        public DateTime? DaoHuoTime { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("随货同行单号")]
        public string SuiHuoTongXingNo { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("启运温度")]
        public string QiYunTemp { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("到货温度")]
        public string DaoHuoTemp { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("途中温度最高")]
        public string TuZhongTempHigh { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("途中温度最低")]
        public string TuZhongTempLow { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("启运湿度")]
        public decimal? QiYunHumidity { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("到货湿度")]
        public decimal? DaoHuoHumidity { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("运输工具")]
        public string YunshuTool { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("运输工具编号")]
        public string YunshuToolNo { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("启运地址")]
        public string QiYunAddress { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("到货地址")]
        public string DaoHuoAddress { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("到货地址")]
        public string IsYunshuMiBi { get; set; }

        ///<summary>
        ///交易
        ///</summary>
        [Description("到货地址")]
        public string IsYunshuQingJie { get; set; }
        #endregion

    }

    /// <summary>
    /// 订单搜索结果信息
    /// string.Empty 确保数据传输时不会出错 有时候比null好
    /// c#10里面的一些特性 好用 声明没有被初始化就能用 记得判空
    /// </summary>
    [FreeSql.DataAnnotations.Table(DisableSyncStructure = true)]
    public class TakeoverSearchInfoDto : TakeoverMainDto
    {
        /// <summary>
        /// Starts as an empty list so lines can be added or enumerated without a null check. Lines
        /// belong to the main record through a shared OrderNo rather than a foreign key. Every
        /// class in this file uses DisableSyncStructure, so FreeSql never creates or alters a table
        /// from these shapes.
        /// </summary>
        public List<TakeoverListDto> Details { get; set; } = new List<TakeoverListDto>();
    }

    #endregion
}
