namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// Marks an order that carries audit fields (auditor, time, remark, status).
    /// </summary>
    public interface IOrderAuditLog
    {
    }
}
