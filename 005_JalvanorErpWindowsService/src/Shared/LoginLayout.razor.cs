/*
 * Renders the page body alone, with no surrounding markup, navigation or chrome.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Shared;

public class LoginLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, Body);
    }
}
