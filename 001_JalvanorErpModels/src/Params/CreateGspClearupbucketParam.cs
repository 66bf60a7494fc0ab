/*
 * Create request whose overridden Model is a GspClearupbucketDto; FreeSql table structure sync is
 * disabled for it.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateGspClearupbucketParam : BaseParam<GspClearupbucketDto>
    {
        public override GspClearupbucketDto Model { get; set; }
    }
}
