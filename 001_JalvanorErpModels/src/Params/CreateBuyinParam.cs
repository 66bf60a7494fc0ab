/*
 * Create request for a buy-in order that wraps one BuyinInfoDto; AuditBuyinParam extends it.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateBuyinParam : BaseParam
    {
        public BuyinInfoDto Info { get; set; }
    }
}
