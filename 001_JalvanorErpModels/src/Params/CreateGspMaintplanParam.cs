/*
 * Create request whose overridden Model is a GspMaintplanDto; FreeSql table structure sync is
 * disabled for it.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateGspMaintplanParam : BaseParam<GspMaintplanDto>
    {
        public override GspMaintplanDto Model { get; set; }
    }
}
