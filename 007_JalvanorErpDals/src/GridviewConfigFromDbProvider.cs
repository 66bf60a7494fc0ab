/*
 * Implements the gridview configuration provider by returning an empty list for any grid name,
 * without reading any store.
 */
using FreeSql;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Serilog;
using System.Collections.Generic;
using System.Data.Common;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// 满足兼容，暂时返回空列表。不要修改！！！
    /// </summary>
    public class GridviewConfigFromDbProvider : IGridviewConfigProvider
    {
        public List<MisSysGridviewConfig> GetGridviewConfig(string dgvname)
        {
            // Each call builds a new list, so a caller that adds to it changes nothing for later
            // calls.
            return new List<MisSysGridviewConfig>();
        }

    }
}
