namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Marks a POS line that carries a copy of the goods master data.
    /// </summary>
    public interface IGoodBasePos
    {
    }
}
