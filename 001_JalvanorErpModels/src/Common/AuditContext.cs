/*
 * Immutable holder for the acting user's id and name plus tenant id, fixed by the constructor.
 */
namespace Jalvanor.Erp.Models.Common
{
    public class AuditContext
    {
        /// <summary>
        /// Arguments are not validated; null values are stored as given.
        /// </summary>
        public AuditContext(string userId, string userName, string tenantId)
        {
            UserId = userId;
            UserName = userName;
            TenantId = tenantId;
        }

        public string UserId { get; }
        public string UserName { get; }
        public string TenantId { get; }
    }
}
