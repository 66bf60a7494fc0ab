/*
 * Adds no members, so user queries use only the fields of BaseGetParam.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class GetUserParam:BaseGetParam
    {
    }
}
