/*
 * Sends any visit to the root or /index address straight on to /dashboard, replacing the history
 * entry so going back skips this page.
 */
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Common
{
    [Route("/")]
    [Route("/index")]
    public class Index : ComponentBase
    {
        [Inject]
        private NavigationManager Navigation { get; set; }

        protected override void OnInitialized()
        {
            this.Navigation.NavigateTo("/dashboard", forceLoad: false, replace: true);
        }
    }
}
