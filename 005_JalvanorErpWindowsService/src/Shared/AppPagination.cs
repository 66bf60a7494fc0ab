/*
 * Paging state with a 1-based PageIndex, a default page size of 10, and a Total count.
 */
namespace Jalvanor.Erp.Windows.Service.Shared;

public class AppPagination
{
    /// <summary>
    /// 当前页码（与 PageIndex 同值，1 起始）
    /// </summary>
    public int Page
    {
        // Page is an alias: reading or writing it reads or writes PageIndex.
        get => PageIndex;
        set => PageIndex = value;
    }

    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 10;
    public int Total { get; set; }
}
