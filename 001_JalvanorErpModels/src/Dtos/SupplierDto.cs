/*
 * Holds a supplier's master data for transfer and display: licence numbers and validity dates,
 * company registration and contact details, bank data, GSP/GMP certification, and the view, date
 * and pass flag recorded by each of four reviewers. Most string properties start as String.Empty.
 * The licence-group strings, GSPCertify, GMPCertify and the reviewer Id and view strings have no
 * initializer and start as null, so consumers must handle both empty and null. Properties marked
 * with FreeSql's IsIgnore are not mapped to columns, so the ORM never loads them. BusiOrderNo and
 * BusiId are computed from other members, and the rest must be assigned by code. The class-level
 * Table attribute stops FreeSql from creating or altering a table for this type.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos.Base;
using System;
using System.ComponentModel;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// Implements IAbsoluteRowNumberModel, IAttachmentContainer and ITenant on top of BaseDto.
    /// BusiOrderNo returns SupplierCode and BusiId returns Id.ToString() on every read; neither has
    /// a setter, so both change whenever those source values change. Each reviewer name property
    /// pairs with a stored reviewer Id property, but nothing here links the two. A name stays null
    /// until something assigns it, even when its Id is set. The four Is*AuditSuccess flags are
    /// plain bools that default to false, so an unreviewed stage reads the same as a failed one.
    /// </summary>
    [Table(DisableSyncStructure = true)]
    public class SupplierDto : BaseDto, IAbsoluteRowNumberModel,IAttachmentContainer,ITenant
    {
      

        /// <summary>
        /// 资料状态
        /// </summary>
        [Description("资料状态")]
        public SupplierStatus DataStatus { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        [Description("供应商编码")]
        public string SupplierCode { get; set; } = String.Empty;

        /// <summary>
        /// 供应商名称
        /// </summary>
        [Description("供应商名称")]
        public string SupplierName { get; set; } = String.Empty;

        /// <summary>
        /// 快捷码
        /// </summary>
        [Description("快捷码")]
        public string SupplierDoCode { get; set; } = String.Empty;

        /// <summary>
        /// 经营许可证号
        /// </summary>
        [Description("经营许可证号")]
        public string BusinessLicenseNumber { get; set; } = String.Empty;

        /// <summary>
        /// 经营许可证批准日期
        /// </summary>
        [Description("经营许可证批准日期")]
        public DateTime PermitApprovalDate { get; set; }

        /// <summary>
        /// 经营许可证有效期
        /// </summary>
        [Description("经营许可证有效期")]
        public DateTime PermitValidityDate { get; set; }

        /// <summary>
        /// 医疗药品经营企业许可证批准日期
        /// </summary>
        [Description("医疗药品经营企业许可证批准日期")]
        public DateTime LicenseApproveDate { get; set; }

        /// <summary>
        /// 医疗药品经营企业许可证有效期
        /// </summary>
        [Description("医疗药品经营企业许可证有效期")]
        public DateTime LicenseExpiryDate { get; set; }

        /// <summary>
        /// Nullable, unlike the licence dates above it. Null here means no date was given, whereas
        /// PermitApprovalDate, PermitValidityDate, LicenseApproveDate and LicenseExpiryDate cannot
        /// hold null and read as DateTime.MinValue when never set. Any expiry check on those four
        /// must treat MinValue as unset.
        /// </summary>
        public DateTime? CreditRpoertDate { get; set; }

        /// <summary>
        /// First of five licence groups that share one layout: a code string and an issuing-org
        /// string, both null until set, then an issue date and a validity date, both nullable.
        /// Nothing in this class ties a group's four members together, so any check must tolerate
        /// each one being null on its own.
        /// </summary>
        public string DrugTradeLicenseCode { get; set; }
        public string DrugTradeLicenseOrg { get; set; }
        public DateTime? DrugTradeLicenseDate { get; set; }
        /// <summary>
        /// No rule here keeps the validity date after the issue date. Either date may be null while
        /// the other is set.
        /// </summary>
        public DateTime? DrugTradeLicenseValidity { get; set; }

        /// <summary>
        /// Same four-field layout and null defaults as the DrugTradeLicense group. It is stored
        /// independently of it, so the two groups may hold different or missing data.
        /// </summary>
        public string DrugProductLicenseCode { get; set; }
        public string DrugProductLicenseOrg { get; set; }
        public DateTime? DrugProductLicenseDate { get; set; }
        public DateTime? DrugProductLicenseValidity { get; set; }

        /// <summary>
        /// Same layout and null defaults as the two groups above.
        /// </summary>
        public string ShpTradeLicenseCode { get; set; }
        public string ShpTradeLicenseOrg { get; set; }
        public DateTime? ShpTradeLicenseDate { get; set; }
        public DateTime? ShpTradeLicenseValidity { get; set; }

        /// <summary>
        /// These GspLicense fields are separate from GSPCertify and IsPostGSP further down. Nothing
        /// in this class derives one from the other, so a code can be present while IsPostGSP is
        /// false, or the reverse.
        /// </summary>
        public string GspLicenseCode { get; set; }
        public string GspLicenseOrg { get; set; }
        public DateTime? GspLicenseDate { get; set; }
        public DateTime? GspLicenseValidity { get; set; }

        /// <summary>
        /// Likewise independent of GMPCertify and IsPostGMP below. A consumer wanting one answer
        /// about GMP status has to decide which of these fields to trust.
        /// </summary>
        public string GmpLicenseCode { get; set; }
        public string GmpLicenseOrg { get; set; }
        public DateTime? GmpLicenseDate { get; set; }
        public DateTime? GmpLicenseValidity { get; set; }
        
        /// <summary>
        /// 企业名称
        /// </summary>
        [Description("企业名称")]
        public string CompanyName { get; set; } = String.Empty;

        /// <summary>
        /// 企业名称_精简
        /// </summary>
        [Description("企业名称_精简")]
        public string CompanyNameSimple { get; set; } = String.Empty;

        /// <summary>
        /// 企业注册地址
        /// </summary>
        [Description("企业注册地址")]
        public string CompanyRegisterAddress { get; set; } = String.Empty;

        /// <summary>
        /// 企业注册地址_省份
        /// </summary>
        [Description("企业注册地址_省份")]
        public string CompanyRegisterAddressProvince { get; set; } = String.Empty;

        /// <summary>
        /// 企业注册地址_城市
        /// </summary>
        [Description("企业注册地址_城市")]
        public string CompanyRegisterAddressCity { get; set; } = String.Empty;

        /// <summary>
        /// 企业注册地址_区域
        /// </summary>
        [Description("企业注册地址_区域")]
        public string CompanyRegisterAddressArea { get; set; } = String.Empty;

        /// <summary>
        /// 企业注册地址_国家行政编码
        /// </summary>
        [Description("企业注册地址_国家行政编码")]
        public string CompanyRegisterAddressAreaCode { get; set; } = String.Empty;

      
       

        /// <summary>
        /// 企业法人代表
        /// </summary>
        [Description("企业法人代表")]
        public string LegalRepresentative { get; set; } = String.Empty;

        /// <summary>
        /// 企业负责人
        /// </summary>
        [Description("企业负责人")]
        public string Manager { get; set; } = String.Empty;

        /// <summary>
        /// 企业质量负责人
        /// </summary>
        [Description("企业质量负责人")]
        public string QualityManager { get; set; } = String.Empty;

        /// <summary>
        /// 企业经营方式
        /// </summary>
        [Description("企业经营方式")]
        public string CompanyOperationMode { get; set; } = String.Empty;

        /// <summary>
        /// 企业经营范围
        /// </summary>
        [Description("企业经营范围")]
        public string CompanyBusinessScope { get; set; } = String.Empty;

        /// <summary>
        /// 数据编码
        /// </summary>
        [Description("数据编码")]
        public string DataCode { get; set; } = String.Empty;

        /// <summary>
        /// 统一社会信用代码
        /// </summary>
        [Description("统一社会信用代码")]
        public string CocialCreditCode { get; set; } = String.Empty;

        /// <summary>
        /// 企业联系人
        /// </summary>
        [Description("企业联系人")]
        public string ContactPerson { get; set; } = String.Empty;

        /// <summary>
        /// 企业联系人联系电话
        /// </summary>
        [Description("企业联系人联系电话")]
        public string ContactPersonPhone { get; set; } = String.Empty;

        /// <summary>
        /// 银行账号
        /// </summary>
        [Description("银行账号")]
        public string BankAccount { get; set; } = String.Empty;

        /// <summary>
        /// 开户户名
        /// </summary>
        [Description("开户户名")]
        public string BankOpenName { get; set; } = String.Empty;

     

        /// <summary>
        /// 备注
        /// </summary>
        [Description("备注")]
        public string Remark { get; set; } = String.Empty;

        /// <summary>
        /// 供货商类型
        /// </summary>
        [Description("供货商类型")]
        public string SupplierType { get; set; } = String.Empty;

        /// <summary>
        /// 医疗药品经营企业许可证发证机构
        /// </summary>
        [Description("医疗药品经营企业许可证发证机构")]
        public string LicenseIssuingAuthority { get; set; } = String.Empty;

        /// <summary>
        /// 医疗药品经营企业许可证状态
        /// </summary>
        [Description("医疗药品经营企业许可证状态")]
        public string LicenseStatus { get; set; } = String.Empty;

        /// <summary>
        /// 联系人/业务员
        /// </summary>
        [Description("联系人/业务员")]
        public string ContactSalesperson { get; set; } = String.Empty;

        /// <summary>
        /// 业务员身份证号
        /// </summary>
        [Description("业务员身份证号")]
        public string SalespersonIdCard { get; set; } = String.Empty;

        /// <summary>
        /// 业务员联系方式
        /// </summary>
        [Description("业务员联系方式")]
        public string SalespersonContactMethod { get; set; } = String.Empty;

        /// <summary>
        /// 开户行
        /// </summary>
        [Description("开户行")]
        public string BankName { get; set; } = String.Empty;

        /// <summary>
        /// 开户人
        /// </summary>
        [Description("开户人")]
        public string AccountHolder { get; set; } = String.Empty;

        /// <summary>
        /// 经济性质
        /// </summary>
        [Description("经济性质")]
        public string EconomicNature { get; set; } = String.Empty;

        /// <summary>
        /// 注册资金
        /// </summary>
        [Description("注册资金")]
        public string RegisteredCapital { get; set; } = String.Empty;

        /// <summary>
        /// 税率
        /// </summary>
        [Description("税率")]
        public string TaxRate { get; set; } = String.Empty;

        /// <summary>
        /// 法人身份证号
        /// </summary>
        [Description("法人身份证号")]
        public string LegalPersonIdCard { get; set; } = String.Empty;

        /// <summary>
        /// 法人委托书
        /// </summary>
        [Description("法人委托书")]
        public string LegalPersonAuthorizationLetter { get; set; } = String.Empty;

        /// <summary>
        /// 经营范围
        /// </summary>
        [Description("经营范围")]
        public string BusinessScope { get; set; } = String.Empty;

        /// <summary>
        /// 经营范围,其它
        /// </summary>
        [Description("经营范围,其它")]
        public string BusinessScopeOther { get; set; } = String.Empty;

        /// <summary>
        /// 单号
        /// </summary>
        [ColumnAttribute(IsIgnore = true)]
        public string BusiOrderNo { get { return this.SupplierCode; } }


        /// <summary>
        /// 单据Id
        /// </summary>
        [ColumnAttribute(IsIgnore = true)]
        public string BusiId { get { return Id.ToString(); } }

        /// <summary>
        /// 行号
        /// </summary>
        [Description("行号")]
        [ColumnAttribute(IsIgnore = true)]
        public int RowNumber { get; set; }

        /// <summary>
        /// 展示行号
        /// </summary>
        [ColumnAttribute(IsIgnore = true)]
        public bool ShowRowNumber { get; set; }


        /// <summary>
        /// 是否通过首营审批
        /// </summary>
        [Description("是否通过首营审批")]
        public bool IsFirstApv { get; set; }

        /// <summary>
        /// 业务部门负责人Id
        /// </summary>
        [Description("业务部门负责人Id")]
        public string? BusinessManagerId { get; set; }

        /// <summary>
        /// 业务部门负责人
        /// </summary>
        [ColumnAttribute(IsIgnore = true)]
        [Description("业务部门负责人")]
        public string? BusinessManagerName { get; set; }

        /// <summary>
        /// 业务部门审批意见
        /// </summary>
        [Description("业务部门审批意见")]
        public string? BusinessView { get; set; }

        /// <summary>
        /// 业务部门报告日期
        /// </summary>
        public DateTime? BusinessReportDate { get; set; }

        /// <summary>
        /// 业务部门审核结果
        /// </summary>
        public bool IsBusinessAuditSuccess { get; set; }

        /// <summary>
        /// 质量管理负责人Id
        /// </summary>
        [Description("质量管理负责人Id")]
        public string? QualityAuditPersonId { get; set; }

        /// <summary>
        /// 质量管理负责人
        /// </summary>
        [ColumnAttribute(IsIgnore = true)]
        [Description("质量管理负责人")]
        public string? QualityAuditPersonName { get; set; }

        /// <summary>
        /// 质量部门审批意见
        /// </summary>
        [Description("质量部门审批意见")]
        public string? QualityView { get; set; }

        /// <summary>
        /// 质量部门审批日期
        /// </summary>
        public DateTime? QualityAuditDate { get; set; }

        /// <summary>
        /// 质量部门审核结果
        /// </summary>
        public bool IsQualityAuditSuccess { get; set; }

        /// <summary>
        /// 质量信誉考察人
        /// </summary>
        [Description("质量信誉考察人")]
        public string? QualityCreditPersonId { get; set; }

        /// <summary>
        /// 质量信誉考察人
        /// </summary>
        [ColumnAttribute(IsIgnore = true)]
        [Description("质量信誉考察人")]
        public string? QualityCreditPersonName { get; set; }

        /// <summary>
        /// 质量信誉考察意见
        /// </summary>
        [Description("质量信誉考察意见")]
        public string? QualityCreditView { get; set; }

        /// <summary>
        /// 质量信誉考察日期
        /// </summary>
        public DateTime? QualityCreditDate { get; set; }

        /// <summary>
        /// 质量信誉考察结果
        /// </summary>
        public bool IsQualityCreditAuditSuccess { get; set; }

        /// <summary>
        /// 主管部门负责人Id
        /// </summary>
        [Description("主管部门负责人Id")]
        public string? ManagerPersonId { get; set; }

        /// <summary>
        /// 主管部门负责人
        /// </summary>
        [ColumnAttribute(IsIgnore = true)]
        [Description("主管部门负责人")]
        public string? ManagerPersonName { get; set; }

        /// <summary>
        /// 企业负责人审批意见
        /// </summary>
        [Description("企业负责人审批意见")]
        public string? ManagerView { get; set; }

        /// <summary>
        /// 企业负责人审批日期
        /// </summary>
        public DateTime? ManagerDate { get; set; }

        /// <summary>
        /// 企业负责人审批结果
        /// </summary>
        public bool IsManagerAuditSuccess { get; set; }

        /// <summary>
        /// GSP认证情况
        /// </summary>
        [Description("GSP认证情况")]
        public string GSPCertify { get; set; }

        /// <summary>
        /// 通过GSP
        /// </summary>
        [Description("通过GSP")]
        public bool IsPostGSP { get; set; }

        /// <summary>
        /// GMP认证情况
        /// </summary>
        [Description("GMP认证情况")]
        public string GMPCertify { get; set; }

        /// <summary>
        /// 通过GMP
        /// </summary>
        [Description("通过GMP")]
        public bool IsPostGMP { get; set; }

        /// <summary>
        /// 码上放心RefEntId
        /// </summary>
        [Description("码上放心RefEntId")]
        public string RefEntId { get; set; } = String.Empty;

        /// <summary>
        /// 码上放心EntId
        /// </summary>
        [Description("码上放心EntId")]
        public string EntId{ get; set; } = String.Empty;



    }
}
