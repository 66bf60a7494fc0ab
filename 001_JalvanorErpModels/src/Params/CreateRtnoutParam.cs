/*
 * Create request that wraps one RtnoutInfoDto; FreeSql table structure sync is disabled for it.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateRtnoutParam : BaseParam
    {
        public RtnoutInfoDto Info { get; set; }
    }
}
