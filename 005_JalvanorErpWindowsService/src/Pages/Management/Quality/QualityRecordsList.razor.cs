/*
 * Blazor component that only redirects. Each of its four routes sends the user to a quality page:
 * the three record sub-paths go to their own pages, and the bare records path goes to the
 * receiving-record page. Each redirect replaces the current history entry without a full reload,
 * so Back skips this route.
 */
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    [Route("/management/quality/records")]
    [Route("/management/quality/records/defective")]
    [Route("/management/quality/records/quality-file")]
    [Route("/management/quality/records/after-sales")]
    public partial class QualityRecordsList : ComponentBase
    {
        [Inject] private NavigationManager Navigation { get; set; } = default!;

        protected override void OnInitialized()
        {
            var uri = Navigation.Uri;
            // Substring checks run on the whole URI, query string included, and the first match
            // wins.
            if (uri.Contains("records/defective"))
            {
                Navigation.NavigateTo("/management/quality/defective-drug", forceLoad: false, replace: true);
                return;
            }

            if (uri.Contains("records/quality-file"))
            {
                Navigation.NavigateTo("/management/quality/quality-file", forceLoad: false, replace: true);
                return;
            }

            if (uri.Contains("records/after-sales"))
            {
                Navigation.NavigateTo("/management/quality/after-sales", forceLoad: false, replace: true);
                return;
            }

            // Fallback for the bare records route and any URI matching none of the fragments
            // above.
            Navigation.NavigateTo("/management/quality/receiving-record", forceLoad: false, replace: true);
        }
    }
}
