/*
 * Create request whose overridden Model is a GspDressupbucketDto; FreeSql table structure sync is
 * disabled for it.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    [Table(DisableSyncStructure = true)]
    public class CreateGspDressupbucketParam : BaseParam<GspDressupbucketDto>
    {
        public override GspDressupbucketDto Model { get; set; }
    }
}
