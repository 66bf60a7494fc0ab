/*
 * Keeps the old /pos and /pos/login routes working. It shows a short redirect message, asks the
 * host bridge to close the second screen, and then does a full-page navigation to /login. Bridge
 * errors are swallowed, so the navigation still runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Service.Services;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos
{
    /// <summary>
    /// 智慧药房：旧登录路由（/pos、/pos/login）。
    /// 先关闭第二屏，再跳转到统一登录页。
    /// </summary>
    [Layout(typeof(PosLayout))]
    [Route("/pos")]
    [Route("/pos/login")]
    public class PosLogin : ComponentBase
    {
        [Inject] private WebViewBridgeService BridgeService { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<div class=\"pos-login-redirect\" b-gakmf84xq5><p b-gakmf84xq5>正在跳转到登录页面...</p></div>");
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                await BridgeService.CallAsync<SecondScreenControlResult>(BridgeActions.SecondScreenControl, new SecondScreenControlInput
                {
                    Command = SecondScreenCommand.Close
                });
            }
            catch
            {
                // 第二屏服务未启动时忽略错误
            }

            // 跳转到统一登录页
            Navigation.NavigateTo("/login", forceLoad: true);
        }
    }
}
