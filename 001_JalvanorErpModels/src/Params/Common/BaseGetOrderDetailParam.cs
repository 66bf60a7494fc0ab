using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Params.Common;

/// <summary>
/// 获取明细查询请求参数基类
/// </summary>
public class BaseGetOrderDetailParam : BaseGetParam
{
	/// <summary>
	/// 商品货号
	/// </summary>
	public virtual string? GoodCode { get; set; }

	/// <summary>
	/// 批号
	/// </summary>
	public virtual string? BatchNo { get; set; }

	/// <summary>
	/// 单据单号
	/// </summary>
	public virtual string? OrderNo { get; set; }

	/// <summary>
	/// 供应商id
	/// </summary>
	public virtual string? SupplierId { get; set; }

	/// <summary>
	/// 查询拆零状态
	/// </summary>
	public virtual QueryChailingStatus ChailingStatus { get; set; }

	/// <summary>
	/// 审核状态
	/// </summary>
	public virtual AuditStatus AuditStatus { get; set; } = AuditStatus.All;
}
