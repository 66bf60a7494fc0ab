/*
 * Adds no members, so this query uses only the filters of BaseGetOrderMainParam.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetRejectMainParam : BaseGetOrderMainParam
    {
    }
}
