/*
 * Create request whose overridden Model is an SYbdirectoryversionDto; FreeSql table structure sync
 * is disabled for this type.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateSYbdirectoryversionParam : BaseParam<SYbdirectoryversionDto>
    {
        public override SYbdirectoryversionDto Model { get; set; }
    }
}
