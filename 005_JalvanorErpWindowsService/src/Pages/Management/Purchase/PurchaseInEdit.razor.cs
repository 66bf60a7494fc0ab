/*
 * Holds the state of a Blazor page routed at /management/purchase-in/edit, with or without an
 * OrderNo route segment. Its fields are view flags, nullable dates and references to drawer and
 * modal components. Each of the two extract dialogs keeps its own visibility flag, loading flag
 * and start and end dates, so the two can be set apart from each other.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Purchase;

[Route("/management/purchase-in/edit")]
[Route("/management/purchase-in/edit/{OrderNo}")]
public partial class PurchaseInEdit : ComponentBase
{
    /// <summary>
    /// Starts false, so the page opens editable unless something later sets it.
    /// </summary>
    private bool IsReadonly = false;
    
    /// <summary>
    /// Has no initializer, so it starts at the bool default of false.
    /// </summary>
    private bool Saving;
    
    private bool ShowRemark = false;
    
    /// <summary>
    /// Starts null, so no order time counts as chosen until one is assigned.
    /// </summary>
    private DateTime? vOrderTime = null;
    
    private GoodsDrawerSelect UcGoodsDrawerSelect;

    private TraceCodeImportDrawer UcTraceImportDrawer;

    private TraceCodeDetailDrawer UcTraceCodeDetailDrawer;

    /// <summary>溯源码重复确认 Modal</summary>
    private TraceCodeDuplicateConfirmModal UcTraceDuplicateModal;

    private AuditConfirmModal? UcAuditConfirmModal;

    /// <summary>反向生成链 Modal</summary>
    private ReverseGenChainModal? UcReverseGenChainModal;

    /// <summary>提取 Modal 是否可见</summary>
    private bool ExtractModalVisible = false;

    /// <summary>冷链抽屉是否可见</summary>
    private bool ColdChainDrawerVisible = false;

    /// <summary>是否正在提取</summary>
    private bool ExtractLoading = false;

    /// <summary>提取开始日期</summary>
    private DateTime? vExtractStartTime = null;

    /// <summary>提取结束日期</summary>
    private DateTime? vExtractEndTime = null;

    /// <summary>提取（接收上级订单）Modal 是否可见</summary>
    private bool ExtractTakeoverModalVisible = false;

    /// <summary>提取（接收上级订单）- 是否正在处理中</summary>
    private bool ExtractTakeoverLoading = false;

    /// <summary>提取（接收上级订单）- 开始日期</summary>
    private DateTime? vExtractTakeoverStartTime = null;

    /// <summary>提取（接收上级订单）- 结束日期</summary>
    private DateTime? vExtractTakeoverEndTime = null;

    /// <summary>提取（接收上级订单）- 来源采购订单号</summary>
    private string vFromPurchaseOrderNo = null;

    /// <summary>提取（接收上级订单）- 来源接收订单号</summary>
    private string vFromTakeoverOrderNo = null;
}
