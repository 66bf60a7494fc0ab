namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// The tenant the current operation runs for.
    /// </summary>
    public interface ICurrentTenant
    {
        string Id { get; }
    }
}
