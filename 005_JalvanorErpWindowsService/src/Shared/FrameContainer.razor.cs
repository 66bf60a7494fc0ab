/*
 * Shows a tabbed frame whose selected tab is bound two-way through ModelValue and
 * ModelValueChanged. If no value is bound, the first tab is treated as active and its key is sent
 * to the parent on initialization. Clicking another tab reports it to the binding, then raises
 * ChangeTab, then navigates to that tab's Path.
 */
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared;

public partial class FrameContainer
{
    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public List<TabItem> Tabs { get; set; } = new();

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? ModelValue { get; set; }

    [Parameter]
    public EventCallback<string> ModelValueChanged { get; set; }

    [Parameter]
    public EventCallback<string> ChangeTab { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Falls back to the first tab's Key, or "" when Tabs is empty.
    /// </summary>
    private string ActiveTab => ModelValue ?? Tabs.FirstOrDefault()?.Key ?? "";

    protected override void OnInitialized()
    {
        if (Tabs.Any() && string.IsNullOrEmpty(ModelValue))
        {
            ModelValueChanged.InvokeAsync(Tabs.First().Key);
        }
    }

    private async Task SwitchTab(TabItem tab)
    {
        // Clicking the tab that is already active does nothing: no callbacks and no navigation.
        if (tab.Key == ActiveTab) return;

        await ModelValueChanged.InvokeAsync(tab.Key);
        await ChangeTab.InvokeAsync(tab.Key);
        NavigationManager.NavigateTo(tab.Path);
    }

    private string GetTabClass(TabItem tab) =>
        ActiveTab == tab.Key
            ? "border-primary text-primary font-semibold"
            : "border-transparent text-slate-500 hover:text-slate-700 hover:border-slate-300";

    public class TabItem
    {
        public string Key { get; set; } = "";
        public string Name { get; set; } = "";
        public string Path { get; set; } = "";
    }
}
