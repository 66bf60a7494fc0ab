using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Models.Params.Common;

/// <summary>
/// 审核请求参数基类
/// </summary>
[Table(DisableSyncStructure = true)]
public class BaseAuditParam<TEntity> : BaseParam where TEntity : IOrderAuditLog
{
	/// <summary>
	/// 单据
	/// </summary>
	public virtual TEntity Order { get; set; } = default!;

	/// <summary>
	/// 审核状态
	/// </summary>
	public virtual AuditStatus AuditStatus { get; set; }
}
