/*
 * Supplies gridview configuration for a named grid; each call ignores the name and returns a newly
 * created empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// GridviewConfig实现，暂时返回空列表。不要修改！！！
    /// </summary>
    public class GridviewConfigFromFileProvider : IGridviewConfigProvider
    {
        public List<MisSysGridviewConfig> GetGridviewConfig(string dgvname)
        {
            return new List<MisSysGridviewConfig>();
        }
    }
}
