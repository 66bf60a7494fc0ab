using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

[Route("/management/yb/download-all")]
public partial class YbDownloadAllPage : ComponentBase
{
  /// <summary>
  /// Loading and Downloading are kept as separate flags so fetch and bulk download report progress
  /// independently.
  /// </summary>
  private bool Loading = false;
  private bool Downloading = false;
  /// <summary>
  /// A null start or end date means the staff member has not picked that bound yet.
  /// </summary>
  private DateTime? vStartDate;
  private DateTime? vEndDate;
  private DateTime? vUpdateTime;
}
