namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Marks an order that names a supplier.
    /// </summary>
    public interface ISupplierDetail
    {
    }
}
