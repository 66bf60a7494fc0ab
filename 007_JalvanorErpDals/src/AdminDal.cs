/*
 * Reads and updates the per-tenant system information row. GetSystemInfo maps the tenant's row to
 * a DTO. SetDbVersion writes a new database version number to that tenant's rows. Both methods
 * catch any exception and throw it again.
 */
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using System;
using System.Linq;

namespace Jalvanor.Erp.Dals
{
    public class AdminDal : BaseDal
    {
        /// <summary>
        /// 获取系统信息
        /// </summary>
        /// <returns></returns>
        public SystemInfoDto? GetSystemInfo(string tenantId) 
        {
            try
            {
                // ToOne maps the first matching row to the DTO, so the nullable return covers a
                // tenant with no row.
                var list = Orm.Select<SystemInfoEntity>()
                        .Where(it => it.TenantId == tenantId)
                       .ToOne<SystemInfoDto>();

                return  list;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 设置当前库版本号
        /// </summary>
        /// <param name="version"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public int SetDbVersion(int version, string tenantId)
        {
            try
            {
                // Every row for the tenant is updated. The return value is the number of rows
                // changed, and it is 0 when the tenant has no row.
                return Orm.Update<SystemInfoEntity>()
                    .Set(it => it.DbVersion, version)
                    .Where(it => it.TenantId == tenantId)
                    .ExecuteAffrows();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }

}
