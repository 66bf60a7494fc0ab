namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Marks a record that carries a UI selection flag.
    /// </summary>
    public interface IChecked
    {
    }
}
