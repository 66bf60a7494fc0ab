/*
 * Meets the splitter contract without splitting anything: every call completes at once with a new,
 * empty list of order numbers.
 */
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Dals.Repository.Trade
{
    /// <summary>
    /// 什么都不做的 splitter，返回空 orderNo 集合。
    /// </summary>
    public class NoopInventoryResultSplitter : IInventoryResultSplitter
    {
        public Task<List<string>> SplitIntoPyYkAsync(System.Guid inventoryId, BaseParam input)
        {
            return Task.FromResult(new List<string>());
        }
    }
}
