/*
 * Create request for stock destruction; Info starts as a new StockDestroyInfoDto, so it is
 * non-null even when omitted.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateStockDestroyParam : BaseParam
    {
        public StockDestroyInfoDto Info { get; set; } = new StockDestroyInfoDto();
    }
}
