/*
 * Another gridview configuration provider whose lookup returns a new, empty list whatever grid
 * name is passed in.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Serilog;
using System.Collections.Generic;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// GridviewConfig实现，暂时返回空列表。不要修改！！！
    /// </summary>
    public class GridviewConfigFromHostProvider : IGridviewConfigProvider
    {
        public List<MisSysGridviewConfig> GetGridviewConfig(string dgvname)
        {
            return new List<MisSysGridviewConfig>();
        }
    }
}
