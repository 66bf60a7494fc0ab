using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// Adds no members and uses BaseGetParam as is.
    /// </summary>
    public class StoreParam : BaseGetParam
    {
    }
}
