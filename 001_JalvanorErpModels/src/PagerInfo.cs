/*
 * Paging and sort settings: new instances request page 1 with size 999999, and the shared static
 * DefaultListPageSize of 20 does not feed PageSize.
 */
using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models
{
    public class PagerInfo : IPagerInfo
    {
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 999999;        
        public long TotalCount { get; set; }        
        public string SortFieldName { get; set; }        
        public SortOrder SortOrder { get; set; }
        /// <summary>
        /// 默认单页大小
        /// </summary>
        public static int DefaultListPageSize { get; set; } = 20;
    }
}
