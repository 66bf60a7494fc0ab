namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// The common columns of every entity and DTO: key, tenant, creator, modifier, sync state and
    /// deleted flag.
    /// </summary>
    public interface IBaseEntity : IIdentity, ITenant, ICreator, ISoftDelete
    {
        DateTime? LastModificationTime { get; set; }
        string DataSyncStatus { get; set; }
    }
}
