using AntDesign;
using Jalvanor.Erp.Blls.Requests.Purchase;
using Jalvanor.Erp.Blls.ViewModels.Purchase;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Models.Analysis;
using Jalvanor.Erp.Models.Org.Purchase;
using Jalvanor.Erp.Windows.Service.Pages.Management.Layout;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using OneOf;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

/// <summary>
/// 退货单编辑页。
/// </summary>
[Route("/management/purchase-return/edit")]
[Route("/management/purchase-return/edit/{OrderNo}")]
public partial class PurchaseReturnEdit : ComponentBase
{
    private bool IsReadonly;
    /// <summary>
    /// Kept separate from IsReadonly, so a view-only order and an in-progress save are tracked as
    /// two independent states.
    /// </summary>
    private bool Saving;
    private AuditConfirmModal UcAuditConfirmModal;
    private ErrorBoundary UcErrorBoundary;
    private PurchaseReturnMoncodePicker UcMoncodePicker;

    // 左侧入库单查询条件
    private string SrcSupplierId;
    /// <summary>
    /// Either date can be null, so the range can be left open at one or both ends.
    /// </summary>
    private DateTime? SrcStartDate;
    private DateTime? SrcEndDate;
    private string SrcOrderNo;
    private bool SrcOnlyUnreturned;
    /// <summary>
    /// Tracks the left-side goods receipt lookup apart from Saving.
    /// </summary>
    private bool LoadingBuyin;
    private string LeftKeyword;
}
