using Jalvanor.Erp.Models.Entites;
using System.Collections.Generic;

namespace Jalvanor.Erp.Dals
{
    /// <summary>
    /// A source of grid column layouts (code, database, file or host), looked up by grid name.
    /// </summary>
    public interface IGridviewConfigProvider
    {
        List<MisSysGridviewConfig> GetGridviewConfig(string dgvname);
    }
}
