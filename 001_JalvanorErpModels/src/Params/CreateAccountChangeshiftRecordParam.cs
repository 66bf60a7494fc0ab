/*
 * Create request whose Model is redeclared as AccountChangeshiftRecordDto by override; FreeSql
 * structure sync is disabled.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateAccountChangeshiftRecordParam : BaseParam<AccountChangeshiftRecordDto>
    {
        public override AccountChangeshiftRecordDto Model { get; set; }
    }
}
