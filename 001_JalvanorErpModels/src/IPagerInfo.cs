using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models
{
    /// <summary>
    /// Paging and sort state that is passed in and filled back. TotalCount is long so very large
    /// row counts fit.
    /// </summary>
    public interface IPagerInfo
    {
        int PageIndex { get; set; }
        int PageSize { get; set; }
        long TotalCount { get; set; }
        /// <summary>
        /// get the sort fields
        /// </summary>
        string SortFieldName { get; set; }
        /// <summary>
        /// sort by ascending or descending 
        /// </summary>
        SortOrder SortOrder { get; set; }
    }
}
