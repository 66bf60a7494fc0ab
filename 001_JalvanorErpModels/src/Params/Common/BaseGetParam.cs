namespace Jalvanor.Erp.Models.Params.Common;

/// <summary>
/// 获取列表请求参数基类
/// </summary>
public class BaseGetParam : BaseParam, IPagerParam
{
	/// <summary>
	/// 开始日期
	/// </summary>
	public virtual DateTime? StartTime { get; set; }

	/// <summary>
	/// 结束日期
	/// </summary>
	public virtual DateTime? EndTime { get; set; }

	/// <summary>
	/// 关键字
	/// </summary>
	public virtual string Keyword { get; set; } = string.Empty;

	/// <summary>
	/// Defaults to a new PagerInfo so callers can read it without a null check; Keyword likewise
	/// defaults to empty, not null.
	/// </summary>
	public virtual PagerInfo PagerInfo { get; set; } = new PagerInfo();
}
