/*
 * Query type with no members beyond those BaseGetParam defines.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetMemberBalabceRecordParam : BaseGetParam
    {
    }
}
