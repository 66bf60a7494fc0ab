/*
 * Keeps the POS product search state: keyword, results, dropdown flags and a wrapping keyboard
 * highlight, plus a short-lived status message and the last five added names. Only ShowMessage and
 * its timer raise OnStateChanged; other changes rely on the caller to re-render.
 */
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Windows.Service.Services;

public class PosSearchService : IDisposable
{
    private System.Threading.Timer? LastAddedTimer;

    public event Action? OnStateChanged;

    public string Keyword { get; set; } = string.Empty;

    public List<PosSellableBatchDto> Results { get; set; } = [];

    public bool ShowDropdown { get; set; }

    public int HighlightIndex { get; set; }

    public string LastAddedMessage { get; private set; } = string.Empty;

    public bool IsSearching { get; set; }

    public bool ShowNoResults { get; set; }

    public bool IsLastMessageError { get; private set; }

    public GoodsType? ActiveCategory { get; set; }

    public List<string> RecentAddedNames { get; } = new(capacity: 5);

    public void CloseDropdown()
    {
        ShowDropdown = false;
        ShowNoResults = false;
        Results = [];
        HighlightIndex = -1;
    }

    public void ClearSearch()
    {
        Keyword = string.Empty;
        ShowDropdown = false;
        ShowNoResults = false;
        ActiveCategory = null;
    }

    public void NavigateHighlight(int direction)
    {
        if (!ShowDropdown || Results.Count == 0) return;
        // Wraps both ways: with 3 results, forward from 2 goes to 0, and back from 0 gives (0 - 1
        // + 3) % 3 = 2.
        if (direction > 0)
            HighlightIndex = (HighlightIndex + 1) % Results.Count;
        else
            HighlightIndex = (HighlightIndex - 1 + Results.Count) % Results.Count;
    }

    public PosSellableBatchDto? GetHighlightedItem()
    {
        if (!ShowDropdown || Results.Count == 0) return null;
        // Clamping turns the -1 left by CloseDropdown into 0 and keeps an index in range for a
        // shorter new list.
        return Results[Math.Max(0, Math.Min(HighlightIndex, Results.Count - 1))];
    }

    public void ShowMessage(string message, bool isError = false)
    {
        LastAddedMessage = message;
        IsLastMessageError = isError;
        NotifyStateChanged();

        // Disposing the previous timer cancels an older message's pending clear; the new one fires
        // once after 3 s on a thread-pool thread, so OnStateChanged may run off the UI thread.
        LastAddedTimer?.Dispose();
        LastAddedTimer = new System.Threading.Timer(_ =>
        {
            LastAddedMessage = string.Empty;
            IsLastMessageError = false;
            NotifyStateChanged();
        }, null, dueTime: 3000, period: -1);
    }

    public void RecordRecentAdd(string goodName)
    {
        if (string.IsNullOrEmpty(goodName)) return;
        // Removing first dedups, so re-adding a name moves it to the front; the list never holds
        // more than five.
        RecentAddedNames.Remove(goodName);
        RecentAddedNames.Insert(0, goodName);
        if (RecentAddedNames.Count > 5)
            RecentAddedNames.RemoveAt(5);
    }

    private void NotifyStateChanged() => OnStateChanged?.Invoke();

    public void Dispose() => LastAddedTimer?.Dispose();
}
