/*
 * Backs a supplier reconciliation page with three parts: a paged, filtered list of suppliers with
 * summary totals, a modal for recording a payment to one supplier, and a drawer showing that
 * supplier's account history. The filter fields feed LoadData, which fetches the table rows, the
 * total count and the summary together and replaces all three at once. Search and reset both go
 * back to page 1 before reloading. A saved payment closes the modal and reloads the list so
 * balances reflect it. Failures in each part are shown as error messages rather than thrown.
 */
using AntDesign;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Dals;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Supplier;

public partial class SupplierReconciliation : ComponentBase
{
    [Inject]
    private DateInitService DateInit { get; set; }
    [Inject]
    private ICurrentUser CurrentUser { get; set; }
    [Inject]
    private ModelCreatorService ModelCreator { get; set; }
    [Inject]
    private AppMessageService Message { get; set; }
    [Inject]
    private SupplierDal SupplierDal { get; set; }

    /// <summary>
    /// Filter and paging state that LoadData passes to the query on each call.
    /// </summary>
    private string vKeyword = "";
    private DateTime? vStartDate;
    private DateTime? vEndDate;
    private int vStatusFilter = 0;
    private int vPageIndex = 1;
    private int vPageSize = Models.PagerInfo.DefaultListPageSize;
    private long vTotalCount;

    private bool Loading = false;
    private List<ReconciliationSupplierDto> TableData = new();
    private List<ReconciliationSupplierDto> SelectedRows = new();
    private ReconciliationSummaryDto? Summary;

    // 付款登记
    private bool PayModalVisible = false;
    private bool PaySaving = false;
    private ReconciliationSupplierDto? PayTarget;
    private decimal PayAmount;
    /// <summary>
    /// Defaults to option value 2; OpenPaymentModal resets it to the same value every time the
    /// modal opens.
    /// </summary>
    private byte PayMethod = 2;
    private string PayAccount = "";
    private string PayRemark = "";

    // 往来明细 Drawer
    private bool DetailDrawerVisible = false;
    private bool DetailLoading = false;
    private ReconciliationSupplierDto? DetailTarget;
    private List<ReconciliationDetailDto> DetailList = new();

    /// <summary>
    /// The label of the chosen option is looked up by value when saving and sent along with the
    /// numeric code.
    /// </summary>
    private List<PayMethodOption> PayMethodOptions = new()
    {
        new() { Value = 1, Label = "现金" },
        new() { Value = 2, Label = "银行转账" },
        new() { Value = 3, Label = "支票" },
        new() { Value = 4, Label = "电子支付" },
        new() { Value = 5, Label = "承兑汇票" },
        new() { Value = 6, Label = "其他" }
    };

    public class PayMethodOption
    {
        public byte Value { get; set; }

        public string Label { get; set; } = "";
    }

    protected override async Task OnInitializedAsync()
    {
        // The default date range is set before the first load, so the initial query is already
        // limited to those dates.
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        await LoadData();
    }

    private async Task LoadData()
    {
        Loading = true;
        // Renders the loading state before the await, so the spinner shows while the query runs.
        StateHasChanged();
        try
        {
            // Runs the query on a thread-pool task and takes items, total count and summary from
            // one returned tuple.
            var (items, count, summary) = await Task.Run(() =>
                SupplierDal.GetReconciliationList(
                    CurrentUser.TenantId, vKeyword, vStatusFilter,
                    vStartDate, vEndDate, vPageIndex, vPageSize));
            // These are only replaced on success; if the query throws, the previous table and
            // summary stay on screen.
            TableData = items;
            vTotalCount = count;
            Summary = summary;
        }
        catch (Exception ex)
        {
            await Message.Error($"加载对账数据失败: {ex.Message}");
        }
        finally
        {
            Loading = false;
            StateHasChanged();
        }
    }

    private async Task OnSearchClick()
    {
        // Goes back to the first page because the new filters may return fewer pages than the
        // current index.
        vPageIndex = 1;
        await LoadData();
    }

    private async Task OnResetClick()
    {
        vKeyword = "";
        vStartDate = DateInit.GetDefaultStart();
        vEndDate = DateInit.GetDefaultEnd();
        vStatusFilter = 0;
        vPageIndex = 1;
        await LoadData();
    }

    // ── 付款登记 ────────────────────────────────────

    private void OpenPaymentModal(ReconciliationSupplierDto supplier)
    {
        PayTarget = supplier;
        // Pre-fills the full unpaid amount, e.g. 1,250.00 outstanding gives a default payment of
        // 1,250.00, which the user may lower.
        PayAmount = supplier.UnpaidAmount;
        PayMethod = 2;
        PayAccount = "";
        PayRemark = "";
        PayModalVisible = true;
    }

    private async Task OnPaymentSaveClick()
    {
        if (PayTarget == null) return;
        // Zero and negative amounts are rejected before anything is saved.
        if (PayAmount <= 0)
        {
            await Message.Warning("请输入有效的付款金额");
            return;
        }

        PaySaving = true;
        try
        {
            // If no option matches the code, the label of option 6 is used.
            var methodName = PayMethodOptions.FirstOrDefault(x => x.Value == PayMethod)?.Label ?? "其他";
            await Task.Run(() => SupplierDal.RecordPayment(
                CurrentUser.TenantId,
                PayTarget.SupplierId,
                PayTarget.SupplierName,
                PayTarget.SupplierCode,
                PayAmount,
                PayMethod,
                methodName,
                PayAccount,
                PayRemark,
                CurrentUser.UserName ?? ""));

            await Message.Success($"已成功登记付款 ¥{PayAmount:N2}");
            // The modal is closed only after the save succeeds; on failure it stays open with the
            // entered values intact.
            PayModalVisible = false;
            await LoadData();
        }
        catch (Exception ex)
        {
            await Message.Error($"付款登记失败: {ex.Message}");
        }
        finally
        {
            PaySaving = false;
        }
    }

    // ── 往来明细弹窗 ────────────────────────────────

    private async Task OpenDetail(ReconciliationSupplierDto supplier)
    {
        DetailTarget = supplier;
        DetailDrawerVisible = true;
        DetailLoading = true;
        // Opens the drawer and shows its spinner before the history query starts.
        StateHasChanged();
        try
        {
            var param = ModelCreator.Create<GetSupplierAccountParam>();
            param.SupplierId = supplier.SupplierId;
            // Only the first page of up to 100 history records is requested.
            param.PagerInfo.PageSize = 100;
            var history = await Task.Run(() => SupplierDal.GetSupplierAccountHistoryList(param));
            // RowNumber is the 1-based position in the returned page, so the first record gets 1.
            DetailList = history.Values.Select((h, i) => new ReconciliationDetailDto
            {
                Id = h.Id,
                TransactionDate = h.TransactionDate,
                TypeName = h.TransactionTypeName,
                TypeCode = (int)h.TransactionType,
                OrderNo = h.OrderNo,
                Amount = h.Amount,
                PaymentAmount = h.PaymentAmount,
                Balance = h.RemainingAmount,
                PaymentMethodName = h.PaymentMethodName,
                Remark = h.Remark,
                SettlementStatus = h.SettlementStatus,
                RowNumber = i + 1
            }).ToList();
        }
        catch (Exception ex)
        {
            await Message.Error($"加载交易明细失败: {ex.Message}");
        }
        finally
        {
            DetailLoading = false;
            StateHasChanged();
        }
    }
}
