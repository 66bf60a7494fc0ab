namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Record that is flagged as deleted instead of being removed.
    /// </summary>
    public interface ISoftDelete
    {
        bool IsDeleted { get; set; }
    }
}
