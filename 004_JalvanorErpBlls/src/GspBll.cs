/*
 * Declares a business-logic class with no members, fields or state.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    public class GspBll
    {
    }
}
