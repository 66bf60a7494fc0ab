/*
 * Maps one tenant's goods master record to the qwx_goods_baseinfo table through FreeSql
 * attributes, and each public property becomes a column whose SQL type and length come from its
 * Column attribute. Apart from storage, the class has one piece of logic: MemberPrice falls back
 * to SalePrice whenever no member price has been set. Three properties are marked ignored and
 * exist only on the in-memory object. Most strings start as empty strings and most numbers start
 * at zero, so a newly constructed instance can be inserted without filling every field.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;
using System.Linq;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// The unique index makes the database reject a second row with the same GoodCode within one
    /// tenant, while the same code may repeat across tenants. The second index is created
    /// non-unique because its last argument is false, so duplicate names, barcodes and mnemonic
    /// codes are allowed; it starts with TenantId, so it serves lookups that filter by tenant.
    /// GoodCode holds at most 8 characters. New instances start with a shelf life of 36, unit "月",
    /// precision "日" and state Normal.
    /// </summary>
    [FreeSql.DataAnnotations.Table(Name = "qwx_goods_baseinfo")]
    [FreeSql.DataAnnotations.Index("uk_tenant_GoodCode", "TenantId, GoodCode", true)]
    [FreeSql.DataAnnotations.Index("uk_GoodName", "TenantId, GoodCode,GoodName,GoodBarCode,DoCode", false)]
    public class GoodsBaseinfoEntity : BaseEntity, IAbsoluteRowNumberModel
    {
        /// <summary>
        /// Overrides the inherited key so it is stored as varchar(36) text rather than a native
        /// GUID type. MapType string makes FreeSql convert the Guid to and from its string form.
        /// The initializer gives each new object its own Guid, so an insert needs no key from the
        /// caller. A row loaded from the table replaces that Guid with the stored value.
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType ="varchar(36)", MapType = typeof(string), IsPrimary = true)]
        public override Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// 商品码
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(8)", IsNullable = true)]
        [System.ComponentModel.Description("商品码")]
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 商品名
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [System.ComponentModel.Description("商品名称")]
        public string GoodName { get; set; } = string.Empty;

        /// <summary>
        /// 通用名
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [System.ComponentModel.Description("通用名")]
        public string ProductName { get; set; } = string.Empty;

        /// <summary>
        /// 商品标准类型（不含自定义）
        /// </summary>
        [FreeSql.DataAnnotations.Column(MapType = typeof(int), IsNullable = true)]
        [System.ComponentModel.Description("商品标准类型（不含自定义）")]
        public GoodsType GoodType { get; set; }

        /// <summary>
        /// 条形码
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [System.ComponentModel.Description("条形码")]
        public string GoodBarCode { get; set; } = string.Empty;

        /// <summary>
        /// 生产厂家
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(256)", IsNullable = true)]
        [System.ComponentModel.Description("生产厂家")]
        public string Factory { get; set; } = string.Empty;

        /// <summary>
        /// 生产地址
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [System.ComponentModel.Description("生产地址")]
        public string FactoryAddress { get; set; } = string.Empty;

        /// <summary>
        /// Plain int column with no Description attribute, starting at 0. Unlike GoodType it is not
        /// mapped from an enum, so this class enforces no set of allowed values.
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        public int DrugType { get; set; }

        /// <summary>
        /// 助记码
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [System.ComponentModel.Description("助记码")]
        public string DoCode { get; set; } = string.Empty;

        /// <summary>
        /// 剂型
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [System.ComponentModel.Description("剂型")]
        public string Dosform { get; set; } = string.Empty;

        /// <summary>
        /// 品牌
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [System.ComponentModel.Description("品牌")]
        public string Brand { get; set; } = string.Empty;

        /// <summary>
        /// 规格
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [System.ComponentModel.Description("规格")]
        public string Spec { get; set; } = string.Empty;

        /// <summary>
        /// 包装数量
        /// </summary>
        [System.ComponentModel.Description("包装数量")]
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        public int PackageQty { get; set; }

        /// <summary>
        /// 最小制剂单位
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [System.ComponentModel.Description("最小制剂单位")]
        public string MinPrepUnit { get; set; } = string.Empty;

        /// <summary>
        /// 包装规格
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [System.ComponentModel.Description("包装规格")]
        public string PackageSpec { get; set; } = string.Empty;

        /// <summary>
        /// 批准文号
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(36)", IsNullable = true)]
        [System.ComponentModel.Description("批准文号")]
        public string Aprvno { get; set; } = string.Empty;

        /// <summary>
        /// 上市许可持有人
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(256)", IsNullable = true)]
        [System.ComponentModel.Description("上市许可持有人")]
        public string Holder { get; set; } = string.Empty;

        /// <summary>
        /// 商品ABC分类
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "char(1)", IsNullable = true)]
        [System.ComponentModel.Description("商品ABC分类")]
        public string AbcClsfication { get; set; } = string.Empty;

        /// <summary>
        /// 库存数量
        /// </summary>
        [System.ComponentModel.Description("库存数量")]
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        public int StockQuantity { get; set; }

        /// <summary>
        /// 拆零库存数量
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [System.ComponentModel.Description("拆零库存数量")]
        public int ChaiLingStockQuantity { get; set; }

        /// <summary>
        /// 主单位
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [System.ComponentModel.Description("主单位")]
        public string Unit { get; set; } = string.Empty;

        /// <summary>
        /// 拆零单位
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [System.ComponentModel.Description("拆零单位")]
        public string ChaiLingUnit { get; set; } = string.Empty;
        /// <summary>
        /// 零售价
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "decimal(12,4)", IsNullable = true)]
        [System.ComponentModel.Description("零售价")]
        public decimal SalePrice { get; set; }

        /// <summary>
        /// Backing field for MemberPrice. FreeSql maps properties rather than private fields, so
        /// this value reaches the table only through the MemberPrice getter. A zero here is read as
        /// no member price having been set.
        /// </summary>
        private decimal _MemberPrice;

        /// <summary>
        /// 会员价
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "decimal(12,4)", IsNullable = true)]
        [System.ComponentModel.Description("会员价")]
        public decimal MemberPrice
        {
            // The getter is what callers and the ORM both see. When no member price was set, a
            // saved row therefore stores the fallback price rather than zero.
            get
            {
                // Zero is the not-set marker, so an explicit member price of exactly 0 cannot be
                // told apart from an unset one. Example: with SalePrice 12.5 and nothing assigned,
                // MemberPrice reads 12.5.
                if (_MemberPrice == 0)
                {
                    // The fallback is taken on every read, so a later change to SalePrice also
                    // changes the reported member price until a non-zero member price is assigned.
                    // Example: if SalePrice moves from 12.5 to 15, MemberPrice now reads 15.
                    return SalePrice;
                }
                else
                {
                    // A non-zero stored value is returned as it is, even when it is above
                    // SalePrice or negative, because no comparison is made. Example: with
                    // SalePrice 12.5 and a member price of 10 assigned, this reads 10.
                    return _MemberPrice;
                }
            }
            // The setter stores the value unchanged and performs no validation.
            set
            {
                // Assigning 0 clears the member price and brings back the fallback. After
                // MemberPrice = 0 with SalePrice 12.5, reading gives 12.5 again.
                _MemberPrice = value;
            }
        }
        /// <summary>
        /// 最低售价
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "decimal(12,4)", IsNullable = true)]
        [System.ComponentModel.Description("最低售价")]
        public decimal MinSalePrice { get; set; }
        /// <summary>
        /// 最新进价
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "decimal(12,4)", IsNullable = true)]
        [System.ComponentModel.Description("最新进价")]
        public decimal LastBuyinPrice { get; set; }

        /// <summary>
        /// 最新进价
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "decimal(12,4)", IsNullable = true)]
        [System.ComponentModel.Description("最新进价")]
        public decimal LastChaiLingBuyinPrice { get; set; }

        /// <summary>
        /// 限购数量
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [System.ComponentModel.Description("限购数量")]
        public int LimitQuantity { get; set; }

        /// <summary>
        /// 有效期时长
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [System.ComponentModel.Description("有效期时长")]
        public int UsefulTimeLen { get; set; } = 36;
        /// <summary>
        /// 有效期时间单位
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(16)", IsNullable = true)]
        [System.ComponentModel.Description("有效期时间单位")]
        public string UsefulTimeUnit { get; set; } = "月";

        /// <summary>
        /// 时间精度
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(16)", IsNullable = true)]
        [System.ComponentModel.Description("时间精度")]
        public string UsefulAndMftTimeAccuracy { get; set; } = "日";
        /// <summary>
        /// 预警库存数量
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [System.ComponentModel.Description("预警库存数量")]
        public int WarningStockQuantity { get; set; }
        /// <summary>
        /// 是否允许拆零
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [System.ComponentModel.Description("是否允许拆零")]
        public bool IsAllowChaiLing { get; set; }

        /// <summary>
        /// 拆零转换比
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [System.ComponentModel.Description("拆零转换比")]
        public int ChaiLingRate { get; set; }

        /// <summary>
        /// 拆零零售价
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "decimal(12,4)", IsNullable = true)]
        [System.ComponentModel.Description("拆零零售价")]
        public decimal ChaiLingSalePrice { get; set; }

        /// <summary>
        /// 是否完成首营登记
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [System.ComponentModel.Description("是否完成首营登记")]
        public bool IsFirstApvRegistered { get; set; }

        /// <summary>
        /// 是否允许销售时临时调整价格
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [System.ComponentModel.Description("是否允许销售时临时调整价格")]
        public bool IsAllowPosEditSalePrice { get; set; }

        /// <summary>
        /// 是否允许销售时调整打折比例
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [System.ComponentModel.Description("是否允许销售时调整打折比例")]
        public bool IsAllowPosEditDiscount { get; set; }



        /// <summary>
        /// 是否进口药品
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("是否进口药品")]
        public bool IsImportedDrug { get; set; }

        /// <summary>
        /// 积分系数
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("积分系数")]
        public decimal PointRate { get; set; }

        /// <summary>
        /// 提成方式类别
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true, MapType = typeof(int))]
        [Description("提成方式类别")]
        public CommissionType CommissionType { get; set; } = CommissionType.None;

        /// <summary>
        /// Boolean column without a Description, starting false. Nothing in this class ties it to
        /// CommissionType or to the fixed-amount and rate fields around it, so any combination of
        /// these values can be stored. Note that StockId, QltyStandard and the four Default shelf
        /// and warehouse strings further down have no initializer and start as null, unlike the
        /// other strings.
        /// </summary>
        [FreeSql.DataAnnotations.Column( IsNullable = true)]
        public bool IsUseCommission { get; set; }
        /// <summary>
        /// 固定提成金额值
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("固定提成金额值")]
        public decimal CommissionFixedAmount { get; set; }

        /// <summary>
        /// 按销售价格提成比例值
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("按销售价格提成比例值")]
        public decimal CommissionSalesPriceRate { get; set; }

        /// <summary>
        /// 按销售利润提成比例值
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("按销售利润提成比例值")]
        public decimal CommissionProfitRate { get; set; }

        /// <summary>
        /// 批准文号有效期至
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("批准文号有效期至")]
        public DateTime? AprvnoExpiryDate { get; set; }
        /// <summary>
        /// 所属经营范围
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("所属经营范围")]
        public string BusinessScope { get; set; } = string.Empty;
        /// <summary>
        /// 储存条件
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("储存条件")]
        public string StorageCondition { get; set; } = string.Empty;
        /// <summary>
        /// 生产企业许可证号
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("生产企业许可证号")]
        public string ManufacturerLicenseNo { get; set; } = string.Empty;
        /// <summary>
        /// 养护方式
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("养护方式")]
        public string MaintenanceMethod { get; set; } = string.Empty;
        /// <summary>
        /// 最大库存数量
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("最大库存数量")]
        public int MaxStockQuantity { get; set; }
        /// <summary>
        /// 最小库存数量
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("最小库存数量")]
        public int MinStockQuantity { get; set; }
        /// <summary>
        /// 绑定货位ID
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true,StringLength =64)]
        [Description("绑定货位Id")]
        public string StockId { get; set; }
        /// <summary>
        /// 本位码
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("本位码")]
        public string GbCode { get; set; } = string.Empty;
        /// <summary>
        /// 标准码
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(40)", IsNullable = true)]
        [Description("标准码")]
        public string StdCode { get; set; } = string.Empty;

        /// <summary>
        /// 检测报告编号
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("检测报告编号")]
        public string QualityReportNo { get; set; } = string.Empty;
        /// <summary>
        /// 医保标准代码
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("医保标准代码")]
        public string MedicalInsuranceCode { get; set; } = string.Empty;

        /// <summary>
        /// 已完成对照上传的医保代码
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("已完成对照上传的医保代码")]
        public string ProjectCode { get; set; } = string.Empty;

        /// <summary>
        /// 医保品名
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("医保品名")]
        public string MedicalInsuranceName { get; set; } = string.Empty;
        /// <summary>
        /// 医保生产厂家名
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("医保生产厂家名")]
        public string MedicalInsuranceFactory { get; set; } = string.Empty;

        /// <summary>
        /// 医保处方用药分类
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("医保处方用药分类")]
        public string MedicalInsurancePrescriptionCategory { get; set; } = string.Empty;

        /// <summary>
        /// 医保药品分类
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("医保药品分类")]
        public string MedicalInsuranceDrugCategory { get; set; } = string.Empty;
        /// <summary>
        /// 是否完成医保对码
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("是否完成医保对码")]
        public bool IsMedicalInsuranceMapped { get; set; }

        /// <summary>
        /// 追溯码标识码（多值逗号分隔，展示用）
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(500)", IsNullable = true)]
        [Description("追溯码标识码（多值逗号分隔，展示用）")]
        public string DICode { get; set; } = string.Empty;

        /// <summary>
        /// 是否四类药
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("是否四类药")]
        public bool IsFourCategoryDrug { get; set; }
        /// <summary>
        /// 是否限制性用药
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("是否限制性用药")]
        public bool IsRestrictedDrug { get; set; }

        /// <summary>
        /// 用法用量
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(4000)", IsNullable = true)]
        [Description("用法用量")]
        public string EachDos { get; set; } = string.Empty;

        /// <summary>
        /// 适应症
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(4000)", IsNullable = true)]
        [Description("适应症")]
        public string EfccAtd { get; set; } = string.Empty;

        /// <summary>
        /// 禁忌药品
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("禁忌药品")]
        public string ContraindicatedDrugs { get; set; } = string.Empty;

        /// <summary>
        /// 注意事项
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(256)", IsNullable = true)]
        [Description("注意事项")]
        public string Precautions { get; set; } = string.Empty;
        /// <summary>
        /// 质量标准
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(1024)", IsNullable = true)]
        [Description("质量标准")]
        public string QltyStandard { get; set; }

        /// <summary>
        /// Free-text column of up to 64 characters with no Description attribute, starting empty.
        /// Because it is a string rather than an enum like GoodType, no set of values is checked
        /// here.
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(64)", IsNullable = true)]
        public string SpecialGoodsType { get; set; } = string.Empty;



        /// <summary>
        /// 状态
        /// </summary>
        [FreeSql.DataAnnotations.Column(MapType = typeof(int), IsNullable = true)]
        [Description("状态")]
        public GoodsStatus State { get; set; } = GoodsStatus.Normal;

        /// <summary>
        /// 是否为标准信息
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsNullable = true)]
        [Description("是否为标准信息")]
        public bool IsStandardInfo { get; set; }
        /// <summary>
        /// 默认货位Id
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("默认货位Id")]
        public string DefaultShelfId { get; set; }

        /// <summary>
        /// 默认货位名称
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("默认货位名称")]
        public string DefaultShelfName { get; set; }
        /// <summary>
        /// 默认仓库Id
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(36)", IsNullable = true)]
        [Description("默认仓库Id")]
        public string DefaultWarehouseId { get; set; }

        /// <summary>
        /// 默认仓库名称
        /// </summary>
        [FreeSql.DataAnnotations.Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("默认仓库名称")]
        public string DefaultWarehouseName { get; set; }

        /// <summary>
        /// IsIgnore keeps this property out of the table, so FreeSql neither creates a column for
        /// it nor writes or reads it. Its value lives only on the object in memory and is not
        /// restored when the row is loaded again. IsNullable has no effect, since there is no
        /// column. The decimal(12,4) price columns above allow 8 digits before the point and 4
        /// after; a value such as 123456789.5 does not fit.
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsIgnore = true, IsNullable = true)]
        public int RowNumber { get; set; }

        /// <summary>
        /// Also ignored by FreeSql. It starts false on every loaded object and has to be set in
        /// memory each time it is needed.
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsIgnore = true, IsNullable = true)]
        public bool ShowRowNumber { get; set; }

        /// <summary>
        /// Ignored as well and starts at 0, so it never passes through the database.
        /// </summary>
        [FreeSql.DataAnnotations.Column(IsIgnore = true, IsNullable = true)]
        public int Idx { get; set; }
    }
}
