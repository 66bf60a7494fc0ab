/*
 * Builds each grid's column settings by merging defaults read from code-first attributes with
 * stored rows for one grid name and tenant. Reads let stored rows replace defaults with the same
 * TplId. Saves replace the tenant's stored rows wholesale, and resets delete them.
 */
using Jalvanor.Erp.Models.Params;
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    public class GridviewConfigDal
    {
        protected static IFreeSql Orm => OrmDb.Instance.Fsql;

        /// <summary>
        /// 获取表格初始化配置
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public List<MisSysGridviewConfig> GetGridviewConfig(GetGridviewConfigParam input)
        {
            var baseConfigs =
                ((IGridviewConfigProvider)new GridviewConfigFromCodeProvider()).GetGridviewConfig(input.DgvName); //从codeFirst 的特性取配置配置

            var configs = Orm.Select<CustomMisSysGridviewConfig>().Where(it => it.DgvName == input.DgvName && it.TenantId == input.TenantId)
                .OrderByDescending(it => it.ColumnVisible).OrderBy(it => it.ColumnIndex).ToList<MisSysGridviewConfig>();



            if (configs != null && configs.Count > 0)
            {
                // Stored rows win: defaults whose TplId matches a stored row are dropped, and
                // stored rows go after the remaining defaults. For example, defaults A,B,C with
                // stored B give A,C,B.
                baseConfigs.RemoveAll(it => configs.Find(x => x.TplId == it.TplId) != null);
                baseConfigs.AddRange(configs);
            }
            return baseConfigs;
        }

        /// <summary>
        /// 更新Gridview配置
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public bool UpdateGridviewConfig(UpdateGridviewConfigParam input)
        {
            IGridviewConfigProvider provider = new GridviewConfigFromCodeProvider();
            var baseConfigs = provider.GetGridviewConfig(input.DgvName);
            // Clears all of this grid's stored rows for the tenant first, so the insert below
            // becomes the complete set.
            Orm.Delete<CustomMisSysGridviewConfig>().Where(it => it.DgvName == input.DgvName && it.TenantId == input.TenantId).ExecuteAffrows();
            if (input.Configs != null && input.Configs.Count > 0)
            {
                // Entries that Contains finds among the defaults are not stored, and this edits
                // the caller's list in place.
                input.Configs.RemoveAll(it => baseConfigs.Contains(it));

                Orm.Insert<CustomMisSysGridviewConfig>(input.Configs).ExecuteAffrows();
            }
            // Returns true whatever the affected row counts are.
            return true;
        }

        /// <summary>
        /// 重置gridview
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public List<MisSysGridviewConfig> ResetGridviewConfig(UpdateGridviewConfigParam input)
        {
            var baseConfigs =
               ((IGridviewConfigProvider)new GridviewConfigFromCodeProvider()).GetGridviewConfig(input.DgvName); //从codeFirst 的特性取配置配置
            // After this delete, GetGridviewConfig yields only the code defaults returned here.
            Orm.Delete<CustomMisSysGridviewConfig>().Where(it => it.DgvName == input.DgvName && it.TenantId == input.TenantId).ExecuteAffrows();
            return baseConfigs;
        }
    }
}
