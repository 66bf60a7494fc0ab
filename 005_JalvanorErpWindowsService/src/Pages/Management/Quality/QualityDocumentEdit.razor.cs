/*
 * Sends every visit to either edit route, with or without an id, to the quality documents list as
 * soon as the component initializes.
 */
using System;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    [Route("/management/quality/documents/edit")]
    [Route("/management/quality/documents/edit/{Id:guid}")]
    public class QualityDocumentEdit : ComponentBase
    {
        [Parameter]
        public Guid? Id { get; set; }

        protected override void OnInitialized()
        {
            // Replacing the history entry means the browser's Back button skips the edit URL.
            Navigation.NavigateTo("/management/quality/documents", false, true);
        }

        [Inject] private NavigationManager Navigation { get; set; } = null!;
    }
}
