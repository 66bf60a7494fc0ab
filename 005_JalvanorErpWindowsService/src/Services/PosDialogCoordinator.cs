/*
 * Holds the state of the POS modal prompts and turns each one into an awaitable call. A Prompt
 * method stores the values to display, sets its Show flag, creates a TaskCompletionSource and
 * returns that source's task. The page is told through OnStateChanged, renders the dialog and
 * later calls the matching Resolve or Cancel. That call hides the dialog, completes the task with
 * the user's answer and drops the source. The dosage hint differs: it only shows and hides, and
 * returns nothing to await.
 */
namespace Jalvanor.Erp.Windows.Service.Services;

public class PosDialogCoordinator
{
    public event Action? OnStateChanged;
    public int Version { get; private set; }

    /// <summary>
    /// Version lets a listener tell one change from the next. Handlers run synchronously on the
    /// caller's thread, and with no subscribers only the counter moves.
    /// </summary>
    private void NotifyStateChanged()
    {
        Version++;
        OnStateChanged?.Invoke();
    }

    // ── 效期提醒 ───────────────────────────────

    public bool ShowExpiryAlert { get; private set; }
    public string ExpiryGoodName { get; private set; } = string.Empty;
    public string ExpiryBatchNo { get; private set; } = string.Empty;
    public DateTime ExpiryUsefulDate { get; private set; }
    /// <summary>
    /// Each prompt kind has one pending source. Calling Prompt a second time before Resolve
    /// replaces it, so the first caller's task is not completed by any later Resolve.
    /// </summary>
    private TaskCompletionSource<bool>? ExpiryTcs;

    public Task<bool> PromptExpiryAlertAsync(string goodName, string batchNo, DateTime usefulDate)
    {
        ExpiryGoodName = goodName;
        ExpiryBatchNo = batchNo;
        ExpiryUsefulDate = usefulDate;
        ShowExpiryAlert = true;
        ExpiryTcs = new TaskCompletionSource<bool>();
        NotifyStateChanged();
        return ExpiryTcs.Task;
    }

    /// <summary>
    /// With nothing pending, only the flag and the notification change. TrySetResult may run the
    /// awaiting caller's continuation inline, before the source is cleared and the change is
    /// announced.
    /// </summary>
    public void ResolveExpiryAlert(bool confirmed)
    {
        ShowExpiryAlert = false;
        ExpiryTcs?.TrySetResult(confirmed);
        // Cleared after completion so that a later Resolve without a new prompt completes nothing.
        ExpiryTcs = null;
        NotifyStateChanged();
    }

    // ── 处方明细 ───────────────────────────────

    public bool ShowPrescription { get; private set; }
    public string PrescriptionGoodName { get; private set; } = string.Empty;
    /// <summary>
    /// Cancel and a Resolve with null both complete the task with null. This flag, true only after
    /// CancelPrescriptionPrompt, is how the caller tells them apart.
    /// </summary>
    public bool PrescriptionPromptCancelled { get; private set; }
    /// <summary>
    /// Only stored for the dialog to read.
    /// </summary>
    public bool PrescriptionMandatory { get; private set; }
    private TaskCompletionSource<Pages.Pos.Components.PosPrescription.PrescriptionInfo?>? PrescriptionTcs;

    public Task<Pages.Pos.Components.PosPrescription.PrescriptionInfo?> PromptPrescriptionAsync(string goodName, bool mandatory = false)
    {
        PrescriptionGoodName = goodName;
        PrescriptionMandatory = mandatory;
        ShowPrescription = true;
        // Reset on every new prompt so that a cancel from the previous prompt is not carried over.
        PrescriptionPromptCancelled = false;
        PrescriptionTcs = new TaskCompletionSource<Pages.Pos.Components.PosPrescription.PrescriptionInfo?>();
        NotifyStateChanged();
        return PrescriptionTcs.Task;
    }

    public void ResolvePrescription(Pages.Pos.Components.PosPrescription.PrescriptionInfo? info)
    {
        ShowPrescription = false;
        // Cleared here so that a completed answer never reads as cancelled.
        PrescriptionPromptCancelled = false;
        PrescriptionTcs?.TrySetResult(info);
        PrescriptionTcs = null;
        NotifyStateChanged();
    }

    public void CancelPrescriptionPrompt()
    {
        ShowPrescription = false;
        PrescriptionPromptCancelled = true;
        PrescriptionTcs?.TrySetResult(null);
        PrescriptionTcs = null;
        NotifyStateChanged();
    }

    // ── 特管药品提示 ───────────────────────────────

    public bool ShowSpecialHint { get; private set; }
    public string SpecialHintGoodName { get; private set; } = string.Empty;
    public string SpecialHintReason { get; private set; } = string.Empty;
    private TaskCompletionSource<bool>? SpecialHintTcs;

    public Task<bool> PromptSpecialHintAsync(string goodName, string reason)
    {
        SpecialHintGoodName = goodName;
        SpecialHintReason = reason;
        ShowSpecialHint = true;
        SpecialHintTcs = new TaskCompletionSource<bool>();
        NotifyStateChanged();
        return SpecialHintTcs.Task;
    }

    public void ResolveSpecialHint(bool confirmed)
    {
        ShowSpecialHint = false;
        SpecialHintTcs?.TrySetResult(confirmed);
        SpecialHintTcs = null;
        NotifyStateChanged();
    }

    // ── 特管药品登记 ───────────────────────────────

    public bool ShowSpecialDrugRegister { get; private set; }
    public string SpecialDrugGoodName { get; private set; } = string.Empty;
    private TaskCompletionSource<Pages.Pos.Components.PosSpecialDrugRegister.SpecialDrugRegistration?>? SpecialDrugTcs;

    public Task<Pages.Pos.Components.PosSpecialDrugRegister.SpecialDrugRegistration?> PromptSpecialDrugAsync(string goodName)
    {
        SpecialDrugGoodName = goodName;
        ShowSpecialDrugRegister = true;
        SpecialDrugTcs = new TaskCompletionSource<Pages.Pos.Components.PosSpecialDrugRegister.SpecialDrugRegistration?>();
        NotifyStateChanged();
        return SpecialDrugTcs.Task;
    }

    public void ResolveSpecialDrug(Pages.Pos.Components.PosSpecialDrugRegister.SpecialDrugRegistration? reg)
    {
        ShowSpecialDrugRegister = false;
        SpecialDrugTcs?.TrySetResult(reg);
        SpecialDrugTcs = null;
        NotifyStateChanged();
    }

    // ── 拆零选择 ───────────────────────────────

    public bool ShowSplitUnitChoice { get; private set; }
    public string SplitUnitGoodName { get; private set; } = string.Empty;
    public decimal SplitUnitNormalPrice { get; private set; }
    public string SplitUnitNormalUnit { get; private set; } = string.Empty;
    public decimal SplitUnitSplitPrice { get; private set; }
    public string SplitUnitSplitUnit { get; private set; } = string.Empty;
    public int SplitUnitRate { get; private set; }
    private TaskCompletionSource<bool>? SplitUnitTcs;

    public Task<bool> PromptSplitUnitChoiceAsync(string goodName, decimal normalPrice, string normalUnit, decimal splitPrice, string splitUnit, int rate)
    {
        SplitUnitGoodName = goodName;
        SplitUnitNormalPrice = normalPrice;
        SplitUnitNormalUnit = normalUnit;
        SplitUnitSplitPrice = splitPrice;
        SplitUnitSplitUnit = splitUnit;
        SplitUnitRate = rate;
        ShowSplitUnitChoice = true;
        SplitUnitTcs = new TaskCompletionSource<bool>();
        NotifyStateChanged();
        return SplitUnitTcs.Task;
    }

    public void ResolveSplitUnitChoice(bool isSplit)
    {
        ShowSplitUnitChoice = false;
        SplitUnitTcs?.TrySetResult(isSplit);
        SplitUnitTcs = null;
        NotifyStateChanged();
    }

    /// <summary>
    /// Completes with false, the same value that picking the normal unit gives, so the awaiting
    /// caller cannot tell a cancel from that choice.
    /// </summary>
    public void CancelSplitUnitChoice()
    {
        ShowSplitUnitChoice = false;
        SplitUnitTcs?.TrySetResult(false);
        SplitUnitTcs = null;
        NotifyStateChanged();
    }

    // ── 药品相互作用 ───────────────────────────────

    public bool ShowDrugInteraction { get; private set; }
    public List<DrugInteractionWarning> DrugInteractionWarnings { get; private set; } = new();
    private TaskCompletionSource<bool>? DrugInteractionTcs;

    public Task<bool> PromptDrugInteractionAsync(List<DrugInteractionWarning> warnings)
    {
        // Keeps the caller's list object rather than a copy, so later changes to that list show in
        // the dialog.
        DrugInteractionWarnings = warnings;
        ShowDrugInteraction = true;
        DrugInteractionTcs = new TaskCompletionSource<bool>();
        NotifyStateChanged();
        return DrugInteractionTcs.Task;
    }

    public void ResolveDrugInteraction(bool confirmed)
    {
        ShowDrugInteraction = false;
        DrugInteractionTcs?.TrySetResult(confirmed);
        DrugInteractionTcs = null;
        NotifyStateChanged();
    }

    // ── 追溯码警报 ───────────────────────────────

    public bool ShowTraceCodeAlert { get; private set; }
    public string TraceCodeAlertGoodName { get; private set; } = string.Empty;
    public string TraceCodeAlertTraceCode { get; private set; } = string.Empty;
    public string TraceCodeAlertBatchNo { get; private set; } = string.Empty;
    public string TraceCodeAlertMessage { get; private set; } = string.Empty;
    public string TraceCodeAlertSeverity { get; private set; } = "warning";
    private TaskCompletionSource<bool>? TraceCodeTcs;

    /// <summary>
    /// Null arguments become empty strings and a null severity falls back to warning, so the dialog
    /// never binds a null.
    /// </summary>
    public Task<bool> PromptTraceCodeAlertAsync(string goodName, string traceCode, string batchNo, string warningMessage, string severity = "warning")
    {
        TraceCodeAlertGoodName = goodName ?? string.Empty;
        TraceCodeAlertTraceCode = traceCode ?? string.Empty;
        TraceCodeAlertBatchNo = batchNo ?? string.Empty;
        TraceCodeAlertMessage = warningMessage ?? string.Empty;
        TraceCodeAlertSeverity = severity ?? "warning";
        ShowTraceCodeAlert = true;
        TraceCodeTcs = new TaskCompletionSource<bool>();
        NotifyStateChanged();
        return TraceCodeTcs.Task;
    }

    public void ResolveTraceCodeAlert(bool confirmed)
    {
        ShowTraceCodeAlert = false;
        TraceCodeTcs?.TrySetResult(confirmed);
        TraceCodeTcs = null;
        NotifyStateChanged();
    }

    // ── 调剂用量提示 ───────────────────────────────

    public bool ShowDosageHint { get; private set; }
    public Jalvanor.Erp.Models.Entites.GoodsBaseinfoEntity? DosageHintGoods { get; private set; }

    /// <summary>
    /// Returns nothing to await. The hint stays open until CloseDosageHint, and calling this again
    /// just swaps the goods shown.
    /// </summary>
    public void ShowDosageHintFor(Jalvanor.Erp.Models.Entites.GoodsBaseinfoEntity goods)
    {
        DosageHintGoods = goods;
        ShowDosageHint = true;
        NotifyStateChanged();
    }

    public void CloseDosageHint()
    {
        ShowDosageHint = false;
        DosageHintGoods = null;
        NotifyStateChanged();
    }
}
