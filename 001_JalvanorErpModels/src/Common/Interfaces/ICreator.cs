namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Creator and last-modifier fields that shared code fills on new records and updates.
    /// </summary>
    public interface ICreator
    {
        string CreatorId { get; set; }
        string CreatorName { get; set; }
        DateTime CreationTime { get; set; }
        string LastModifierId { get; set; }
    }
}
