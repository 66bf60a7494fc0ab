/*
 * Base request parameters that carry tenant, creator and modifier audit fields through ITenant and
 * ICreator, plus a generic variant that wraps a payload object in Model.
 */
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Models.Params.Common;
public class BaseParam : ITenant, ICreator
{
	/// <summary>
	/// 租户Id
	/// </summary>
	public virtual string? TenantId { get; set; }

	/// <summary>
	/// 创建人Id
	/// </summary>
	public virtual string? CreatorId { get; set; }

	/// <summary>
	/// 创建人姓名
	/// </summary>
	public virtual string? CreatorName { get; set; }

	public virtual DateTime CreationTime { get; set; }

	public virtual string? LastModifierId { get; set; }

	public virtual DateTime? LastModificationTime { get; set; }
}


public class BaseParam<T> : BaseParam where T : class
{
	public BaseParam()
	{
	}

	/// <summary>
	/// Stores the given payload in Model, so a derived param can pass it through base(model).
	/// </summary>
	public BaseParam(T model)
	{
		Model = model; ;
	}


	public virtual T Model { get; set; } = null!;
}
