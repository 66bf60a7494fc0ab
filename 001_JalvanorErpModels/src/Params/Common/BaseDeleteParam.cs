namespace Jalvanor.Erp.Models.Params.Common;
/// <summary>
/// 删除请求参数通用基类
/// </summary>
public class BaseDeleteParam : BaseParam
{
	/// <summary>
	/// 删除的Id
	/// </summary>
	public Guid Id { get; set; } = Guid.NewGuid();
}
