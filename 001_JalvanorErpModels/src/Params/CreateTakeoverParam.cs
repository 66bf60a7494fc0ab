/*
 * Create request that wraps one TakeoverInfoDto; FreeSql table structure sync is disabled for it.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateTakeoverParam : BaseParam
    {
        public TakeoverInfoDto Info { get; set; }
    }
}
