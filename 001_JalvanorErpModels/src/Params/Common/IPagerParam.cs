namespace Jalvanor.Erp.Models.Params.Common;

/// <summary>
/// Request that carries paging and sort state.
/// </summary>
public interface IPagerParam
{
	PagerInfo PagerInfo { get; set; }
}
