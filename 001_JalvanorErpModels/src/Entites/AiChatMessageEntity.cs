/*
 * Declares the FreeSql mapping of one AI chat message row to the qwx_ai_chat_message table, linked
 * to a session through SessionId and scoped to a tenant through ITenant.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Models.Entites;

[Table(Name = "qwx_ai_chat_message")]
public class AiChatMessageEntity : ITenant
{
	/// <summary>
	/// Each new instance gets a fresh Guid key, so an insert need not assign one.
	/// </summary>
	[Column(IsPrimary = true)]
	public Guid Id { get; set; } = Guid.NewGuid();

	[Column(IsNullable = true)]
	public string TenantId { get; set; } = "";

	[Column(IsNullable = true)]
	public Guid SessionId { get; set; }

	[Column(IsNullable = true)]
	public string Role { get; set; } = "";

	/// <summary>
	/// StringLength -1 makes FreeSql use an unbounded text column, so long message bodies fit.
	/// </summary>
	[Column(IsNullable = true, StringLength = -1)]
	public string Content { get; set; } = "";

	[Column(IsNullable = true, StringLength = -1)]
	public string? ThinkContent { get; set; }

	[Column(IsNullable = true)]
	public DateTime CreationTime { get; set; } = DateTime.Now;

	[Column(IsNullable = true, StringLength = -1)]
	public string? LinksJson { get; set; }

	[Column(IsNullable = true, StringLength = -1)]
	public string? ActionsJson { get; set; }

	[Column(IsNullable = true)]
	public int SortOrder { get; set; }
}
