/*
 * Manages the per-goods medical-insurance row of the current tenant: a paged list as DTOs, a
 * lookup by goods code, and an upsert. Save first writes the insurance row. It then copies nine of
 * its insurance fields onto the goods record with the same tenant and code, so both tables hold
 * the same values after a save.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using FreeSql;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 医保产品（独立表 goods_baseinfo_yibao）Dal
    /// 业务约定：1 goodCode 1 行（唯一键 TenantId+GoodCode）
    /// </summary>
    public class GoodsBaseinfoYibaoDal : BaseCommonDal<GoodsBaseinfoYibaoEntity, GoodsBaseinfoYibaoDto>
    {
        private readonly ICurrentUser CurrentUser;

        public GoodsBaseinfoYibaoDal(ICurrentUser currentUser)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }

        /// <summary>
        /// 医保产品列表
        /// </summary>
        public PageList<GoodsBaseinfoYibaoDto> GetList(BaseGetParam input)
        {
            // Tenant filtering in this method comes from UseTenant with the input, not from
            // CurrentUser. UsePage returns the page and passes back a row count through
            // totalCount, which is set on the result.
            var query = Orm.Select<GoodsBaseinfoYibaoEntity>().UseTenant(input);
            var list = query.UsePage(input, out long totalCount);

            return new PageList<GoodsBaseinfoYibaoDto>(list.ToList<GoodsBaseinfoYibaoDto>(), input) { TotalCount = totalCount };
        }

        /// <summary>
        /// 按 goodCode 查询
        /// </summary>
        public GoodsBaseinfoYibaoEntity GetByGoodCode(string goodCode)
        {
            // A null or empty code returns null without touching the database, and First gives
            // null when nothing matches.
            if (string.IsNullOrEmpty(goodCode)) return null;
            return Orm.Select<GoodsBaseinfoYibaoEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.GoodCode == goodCode)
                .First();
        }

        /// <summary>
        /// 按 goodCode 查本地库，有则 UPDATE 无则 INSERT（1 goodCode 1 行）
        /// </summary>
        public void Save(GoodsBaseinfoYibaoEntity entity)
        {
            // The caller's tenant is replaced by the current user's before the lookup, so rows are
            // matched and written only within that tenant. Unlike GoodsBaseinfoYaojianDal.Save, no
            // sync time is stamped. entity must not be null.
            entity.TenantId = CurrentUser.TenantId;

            var existingEntity = Orm.Select<GoodsBaseinfoYibaoEntity>()
                .Where(x => x.TenantId == CurrentUser.TenantId && x.GoodCode == entity.GoodCode)
                .First();

            // When the row exists, its Id and creation audit values are carried onto the entity,
            // so the update addresses that row and leaves the creation data as stored.
            if (existingEntity != null)
            {
                entity.Id = existingEntity.Id;
                entity.CreationTime = existingEntity.CreationTime;
                entity.CreatorId = existingEntity.CreatorId;
                entity.CreatorName = existingEntity.CreatorName;

                // CreatorName is not in the ignore list, but it holds the copied value, so it is
                // written back unchanged.
                Orm.Update<GoodsBaseinfoYibaoEntity>()
                    .SetSource(entity)
                    .IgnoreColumns(x => new { x.CreationTime, x.CreatorId, x.TenantId })
                    .ExecuteAffrows();
            }
            else
            {
                // The new row is inserted with the caller's fields plus the tenant stamped above.
                // The goods update that follows runs after either branch, and if no goods row
                // matches, it changes nothing and raises no error.
                Orm.Insert<GoodsBaseinfoYibaoEntity>(entity).ExecuteAffrows();
            }

            // The goods record keeps the same insurance fields as the row just saved: the POS and
            // the insurance report read them there.
            Orm.Update<GoodsBaseinfoEntity>()
                .Set(x => x.MedicalInsuranceCode, entity.MedicalInsuranceCode)
                .Set(x => x.ProjectCode, entity.ProjectCode)
                .Set(x => x.MedicalInsuranceName, entity.MedicalInsuranceName)
                .Set(x => x.MedicalInsuranceFactory, entity.MedicalInsuranceFactory)
                .Set(x => x.MedicalInsurancePrescriptionCategory, entity.MedicalInsurancePrescriptionCategory)
                .Set(x => x.MedicalInsuranceDrugCategory, entity.MedicalInsuranceDrugCategory)
                .Set(x => x.IsMedicalInsuranceMapped, entity.IsMedicalInsuranceMapped)
                .Set(x => x.IsFourCategoryDrug, entity.IsFourCategoryDrug)
                .Set(x => x.IsRestrictedDrug, entity.IsRestrictedDrug)
                .Where(x => x.TenantId == CurrentUser.TenantId && x.GoodCode == entity.GoodCode)
                .ExecuteAffrows();
        }
    }
}
