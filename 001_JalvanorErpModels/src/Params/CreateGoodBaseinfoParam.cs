/*
 * Create request whose overridden Model holds the GoodsBaseinfoDto; FreeSql structure sync is off
 * for this type.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateGoodBaseinfoParam : BaseParam<GoodsBaseinfoDto>
    {
        public override GoodsBaseinfoDto Model { get; set; }
    }
}
