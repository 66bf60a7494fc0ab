/*
 * Shows a modal listing duplicate code entries and lets a caller await the user's choice:
 * OpenAsync fills the list, shows the dialog and returns a task that the confirm and cancel
 * handlers complete with true or false.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    public partial class TraceCodeDuplicateConfirmModal
    {
        private string Title { get; set; } = "追溯码重复提示";
        private List<DuplicateMonCodeDto> Items { get; set; } = new();

        private bool Visible { get; set; }
        private TaskCompletionSource<bool> Tcs;

        public Task<bool> OpenAsync(List<DuplicateMonCodeDto> items)
        {
            // A null argument shows an empty list.
            Items = items ?? new List<DuplicateMonCodeDto>();
            Visible = true;
            Tcs = new();
            StateHasChanged();
            return Tcs.Task;
        }

        private void OnConfirmClick()
        {
            Visible = false;
            // TrySetResult leaves an already completed task unchanged.
            Tcs?.TrySetResult(true);
            StateHasChanged();
        }

        private void OnCancelClick()
        {
            Visible = false;
            Tcs?.TrySetResult(false);
            StateHasChanged();
        }
    }
}
