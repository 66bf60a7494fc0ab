using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// The signed-in user of the current request or circuit.
    /// </summary>
    public interface ICurrentUser
    {
        bool IsAuthenticated { get; }
        Guid? Id { get; }
        string LoginName { get; }
        string UserName { get; }
        string UserCode { get; }
        string TenantId { get; }
        bool IsSystemUser { get; }
        bool IsManagement { get; }
        bool IsSaler { get; }
        /// <summary>
        /// Medical-insurance sign-in number of the user's session.
        /// </summary>
        string SignNo { get; set; }
        UserAccountDto? Snapshot { get; }
        bool HasPermission(string permissionCode);
        AuditContext ToAuditContext();
    }
}
