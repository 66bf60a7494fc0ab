/*
 * Wraps one page of query results together with the page index and page size. Both constructors
 * copy the items into Values. When paging info is supplied and every item implements
 * IAbsoluteRowNumberModel, each item gets stamped with its row number across all pages. TotalCount
 * is never set by a constructor, so the caller must assign it after construction.
 */
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Params.Common;
using System.Collections.Generic;
using System.Linq;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 分页返回结果
    /// </summary>
    public class PageList<T> 
    {
        /// <summary>
        /// 数据列表
        /// </summary>
        public List<T> Values { get; set; } = new List<T>();

        /// <summary>
        /// 总笔数
        /// </summary>
        public long TotalCount { get; set; } = 0;

        /// <summary>
        /// 页码
        /// </summary>
        public int PageIndex { get; set; } = 0;

        /// <summary>
        /// 页大小
        /// </summary>
        public int PageSize { get; set; } = 0;

        public PageList() { }

        /// <summary>
        /// The items sequence is walked three times, by AddRange, by All and by the loop, so a
        /// deferred query runs once for each pass.
        /// </summary>
        public PageList(IEnumerable<T> items, IPagerParam pager = null)
        {
            if (items != null)
            {
                Values.AddRange(items);
                //设置序号
                if (pager?.PagerInfo != null)
                {
                    // If even one item lacks IAbsoluteRowNumberModel, no item is numbered and
                    // PageIndex and PageSize stay 0. An empty sequence passes All, so the page
                    // fields are still set.
                    if (items.All(it => it is IAbsoluteRowNumberModel))
                    {
                        var num = 0;
                        foreach (var item in items)
                        {
                            var model = (IAbsoluteRowNumberModel)item;
                            num += 1;
                            // The formula treats PageIndex as starting at 1. For page 3 of size
                            // 20, the first item gets (3-1)*20+1 = 41 and the twentieth gets 60. A
                            // PageIndex of 0 would give negative numbers.
                            model.RowNumber = (pager.PagerInfo.PageIndex - 1) * pager.PagerInfo.PageSize + num;
                        }
                        PageIndex = pager.PagerInfo.PageIndex;
                        PageSize = pager.PagerInfo.PageSize;
                    }
                }
            }
        }

        /// <summary>
        /// This overload takes PagerInfo directly instead of reading it from an IPagerParam. The
        /// items are copied even when pager is null, and the numbering rule is the same as above.
        /// </summary>
        public PageList(IEnumerable<T> items, PagerInfo pager)
        {
            if (items != null)
            {
                Values.AddRange(items);
            }
            if (items != null && pager != null)
            {

                if (items.All(it => it is IAbsoluteRowNumberModel))
                {
                    var num = 0;
                    foreach (var item in items)
                    {
                        var model = (IAbsoluteRowNumberModel)item;
                        num += 1;
                        model.RowNumber = (pager.PageIndex - 1) * pager.PageSize + num;
                    }
                    PageIndex = pager.PageIndex;
                    PageSize = pager.PageSize;
                }
            }
        }
    }
}
