/*
 * Request type with no members of its own; it carries only what BaseParam defines.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class CreateMemberCodeParam : BaseParam
    {
    }
}
