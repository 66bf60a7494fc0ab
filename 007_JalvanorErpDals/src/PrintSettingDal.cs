/*
 * Reads print template settings and marks one template per module as the default, scoping every
 * query to rows whose TenantId is either the text of Guid.Empty, shared by all tenants, or the
 * current user's tenant. The list and default lookups take the module name from the parameter's
 * Keyword and throw when it is blank. GetAllModulePrintSettings instead treats Keyword as an
 * optional substring filter over module and template names. Results are paged through UsePage,
 * whose total count is copied into the returned PageList.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public class PrintSettingDal : BaseCommonDal<PrintTemplateSettingEntity>
    {
        /// <summary>
        /// Supplies the TenantId used in every query's tenant filter.
        /// </summary>
        private readonly ICurrentUser CurrentUser;

        public PrintSettingDal(ICurrentUser currentUser) 
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }
        public PageList<PrintTemplateSettingDto> GetPrintSettingList(BaseGetParam input)
        {
            long totalCount = 0;
            // Keyword is matched exactly against ModuleName, so it must be present.
            if(string.IsNullOrWhiteSpace(input.Keyword)) throw new Exception("ModuleName不能为空");

            return new PageList<PrintTemplateSettingDto>(Orm.Select<PrintTemplateSettingEntity>()
                .Where(x => new[] { Guid.Empty.ToString(), CurrentUser.TenantId }.Contains(x.TenantId))
                .Where(x => x.IsDeleted == false)
                .Where(x => x.ModuleName == input.Keyword)
                .UsePage(input, out totalCount)
                .ToList<PrintTemplateSettingDto>(), input)
            { TotalCount = totalCount };
        }
        public PrintTemplateSettingDto GetDefaultPrintSetting(BaseGetParam input)
        {
            long totalCount = 0;
            if (string.IsNullOrWhiteSpace(input.Keyword)) throw new Exception("ModuleName不能为空");

            // The query is paged by input before one row is taken, so the page settings affect
            // which default is returned.
            return Orm.Select<PrintTemplateSettingEntity>()
                .Where(x => new[] { Guid.Empty.ToString(), CurrentUser.TenantId }.Contains(x.TenantId))
                .Where(x => x.IsDeleted == false)
                .Where(x => x.ModuleName == input.Keyword)
                .Where(x => x.IsDefault == true)
                .UsePage(input, out totalCount)
                .ToOne<PrintTemplateSettingDto>();
        }
        public void SetDefaultPrintSetting(string moduleName, Guid templateId)
        {
            if (string.IsNullOrWhiteSpace(moduleName)) throw new Exception("ModuleName不能为空");

            // Clears the default flag on every non-deleted setting of the module visible to this
            // tenant, shared rows included; this must run before the next update or it would clear
            // the new default too.
            Orm.Update<PrintTemplateSettingEntity>()
                .Set(x => x.IsDefault, false)
                .Where(x => new[] { Guid.Empty.ToString(), CurrentUser.TenantId }.Contains(x.TenantId))
                .Where(x => x.IsDeleted == false)
                .Where(x => x.ModuleName == moduleName)
                .ExecuteAffrows();

            // Sets the chosen template as default, matched by Id within the visible tenants only.
            Orm.Update<PrintTemplateSettingEntity>()
                .Set(x => x.IsDefault, true)
                .Where(x => x.Id == templateId)
                .Where(x => new[] { Guid.Empty.ToString(), CurrentUser.TenantId }.Contains(x.TenantId))
                .ExecuteAffrows();
        }

        public PageList<PrintTemplateSettingDto> GetAllModulePrintSettings(BaseGetParam input)
        {
            long totalCount = 0;

            var query = Orm.Select<PrintTemplateSettingEntity>()
                .Where(x => new[] { Guid.Empty.ToString(), CurrentUser.TenantId }.Contains(x.TenantId))
                .Where(x => x.IsDeleted == false);

            // 如果有关键字，按 ModuleName 或 TemplateName 模糊查询
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // Substring match on either column, so "Order" finds module "SalesOrder" or a
                // template named "Order A4".
                query = query.Where(x => x.ModuleName.Contains(input.Keyword) || x.TemplateName.Contains(input.Keyword));
            }

            // Sort clauses are applied in order: ModuleName first, then IsDefault descending.
            return new PageList<PrintTemplateSettingDto>(query
                .OrderBy(x => x.ModuleName)
                .OrderByDescending(x => x.IsDefault)
                .UsePage(input, out totalCount)
                .ToList<PrintTemplateSettingDto>(), input)
            { TotalCount = totalCount };
        }
    }
}
