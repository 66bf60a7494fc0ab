/*
 * Declares an empty public class with no fields or methods.
 */
using Jalvanor.Erp.Dals;

namespace Jalvanor.Erp.Blls
{
    public class GoodsBatchRecordSubtotalBll
    {
    }
}
