/*
 * Routed test page whose click handler turns the current text value into a confirmation message.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Member;

[Route("/management/member/test-bb")]
public partial class MemberTestBB : ComponentBase
{
    private string testValue = "";
    private string message = "";

    private void OnClick()
    {
        // An empty testValue still produces the message, with nothing after the colon.
        message = $"BootstrapBlazor 工作正常！输入值: {testValue}";
    }
}
