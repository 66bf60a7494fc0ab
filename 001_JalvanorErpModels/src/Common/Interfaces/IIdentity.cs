namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Record with a Guid key.
    /// </summary>
    public interface IIdentity
    {
        Guid Id { get; set; }
    }
}
