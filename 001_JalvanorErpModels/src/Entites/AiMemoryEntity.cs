/*
 * Maps one stored AI memory item to qwx_ai_memory via FreeSql: tenant-scoped content with a type,
 * a double importance, an optional source session, access and creation times, and an IsDeleted
 * flag.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Models.Entites;

[Table(Name = "qwx_ai_memory")]
public class AiMemoryEntity : ITenant
{
	[Column(IsPrimary = true)]
	public Guid Id { get; set; } = Guid.NewGuid();

	[Column(IsNullable = true)]
	public string TenantId { get; set; } = "";

	/// <summary>
	/// A new row gets the business_context type unless the caller sets another one.
	/// </summary>
	[Column(IsNullable = true)]
	public string MemoryType { get; set; } = "business_context";

	[Column(IsNullable = true, StringLength = -1)]
	public string Content { get; set; } = "";

	[Column(IsNullable = true)]
	public Guid? SourceSessionId { get; set; }

	/// <summary>
	/// Starts at 0.5 when the caller gives no importance.
	/// </summary>
	[Column(IsNullable = true)]
	public double Importance { get; set; } = 0.5;

	[Column(IsNullable = true)]
	public DateTime LastAccessTime { get; set; } = DateTime.Now;

	[Column(IsNullable = true)]
	public DateTime CreationTime { get; set; } = DateTime.Now;

	[Column(IsNullable = true)]
	public string? CreatorId { get; set; } = "";

	[Column(IsNullable = true)]
	public bool IsDeleted { get; set; }
}
