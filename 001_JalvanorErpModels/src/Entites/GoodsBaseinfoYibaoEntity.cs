/*
 * Maps one FreeSql table row per goods code holding that item's medical-insurance catalog data.
 * This covers catalog and project codes, charge category and level, usage limits, tender details,
 * dosage and usage text, and match status. Almost every column is a short nullable text field.
 * Flags and dates such as StartTime, EndTime and YbCreateTime are stored as text rather than as
 * date or boolean columns, so any parsing or comparison of them happens in calling code. Each
 * string property starts as an empty string, so a new instance saved without assignments writes
 * empty strings, not NULL.
 */
using FreeSql.DataAnnotations;
using System.ComponentModel;
using k = Jalvanor.Erp.Models.Entites.Base;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// The unique index over TenantId and GoodCode lets each tenant hold one row per goods code,
    /// and a second insert for the same pair is rejected by the database. IsUpMath and MatchStatus
    /// are marked CanInsert = false, so FreeSql leaves them out of INSERT statements. Their false
    /// and 0 initializers never reach the row, which starts with whatever the database supplies for
    /// those columns, and they change only through updates. SalePrice is the only money column,
    /// decimal(12,4), and stays null until a price is set.
    /// </summary>
    [Index("uk_gby_tenant_goodcode", "TenantId, GoodCode", true)]
    [Table(Name = "qwx_goods_baseinfo_yibao")]
    public class GoodsBaseinfoYibaoEntity : k.BaseEntity
    {
        /// <summary>
        /// 药品码
        /// </summary>
        [Column(DbType = "varchar(8)", IsNullable = false)]
        [Description("关联商品编码")]
        public string GoodCode { get; set; } = string.Empty;

        /// <summary>
        /// 批件文号(注册证号）
        /// </summary>
        [Column(StringLength = 64, IsNullable = true)]
        [Description("批准文号")]
        public string ApvNo { get; set; } = string.Empty;

        /// <summary>
        /// 生育使用标识
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("生育使用标志")]
        public string BirthUseMark { get; set; } = string.Empty;

        /// <summary>
        ///中心使用标识
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("中心使用标志")]
        public string CenterUseMark { get; set; } = string.Empty;

        /// <summary>
        /// 收费类别（材料、药品、服务等）
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("收费类别")]
        public string ChargeCategory { get; set; } = string.Empty;

        /// <summary>
        /// 收费项目等级（甲类、乙类、丙类）
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("收费项目等级")]
        public string ChargeProjectLevel { get; set; } = string.Empty;

        /// <summary>
        /// 国家医保药品目录编码
        /// </summary>
        [Column(StringLength = 20, IsNullable = true)]
        [Description("国家目录编码")]
        public string CountryCode { get; set; } = string.Empty;

        /// <summary>
        /// 经办日期
        /// </summary>
        [Column(StringLength = 14, IsNullable = true)]
        [Description("医保经办日期")]
        public string YbCreateTime { get; set; } = string.Empty;

        /// <summary>
        /// 经办人
        /// </summary>
        [Column(StringLength = 20, IsNullable = true)]
        [Description("医保经办人")]
        public string YbCreator { get; set; } = string.Empty;

        /// <summary>
        /// 剂型名称
        /// </summary>
        [Column(StringLength = 5, IsNullable = true)]
        [Description("剂型")]
        public string DoseType { get; set; } = string.Empty;

        /// <summary>
        /// 剂型别名（冲剂、药片、输液等）
        /// </summary>
        [Column(StringLength = 512, IsNullable = true)]
        public string DoseUnit { get; set; } = string.Empty;

        /// <summary>
        /// 每次用量（数值与单位一起）
        /// </summary>
        [Column(StringLength = 8, IsNullable = true)]
        [Description("每次用量")]
        public string EachDosage { get; set; } = string.Empty;

        /// <summary>
        /// 有效标识
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("有效标志")]
        public string EffectiveMark { get; set; } = string.Empty;

        /// <summary>
        /// 结束时间
        /// </summary>
        [Column(StringLength = 14, IsNullable = true)]
        [Description("结束时间")]
        public string EndTime { get; set; } = string.Empty;

        /// <summary>
        /// 生产厂家
        /// </summary>
        [Column(StringLength = 200, IsNullable = true)]
        [Description("生产厂家")]
        public string Factory { get; set; } = string.Empty;

        /// <summary>
        /// 产地属性
        /// </summary>
        [Column(StringLength = 50, IsNullable = true)]
        [Description("产地属性")]
        public string FactoryAttr { get; set; } = string.Empty;

        /// <summary>
        /// 五笔码
        /// </summary>
        [Column(StringLength = 50, IsNullable = true)]
        [Description("五笔助记码")]
        public string FiveStrokeCode { get; set; } = string.Empty;

        /// <summary>
        /// 中文通用名
        /// </summary>
        [Column(StringLength = 128, IsNullable = true)]
        public string GoodChineseName { get; set; } = string.Empty;

        /// <summary>
        /// 英文通用名
        /// </summary>
        [Column(StringLength = 300, IsNullable = true)]
        [Description("商品英文名称")]
        public string GoodEnglishName { get; set; } = string.Empty;

        /// <summary>
        /// 药品目录标志（西药，中成药，中草药）
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("药品目录标志")]
        public string GoodMark { get; set; } = string.Empty;

        /// <summary>
        /// 中草药管理办法分类
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("中草药管理办法")]
        public string GoodSearch { get; set; } = string.Empty;

        /// <summary>
        /// 工伤使用标识
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("工伤使用标志")]
        public string InJobUseMark { get; set; } = string.Empty;

        /// <summary>
        /// 是否儿童使用项目
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("是否儿童使用项目")]
        public string IsChildrenUse { get; set; } = string.Empty;

        /// <summary>
        /// 是否已匹配上传信息
        /// </summary>
        [Column(IsNullable = true, CanInsert = false)]
        [Description("是否已匹配上传信息")]
        public bool? IsUpMath { get; set; } = false;

        /// <summary>
        /// 限制描述信息
        /// </summary>
        [Column(StringLength = 200, IsNullable = true)]
        [Description("限制描述信息")]
        public string LimitDescription { get; set; } = string.Empty;

        /// <summary>
        /// 限制用药标识
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("限制用药标志")]
        public string LimitUse { get; set; } = string.Empty;

        /// <summary>
        /// 匹配审批结果
        /// </summary>
        [Column(DbType = "int", IsNullable = true, CanInsert = false)]
        [Description("匹配审批结果")]
        public int? MatchStatus { get; set; } = 0;

        /// <summary>
        /// 基本药物标识
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("基本医疗使用标识")]
        public string MedicalIdetification { get; set; } = string.Empty;

        /// <summary>
        /// 医疗机构编码
        /// </summary>
        [Column(StringLength = 20, IsNullable = true)]
        [Description("医疗机构编码")]
        public string MedicalInstitutionID { get; set; } = string.Empty;

        /// <summary>
        /// 院内制剂标志
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("院内制剂标志")]
        public string PreparationMarker { get; set; } = string.Empty;

        /// <summary>
        /// 医保项目代码(上传医保的编码）
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("项目编码")]
        public string ProjectCode { get; set; } = string.Empty;

        /// <summary>
        /// 处方药标志
        /// </summary>
        [Column(StringLength = 3, IsNullable = true)]
        [Description("处方药标志")]
        public string RcpForSale { get; set; } = string.Empty;

        /// <summary>
        /// 备注
        /// </summary>
        [Column(StringLength = 100, IsNullable = true)]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;

        /// <summary>
        /// 记录流水号
        /// </summary>
        [Column(StringLength = 20, IsNullable = true)]
        [Description("记录流水号")]
        public string SerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// 拼音码
        /// </summary>
        [Column(StringLength = 50, IsNullable = true)]
        [Description("拼音助记码")]
        public string SpelingCode { get; set; } = string.Empty;

        /// <summary>
        /// 开始时间
        /// </summary>
        [Column(StringLength = 14, IsNullable = true)]
        [Description("开始时间")]
        public string StartTime { get; set; } = string.Empty;

        /// <summary>
        /// "规格(含计量单位)"
        /// </summary>
        [Column(StringLength = 100, IsNullable = true)]
        [Description("规格")]
        public string Style { get; set; } = string.Empty;

        /// <summary>
        /// 招标剂型
        /// </summary>
        [Column(StringLength = 128, IsNullable = true)]
        [Description("中心招标剂型")]
        public string TenderDoesType { get; set; } = string.Empty;

        /// <summary>
        /// 招标通用名
        /// </summary>
        [Column(StringLength = 128, IsNullable = true)]
        [Description("中心招标通用名")]
        public string TenderGeneralName { get; set; } = string.Empty;

        /// <summary>
        /// 招标品种编码
        /// </summary>
        [Column(StringLength = 128, IsNullable = true)]
        [Description("中心招标码")]
        public string TenderID { get; set; } = string.Empty;

        /// <summary>
        /// 招标商品名
        /// </summary>
        [Column(StringLength = 128, IsNullable = true)]
        [Description("中心招标商品名")]
        public string TenderName { get; set; } = string.Empty;

        /// <summary>
        /// 药品包装材质
        /// </summary>
        [Column(StringLength = 128, IsNullable = true)]
        [Description("中心包装材质")]
        public string TenderPackagingMaterial { get; set; } = string.Empty;

        /// <summary>
        /// 转换比（包装量）
        /// </summary>
        [Column(StringLength = 10, IsNullable = true)]
        [Description("中心转换比（包装量）")]
        public string TenderRatio { get; set; } = string.Empty;

        /// <summary>
        /// 计价单位（医保项目的计量）
        /// </summary>
        [Column(StringLength = 20, IsNullable = true)]
        [Description("单位")]
        public string Unit { get; set; } = string.Empty;

        /// <summary>
        /// 用法
        /// </summary>
        [Column(StringLength = 200, IsNullable = true)]
        [Description("用法")]
        public string Usager { get; set; } = string.Empty;

        /// <summary>
        /// 使用频率（1、口服、外用/2、皮下注射以上（含皮下注射）/3、静脉注射及以上（含静脉注射）/4、肌肉注射及以上（含肌肉注射）/5、其它（不分以上）
        /// </summary>
        [Column(StringLength = 100, IsNullable = true)]
        [Description("使用频率")]
        public string UseFrequency { get; set; } = string.Empty;

        /// <summary>
        /// 医保上传的项目编码（上传医保返回的编码）
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("医保标准代码")]
        public string MedicalInsuranceCode { get; set; } = string.Empty;

        /// <summary>
        /// 医保品名
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        [Description("医保品名")]
        public string MedicalInsuranceName { get; set; } = string.Empty;

        /// <summary>
        /// 医保生产厂家名
        /// </summary>
        [Column(DbType = "varchar(128)", IsNullable = true)]
        [Description("医保生产厂家名")]
        public string MedicalInsuranceFactory { get; set; } = string.Empty;

        /// <summary>
        /// 医保处方用药分类
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("医保处方用药分类")]
        public string MedicalInsurancePrescriptionCategory { get; set; } = string.Empty;

        /// <summary>
        /// 医保药品分类
        /// </summary>
        [Column(DbType = "varchar(32)", IsNullable = true)]
        [Description("医保药品分类")]
        public string MedicalInsuranceDrugCategory { get; set; } = string.Empty;

        /// <summary>
        /// 医保单价
        /// </summary>
        [Column(DbType = "decimal(12,4)", IsNullable = true)]
        [Description("医保商品单价")]
        public decimal? SalePrice { get; set; } = null;

        /// <summary>
        /// 医保是否对码
        /// </summary>
        [Description("是否完成医保对码")]
        [Column(IsNullable = true)]
        public bool IsMedicalInsuranceMapped { get; set; } = false;

        /// <summary>
        /// 是否四类药
        /// </summary>
        [Description("是否四类药")]
        [Column(IsNullable = true)]
        public bool IsFourCategoryDrug { get; set; } = false;

        /// <summary>
        /// 是否限制性用药
        /// </summary>
        [Description("是否限制性用药")]
        [Column(IsNullable = true)]
        public bool IsRestrictedDrug { get; set; } = false;
    }
}
