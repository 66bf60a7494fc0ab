namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Order header that gets a new key, order number and order time when created.
    /// </summary>
    public interface IOrderMainEntity : IIdentity
    {
        string OrderNo { get; set; }
        DateTime OrderTime { get; set; }
    }
}
