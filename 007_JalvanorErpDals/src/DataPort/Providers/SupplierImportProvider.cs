/*
 * Supplies the supplier-specific pieces of an import: target type and names, permission codes, the
 * field list offered for column mapping, and how the business key is matched and checked. Rows are
 * matched on SupplierCode alone, so an imported row's code builds a filter that finds any existing
 * supplier with that code. A row with a blank code is reported as having no key.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Jalvanor.Erp.Dals.Repository;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals.DataPort.Providers
{
    /// <summary>
    /// Import provider for supplier records (供货商资料); SupplierCode is the business key. The fields are those the
    /// supplier edit page keeps; a new row starts 未审核, as a supplier added on the page does.
    /// </summary>
    public class SupplierImportProvider : DataImportProviderBase<SupplierEntity>
    {
        /// <summary>
        /// Passes the supplier repository on to the base class; this class does no data access of
        /// its own.
        /// </summary>
        public SupplierImportProvider(IRepositoryBase<SupplierEntity> repo) : base(repo) { }

        /// <summary>
        /// The key this provider is registered under.
        /// </summary>
        public override string TargetType => ImportTargetType.Supplier;
        public override string DisplayName => "供货商资料";

        // 基础资料类：写整模块权限
        public override string ImportPermissionCode => "DataImportSupplier";
        /// <summary>
        /// Checked for export; import and export are permitted separately.
        /// </summary>
        public override string ExportPermissionCode => "DataExportSupplier";

        /// <summary>
        /// The code is copied into a local so the expression captures only that string, not the
        /// entity. The filter matches rows whose SupplierCode equals it.
        /// </summary>
        protected override Expression<Func<SupplierEntity, bool>> BuildBusinessKeyFilter(SupplierEntity c)
        {
            var code = c.SupplierCode;
            return x => x.SupplierCode == code;
        }

        /// <summary>
        /// Null, empty and whitespace-only codes all count as missing, for example a cell that
        /// holds only spaces.
        /// </summary>
        protected override bool IsBusinessKeyEmpty(SupplierEntity c) => string.IsNullOrWhiteSpace(c.SupplierCode);

        /// <summary>
        /// FieldName is the target a mapped column binds to, and Aliases are other header texts
        /// accepted for the same field. Only code and name are required, and the code is the sole
        /// business key. Every field is text except the drug trade license and GSP validity dates,
        /// which are DateTime?, so TaxRate and RegisteredCapital are also taken as text.
        /// </summary>
        public override List<ImportFieldMeta> GetFieldMetadata()
        {
            return new List<ImportFieldMeta>
            {
                new ImportFieldMeta { FieldName = "SupplierCode",   DisplayName = "供货商编码", IsRequired = true, IsBusinessKey = true, FieldType = typeof(string), Example = "000001", Aliases = new List<string> { "供应商编码", "编码" } },
                new ImportFieldMeta { FieldName = "SupplierName",   DisplayName = "供货商名称", IsRequired = true, FieldType = typeof(string), Example = "华东医药股份有限公司", Aliases = new List<string> { "供应商名称", "名称" } },
                new ImportFieldMeta { FieldName = "SupplierDoCode", DisplayName = "供货单位简码", FieldType = typeof(string), Aliases = new List<string> { "简码", "助记码" } },
                new ImportFieldMeta { FieldName = "SupplierType",   DisplayName = "供货商类型", FieldType = typeof(string), Example = "批发商", Description = "批发商 / 连锁总部 / 生产企业 / 非涉药供货商" },
                new ImportFieldMeta { FieldName = "BusinessLicenseNumber", DisplayName = "经营许可证号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "CocialCreditCode", DisplayName = "统一社会信用代码", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "LegalRepresentative", DisplayName = "企业法人代表", FieldType = typeof(string), Aliases = new List<string> { "法人代表" } },
                new ImportFieldMeta { FieldName = "Manager",        DisplayName = "企业负责人", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "QualityManager", DisplayName = "质量负责人", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "EconomicNature", DisplayName = "经济性质", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "RegisteredCapital", DisplayName = "注册资金", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "TaxRate",        DisplayName = "税率", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "CompanyRegisterAddress", DisplayName = "企业注册地址", FieldType = typeof(string), Aliases = new List<string> { "地址" } },
                new ImportFieldMeta { FieldName = "ContactPerson",  DisplayName = "企业联系人", FieldType = typeof(string), Aliases = new List<string> { "联系人" } },
                new ImportFieldMeta { FieldName = "ContactPersonPhone", DisplayName = "企业联系电话", FieldType = typeof(string), Aliases = new List<string> { "联系电话", "电话" } },
                new ImportFieldMeta { FieldName = "ContactSalesperson", DisplayName = "联系人(业务员)", FieldType = typeof(string), Aliases = new List<string> { "业务员" } },
                new ImportFieldMeta { FieldName = "SalespersonContactMethod", DisplayName = "业务员联系方式", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "SalespersonIdCard", DisplayName = "业务员身份证号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "BankName",       DisplayName = "开户行", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "AccountHolder",  DisplayName = "开户人", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "BankAccount",    DisplayName = "银行账号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "BusinessScope",  DisplayName = "经营范围", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "DrugTradeLicenseCode", DisplayName = "药品经营许可证编号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "DrugTradeLicenseValidity", DisplayName = "药品经营许可证有效期至", FieldType = typeof(DateTime?), Example = "2030-12-31" },
                new ImportFieldMeta { FieldName = "GspLicenseCode", DisplayName = "GSP证书编号", FieldType = typeof(string) },
                new ImportFieldMeta { FieldName = "GspLicenseValidity", DisplayName = "GSP证书有效期至", FieldType = typeof(DateTime?) },
                new ImportFieldMeta { FieldName = "Remark",         DisplayName = "备注", FieldType = typeof(string) },
            };
        }
    }
}
