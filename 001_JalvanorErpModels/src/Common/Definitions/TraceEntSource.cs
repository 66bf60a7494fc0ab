/*
 * A default-initialized TraceEntSource is None, since None holds 0.
 */
namespace Jalvanor.Erp.Models.Common.Definitions
{
    /// <summary>
    /// 追溯企业来源
    /// </summary>
    public enum TraceEntSource
    {
        None = 0,
        Store = 1,
        Supplier = 2
    }
}
