/*
 * Routed Blazor page state: one boolean loading flag per section, plus a detail-view flag and a
 * row field, all starting at their defaults (false or null).
 */
using AntDesign;
using AntDesign.TableModels;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary;

[Route("/management/yb/settlement-center")]
public partial class YbSettlementCenterPage : ComponentBase
{
    // === 1. 对账 ===
    private bool ReconLoading;
    private bool ReconDetailView;
    /// <summary>
    /// Starts null until assigned.
    /// </summary>
    private ReconRowVm DetailViewRow;
    private bool PendingLoading;
    private bool CheckLoading;
    private bool CompletedLoading;
    private bool BillLoading;
    private bool SettleLoading;
    private bool LogLoading;
}
