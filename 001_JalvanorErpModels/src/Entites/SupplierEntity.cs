/*
 * Maps one supplier per tenant onto the FreeSql table qwx_base_supplier: identity, address and
 * contact data, bank details, drug, device, GSP and GMP licence numbers with their issuing bodies
 * and dates, and a first-supply approval trail. Id and SupplierCode are both marked IsPrimary, so
 * FreeSql treats the pair as a composite key. The unique index additionally makes SupplierCode
 * unique within a tenant, and a second, non-unique index covers tenant, code, name and quick code
 * for searches. The approval trail has four stages (business department, quality department,
 * quality credit check, manager), each with a person Id, an opinion, a date and a pass flag, plus
 * the overall IsFirstApv flag; nothing in the class ties these flags together, so each one is set
 * on its own. The person-name properties in every stage and the members of the interface region
 * are marked IsIgnore, so they are never written and stay at their defaults after a load unless
 * code fills them in memory.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites.Base;
using System;
using System.ComponentModel;
using FreeSql.DataAnnotations;

namespace Jalvanor.Erp.Models.Entites
{
    /// <summary>
    /// 供应商信息表
    /// </summary>
    /// <remarks>webapi项目下:BasePartnerService</remarks>
    // 表名+索引=快速插入,快速查询的关键之二,建合理的索引
    [FreeSql.DataAnnotations.Table(Name = "qwx_base_supplier")]
    [Description("供应商信息")]
    //注意:索引名称要不一样,因为是按表生成的,且MySql不支持在新建表时创建索引
    [Index("uk_tenant_supplier", "TenantId, SupplierCode", true)]
    [Index("uk_tenant_supplier_search", "TenantId, SupplierCode,SupplierName,SupplierDoCode", false)]

    public class SupplierEntity : BaseEntity, IAbsoluteRowNumberModel, IAttachmentContainer, ITenant
    {
        #region 企业状态和证照日期
        /// <summary>
        /// MapType = typeof(int) stores the SupplierStatus enum as its integer value. Renumbering
        /// or reordering the enum members therefore changes the meaning of rows already saved. An
        /// unset property holds the enum's zero value, not null.
        /// </summary>
        [Column(IsNullable = true, MapType = typeof(int))]
        [Description("资料状态")]
        public SupplierStatus DataStatus { get; set; }
        /// <summary>
        /// The four dates in this region are non-nullable DateTime but are declared with DbType
        /// varchar(64), so the column holds text rather than a date type. SQL comparisons on these
        /// columns compare strings. An unset date is DateTime.MinValue, not null.
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("经营许可证批准日期")]
        public DateTime PermitApprovalDate { get; set; }
        /// <summary>
        /// Stored as text like the approval date above. An expiry check on the loaded value must
        /// treat DateTime.MinValue as "never set", since that is what a new entity holds.
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("经营许可证有效期")]
        public DateTime PermitValidityDate { get; set; }
        /// <summary>
        /// These two licence dates are separate from the DrugTradeLicense* columns further up,
        /// which are nullable and use a real date type. Nothing in the class copies values between
        /// the two sets.
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("医疗药品经营企业许可证批准日期")]
        public DateTime LicenseApproveDate { get; set; }
        /// <summary>
        /// The issuing authority and status of this licence live in LicenseIssuingAuthority and
        /// LicenseStatus further down. Those are plain text, default to empty, and are not checked
        /// against this date.
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("医疗药品经营企业许可证有效期")]
        public DateTime LicenseExpiryDate { get; set; }
        #endregion

        /// <summary>
        /// 最后信誉考察日期
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? CreditRpoertDate { get; set; }

        /// <summary>
        /// 药品经营许可证编号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DrugTradeLicenseCode { get; set; }

        /// <summary>
        /// 药品经营许可证发证机关
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DrugTradeLicenseOrg { get; set; }

        /// <summary>
        /// 药品经营许可证发证日期
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? DrugTradeLicenseDate { get; set; }

        /// <summary>
        /// 药品经营许可证有效期至
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? DrugTradeLicenseValidity { get; set; }

        /// <summary>
        /// 药品生产许可证编号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DrugProductLicenseCode { get; set; }

        /// <summary>
        /// 药品生产许可证发证机关
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string DrugProductLicenseOrg { get; set; }

        /// <summary>
        /// 药品生产许可证发证日期
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? DrugProductLicenseDate { get; set; }

        /// <summary>
        /// 药品生产许可证有效期至
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? DrugProductLicenseValidity { get; set; }

        /// <summary>
        /// 器械经营许可证编号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ShpTradeLicenseCode { get; set; }

        /// <summary>
        /// 器械经营许可证发证机关
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string ShpTradeLicenseOrg { get; set; }

        /// <summary>
        /// 器械经营许可证发证日期
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? ShpTradeLicenseDate { get; set; }

        /// <summary>
        /// 器械经营许可证有效期至
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? ShpTradeLicenseValidity { get; set; }
        /// <summary>
        /// GSP证书编号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string GspLicenseCode { get; set; }

        /// <summary>
        /// GSP证书发证机关
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string GspLicenseOrg { get; set; }

        /// <summary>
        /// GSP证书发证日期
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? GspLicenseDate { get; set; }

        /// <summary>
        /// GSP证书有效期至
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? GspLicenseValidity { get; set; }
        /// <summary>
        /// GMP证书编号
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string GmpLicenseCode { get; set; }

        /// <summary>
        /// GMP证书发证机关
        /// </summary>
        [Column(DbType = "varchar(64)", IsNullable = true)]
        public string GmpLicenseOrg { get; set; }

        /// <summary>
        /// GMP证书发证日期
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? GmpLicenseDate { get; set; }

        /// <summary>
        /// GMP证书有效期至
        /// </summary>
        [Column(DbType = "date", IsNullable = true)]
        public DateTime? GmpLicenseValidity { get; set; }

        #region 首营审批相关
        /// <summary>
        /// 首营状态(false:没有通过首营审批,true:通过首营审批)
        /// </summary>
        [Column(IsNullable = true)]
        [Description("是否通过首营审批")]
        public bool IsFirstApv { set; get; }
        #region 业务部门审批
        /// <summary>
        /// 业务部门负责人Id
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(36)")]
        [Description("业务部门负责人Id")]
        public string BusinessManagerId { set; get; }
        /// <summary>
        /// 业务部门负责人姓名
        /// </summary>
        [Description("业务部门负责人")]
        [Column(IsNullable = true, IsIgnore = true, DbType = "varchar(64)")]
        public string BusinessManagerName { set; get; }
        /// <summary>
        /// 业务部门审批意见
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("业务部门审批意见")]
        public string BusinessView { set; get; }
        /// <summary>
        /// 业务部门审批日期
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? BusinessReportDate { set; get; }
        /// <summary>
        /// 业务部门审批状态(false:没有通过),true:通过)
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsBusinessAuditSuccess { set; get; }
        #endregion
        #region 质量部门审批
        /// <summary>
        /// 质量管理负责人Id
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(36)")]
        [Description("质量管理负责人Id")]
        public string QualityAuditPersonId { set; get; }
        /// <summary>
        /// 质量管理负责人姓名
        /// </summary>
        [Description("质量管理负责人")]
        [Column(IsNullable = true, IsIgnore = true, DbType = "varchar(64)")]
        public string QualityAuditPersonName { set; get; }
        /// <summary>
        /// 质量部门审批意见
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("质量部门审批意见")]
        public string QualityView { set; get; }
        /// <summary>
        /// 审批日期
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? QualityAuditDate { set; get; }
        /// <summary>
        /// 审批状态(false:没有通过),true:通过)
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsQualityAuditSuccess { set; get; }
        #endregion
        #region  质量信誉考察
        /// <summary>
        /// 质量信誉考察人Id
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(36)")]
        [Description("质量信誉考察人")]
        public string QualityCreditPersonId { set; get; }
        /// <summary>
        /// 质量信誉考察人
        /// </summary>
        [Description("质量信誉考察人")]
        [Column(IsNullable = true, IsIgnore = true, DbType = "varchar(64)")]
        public string QualityCreditPersonName { set; get; }
        /// <summary>
        /// 质量信誉考察意见
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("质量信誉考察意见")]
        public string QualityCreditView { set; get; }
        /// <summary>
        /// 考察日期
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? QualityCreditDate { set; get; }
        /// <summary>
        /// 审批状态(false:没有通过),true:通过)
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsQualityCreditAuditSuccess { set; get; }
        #endregion
        #region 主管部门审批
        /// <summary>
        /// 主管部门负责人Id
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(36)")]
        [Description("主管部门负责人Id")]
        public string ManagerPersonId { set; get; }
        /// <summary>
        /// 主管部门负责人姓名
        /// </summary>
        [Description("主管部门负责人")]
        [Column(IsNullable = true, IsIgnore = true, DbType = "varchar(64)")]
        public string ManagerPersonName { set; get; }
        /// <summary>
        /// 企业负责人审批意见
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("企业负责人审批意见")]
        public string ManagerView { set; get; }
        /// <summary>
        /// 企业负责人日期
        /// </summary>
        [Column(IsNullable = true)]
        public DateTime? ManagerDate { set; get; }
        /// <summary>
        /// 审批状态(false:没有通过),true:通过)
        /// </summary>
        [Column(IsNullable = true)]
        public bool IsManagerAuditSuccess { set; get; }
        /// <summary>
        /// GSP认证情况
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(1024)")]
        [Description("GSP认证情况")]
        public string GSPCertify
        {
            // Free text of up to 1024 characters. It is independent of IsPostGSP, so the text can
            // be filled while the flag is still false, and the reverse.
            get;
            // With no initializer this starts as null, unlike the basic-information strings that
            // default to string.Empty. The licence code and organisation strings above also start
            // as null, so readers must handle both null and empty.
            set;
        }
        /// <summary>
        /// GSP是否已验收通过
        /// </summary>
        [Column(IsNullable = true)]
        [Description("通过GSP")]
        public bool IsPostGSP { set; get; }
        /// <summary>
        /// GMP认证情况
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(1024)")]
        [Description("GMP认证情况")]
        public string GMPCertify { get; set; }
        /// <summary>
        /// GMP是否已验收通过
        /// </summary>
        [Column(IsNullable = true)]
        [Description("通过GMP")]
        public bool IsPostGMP
        {
            // A non-nullable bool, so a new supplier reads false. The property cannot tell "not
            // yet assessed" apart from "did not pass".
            get;
            // Set independently of GMPCertify and of the GmpLicense* number and date columns; the
            // class does no cross-check between them.
            set;
        }
        #endregion
        #endregion

        #region 接口实现
        /// <summary>
        /// 业务单号
        /// </summary>
        [Column(IsNullable = true, IsIgnore = true)]
        public string BusiOrderNo
        {
            // Read-only and unmapped, it returns SupplierCode on each call, so a later change to
            // SupplierCode shows here at once. Because SupplierCode defaults to string.Empty, a
            // new entity reports an empty business number until a code is assigned.
            get
            {
                // SupplierCode is half of the composite primary key and is unique only within a
                // tenant under uk_tenant_supplier. This value therefore identifies a supplier only
                // together with its tenant.
                return SupplierCode;
            }
        }

        /// <summary>
        /// 业务Id
        /// </summary>
        [Column(IsNullable = true, IsIgnore = true)]
        public string BusiId
        {
            // Formats the Guid key with the default ToString, giving the 36-character lowercase
            // hyphenated form, for example 0f8fad5b-d9cb-469f-a165-70867728950e. The value is
            // fixed at construction by the Id initializer and changes only if Id is reassigned.
            get { return Id.ToString(); }
        }

        /// <summary>
        /// An unmapped display counter that defaults to 0 and is never saved or loaded, so code
        /// that numbers rows must set it after each query. It is an int here, while
        /// SupplierAccountHistoryEntity uses a long for its RowNumber.
        /// </summary>
        [Column(IsNullable = true, IsIgnore = true)]
        [Description("行号")]
        public int RowNumber { get; set; } = 0;

        /// <summary>
        /// Unmapped and false by default. Nothing in this class reads it, so any effect it has on
        /// showing RowNumber comes from the code that consumes the entity.
        /// </summary>
        [Column(IsNullable = true, IsIgnore = true)]
        public bool ShowRowNumber { get; set; } = false;
        #endregion
        #region 供应商基本信息

        /// <summary>
        /// 主键ID
        /// </summary>
        [Column(IsPrimary = true, DbType = "varchar(40)")]
        [Description("主键ID")]
        public override Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// 供应商编码
        /// </summary>
        [Column(IsPrimary = true, DbType = "varchar(20)")]
        [Description("供应商编码")]
        public string SupplierCode { get; set; } = string.Empty;

        /// <summary>
        /// 供应商名称
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(128)")]
        [Description("供应商名称")]
        public string SupplierName { get; set; } = string.Empty;

        /// <summary>
        /// 快捷码
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("快捷码")]
        public string SupplierDoCode { get; set; } = string.Empty;


        /// <summary>
        /// 经营许可证号
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("经营许可证号")]
        public string BusinessLicenseNumber { get; set; } = string.Empty;

        /// <summary>
        /// 企业名称
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(128)")]
        [Description("企业名称")]
        public string CompanyName { get; set; } = string.Empty;

        /// <summary>
        /// 企业名称_精简
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(128)")]
        [Description("企业名称_精简")]
        public string CompanyNameSimple { get; set; } = string.Empty;

        /// <summary>
        /// 企业注册地址
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(256)")]
        [Description("企业注册地址")]
        public string CompanyRegisterAddress { get; set; } = string.Empty;

        /// <summary>
        /// 企业注册地址_省份
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("企业注册地址_省份")]
        public string CompanyRegisterAddressProvince { get; set; } = string.Empty;

        /// <summary>
        /// 企业注册地址_城市
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("企业注册地址_城市")]
        public string CompanyRegisterAddressCity { get; set; } = string.Empty;
        
        /// <summary>
        /// 企业注册地址_区域
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("企业注册地址_区域")]
        public string CompanyRegisterAddressArea { get; set; } = string.Empty;

        /// <summary>
        /// 企业注册地址_国家行政编码
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("企业注册地址_国家行政编码")]
        public string CompanyRegisterAddressAreaCode { get; set; } = string.Empty;

        /// <summary>
        /// 企业法人代表
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("企业法人代表")]
        public string LegalRepresentative { get; set; } = string.Empty;

        /// <summary>
        /// 企业负责人
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("企业负责人")]
        public string Manager { get; set; } = string.Empty;

        /// <summary>
        /// 企业质量负责人
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("企业质量负责人")]
        public string QualityManager { get; set; } = string.Empty;

        /// <summary>
        /// 企业经营方式
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("企业经营方式")]
        public string CompanyOperationMode { get; set; } = string.Empty;

        /// <summary>
        /// 企业经营范围
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(4096)")]
        [Description("企业经营范围")]
        public string CompanyBusinessScope { get; set; } = string.Empty;

        /// <summary>
        /// 数据编码
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("数据编码")]
        public string DataCode { get; set; } = string.Empty;

        /// <summary>
        /// 统一社会信用代码
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("统一社会信用代码")]
        public string CocialCreditCode { get; set; } = string.Empty;

        /// <summary>
        /// 企业联系人
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("企业联系人")]
        public string ContactPerson { get; set; } = string.Empty;

        /// <summary>
        /// 企业联系人联系电话
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(18)")]
        [Description("企业联系人联系电话")]
        public string ContactPersonPhone { get; set; } = string.Empty;

        /// <summary>
        /// 银行账号
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("银行账号")]
        public string BankAccount { get; set; } = string.Empty;

        /// <summary>
        /// 开户户名
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("开户户名")]
        public string BankOpenName { get; set; } = string.Empty;

        /// <summary>
        /// 备注
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(128)")]
        [Description("备注")]
        public string Remark { get; set; } = string.Empty;

        /// <summary>
        /// 供货商类型
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("供货商类型")]
        public string SupplierType { get; set; } = string.Empty;

        /// <summary>
        /// 医疗药品经营企业许可证发证机构
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("医疗药品经营企业许可证发证机构")]
        public string LicenseIssuingAuthority { get; set; } = string.Empty;

        /// <summary>
        /// 医疗药品经营企业许可证状态
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("医疗药品经营企业许可证状态")]
        public string LicenseStatus { get; set; } = string.Empty;

        /// <summary>
        /// 联系人/业务员
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("联系人/业务员")]
        public string ContactSalesperson { get; set; } = string.Empty;

        /// <summary>
        /// 业务员身份证号
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("业务员身份证号")]
        public string SalespersonIdCard { get; set; } = string.Empty;

        /// <summary>
        /// 业务员联系方式
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("业务员联系方式")]
        public string SalespersonContactMethod { get; set; } = string.Empty;


        /// <summary>
        /// 开户行
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("开户行")]
        public string BankName { get; set; } = string.Empty;

        /// <summary>
        /// 开户人
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("开户人")]
        public string AccountHolder { get; set; } = string.Empty;

        /// <summary>
        /// 经济性质
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("经济性质")]
        public string EconomicNature { get; set; } = string.Empty;

        /// <summary>
        /// 注册资金
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("注册资金")]
        public string RegisteredCapital { get; set; } = string.Empty;

        /// <summary>
        /// 税率
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("税率")]
        public string TaxRate { get; set; } = string.Empty;

        /// <summary>
        /// 法人身份证号
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("法人身份证号")]
        public string LegalPersonIdCard { get; set; } = string.Empty;

        /// <summary>
        /// 法人委托书
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(200)")]
        [Description("法人委托书")]
        public string LegalPersonAuthorizationLetter { get; set; } = string.Empty;

        /// <summary>
        /// 经营范围
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(4096)")]
        [Description("经营范围")]
        public string BusinessScope { get; set; } = string.Empty;

        /// <summary>
        /// 经营范围,其它
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(256)")]
        [Description("经营范围,其它")]
        public string BusinessScopeOther { get; set; } = string.Empty;

        /// <summary>
        /// 码上放心的id
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("码上放心RefEntId")]
        public string RefEntId { get; set; } = string.Empty;
        /// <summary>
        /// A second external identifier kept next to RefEntId. Both are free text of up to 64
        /// characters that default to empty, and nothing in the class relates the two or fills them
        /// automatically.
        /// </summary>
        [Column(IsNullable = true, DbType = "varchar(64)")]
        [Description("码上放心EntId")]
        public string EntId { get; set; } = string.Empty;
        #endregion
    }
}
