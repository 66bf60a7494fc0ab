using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Params.Common;

/// <summary>
/// 查询主单请求参数基类
/// </summary>
public class BaseGetOrderMainParam : BaseGetParam
{
	/// <summary>
	/// 单证编号
	/// </summary>
	public virtual string? OrderNo { get; set; }

	/// <summary>
	/// 供应商id
	/// </summary>
	public virtual string? SupplierId { get; set; }

	/// <summary>
	/// 审核状态
	/// </summary>
	public AuditStatus AuditStatus { get; set; } = AuditStatus.All;
}
