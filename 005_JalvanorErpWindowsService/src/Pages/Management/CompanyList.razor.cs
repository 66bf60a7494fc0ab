/*
 * Shows and edits a tenant's company profile, which is stored as eleven code/value parameters. On
 * initialization the parameters are fetched by code for the current user's tenant and mapped onto
 * an editable form, and a separate copy keeps the last stored state. Saving writes every field
 * back by code and refreshes that copy. Cancelling replaces the edited form with a fresh copy of
 * it. Load and save failures are reported through the message service and not rethrown.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management
{
    [Route("/management/company")]
    public partial class CompanyList
    {
        [Inject]
        private ICurrentUser CurrentUser { get; set; } = null!;
        [Inject]
        private DataParamDal DataParamDal { get; set; } = null!;
        [Inject]
        private AppMessageService Message { get; set; } = null!;

        /// <summary>
        /// vCompanyForm is the instance the page edits, and OriginalForm holds the values last
        /// loaded or saved. CopyForm keeps the two as distinct instances.
        /// </summary>
        private CompanyForm vCompanyForm = new();
        private CompanyForm OriginalForm = new();

        /// <summary>
        /// These are the codes requested on load. The save dictionary and the form mapping repeat
        /// the same eleven codes, so a new field must be added in all three places.
        /// </summary>
        private static readonly string[] ParamCodes = new[]
        {
            "company_name",
            "company_credit_code",
            "company_legal_person",
            "company_manager",
            "company_quality_manager",
            "company_phone",
            "company_address",
            "company_license_no",
            "company_operation_mode",
            "company_business_scope",
            "company_remark"
        };

        protected override async Task OnInitializedAsync()
        {
            // Data is loaded before the OnInit hook runs, so an override sees the populated form.
            await BindingDataSource();
            await OnInit();
        }

        protected async Task BindingDataSource()
        {
            try
            {
                // The data-access call runs on a thread-pool thread, so the synchronous query does
                // not block the component while it waits.
                List<DataParamEntity> paramList = await Task.Run(() =>
                    DataParamDal.GetDataParamsByCodes(CurrentUser.TenantId, ParamCodes));

                // A code with no stored row, or a row with a null value, yields an empty string.
                // If several rows share a code, the first one returned wins.
                string GetValue(string code) => paramList.FirstOrDefault(x => x.Code == code)?.Value ?? "";

                vCompanyForm = new CompanyForm
                {
                    CompanyName = GetValue("company_name"),
                    CreditCode = GetValue("company_credit_code"),
                    LegalPerson = GetValue("company_legal_person"),
                    Manager = GetValue("company_manager"),
                    QualityManager = GetValue("company_quality_manager"),
                    Phone = GetValue("company_phone"),
                    Address = GetValue("company_address"),
                    LicenseNo = GetValue("company_license_no"),
                    OperationMode = GetValue("company_operation_mode"),
                    BusinessScope = GetValue("company_business_scope"),
                    Remark = GetValue("company_remark")
                };

                // If loading throws, both forms keep their empty defaults, and Cancel then
                // restores blanks.
                CopyForm(vCompanyForm, ref OriginalForm);
            }
            catch (Exception ex)
            {
                await Message.Error($"加载企业资料失败: {ex.Message}");
            }
        }

        /// <summary>
        /// Derived pages can override this to add initialization. It runs only after the stored
        /// data has been bound.
        /// </summary>
        protected virtual Task OnInit()
        {
            return Task.CompletedTask;
        }

        protected async Task OnSaveClick()
        {
            try
            {
                var values = new Dictionary<string, string>
                {
                    { "company_name", vCompanyForm.CompanyName },
                    { "company_credit_code", vCompanyForm.CreditCode },
                    { "company_legal_person", vCompanyForm.LegalPerson },
                    { "company_manager", vCompanyForm.Manager },
                    { "company_quality_manager", vCompanyForm.QualityManager },
                    { "company_phone", vCompanyForm.Phone },
                    { "company_address", vCompanyForm.Address },
                    { "company_license_no", vCompanyForm.LicenseNo },
                    { "company_operation_mode", vCompanyForm.OperationMode },
                    { "company_business_scope", vCompanyForm.BusinessScope },
                    { "company_remark", vCompanyForm.Remark }
                };

                // The snapshot is refreshed only if the batch save returns without an exception.
                // After a failed save, Cancel still restores the last stored values.
                await Task.Run(() => DataParamDal.BatchSaveDataParams(CurrentUser.TenantId, values));
                CopyForm(vCompanyForm, ref OriginalForm);
                await Message.Success("保存成功");
            }
            catch (Exception ex)
            {
                await Message.Error($"保存企业资料失败: {ex.Message}");
            }
        }

        protected void OnCancelClick()
        {
            // This replaces vCompanyForm with a new instance, so later edits cannot change
            // OriginalForm.
            CopyForm(OriginalForm, ref vCompanyForm);
        }

        private void CopyForm(CompanyForm src, ref CompanyForm dest)
        {
            // Assigning through ref replaces the caller's field with a new object instead of
            // changing the existing one. Every field is copied, so no instance is shared between
            // the two forms.
            dest = new CompanyForm
            {
                CompanyName = src.CompanyName,
                CreditCode = src.CreditCode,
                LegalPerson = src.LegalPerson,
                Manager = src.Manager,
                QualityManager = src.QualityManager,
                Phone = src.Phone,
                Address = src.Address,
                LicenseNo = src.LicenseNo,
                OperationMode = src.OperationMode,
                BusinessScope = src.BusinessScope,
                Remark = src.Remark
            };
        }

        private class CompanyForm
        {
            public string CompanyName { get; set; } = "";
            public string CreditCode { get; set; } = "";
            public string LegalPerson { get; set; } = "";
            public string Manager { get; set; } = "";
            public string QualityManager { get; set; } = "";
            public string Phone { get; set; } = "";
            public string Address { get; set; } = "";
            public string LicenseNo { get; set; } = "";
            public string OperationMode { get; set; } = "";
            public string BusinessScope { get; set; } = "";
            public string Remark { get; set; } = "";
        }
    }
}
