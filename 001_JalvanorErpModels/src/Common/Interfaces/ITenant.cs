namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Record or request that belongs to one tenant; the DALs filter and stamp TenantId through it.
    /// </summary>
    public interface ITenant
    {
        string TenantId { get; set; }
    }
}
