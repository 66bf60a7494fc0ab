namespace Jalvanor.Erp.Models.Common.Enums
{
    /// <summary>
    /// 排序方向
    /// </summary>
    public enum SortOrder
    {
        /// <summary>不排序</summary>
        None = 0,
        /// <summary>未设置（同 None）</summary>
        Unset = None,
        /// <summary>升序</summary>
        Asc = 1,
        /// <summary>降序</summary>
        Desc = 2
    }
}
