namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// List item that PageList numbers across pages.
    /// </summary>
    public interface IAbsoluteRowNumberModel
    {
        int RowNumber { get; set; }
    }
}
