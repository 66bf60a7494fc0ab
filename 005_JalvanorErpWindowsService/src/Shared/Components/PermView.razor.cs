using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public class PermView : ComponentBase
{
    /*
     * ========================================================================
     * PermView —— 无权限时显示锁定覆盖态, 默认**不隐藏内容**
     *
     * 有权限: 正常显示内容;
     * 无权限: 内容外包一层 "灰色覆盖 + 锁定图标", hover 时提示 DeniedTitle;
     * Hide="true" 时无权限则整块不渲染.
     *
     * 典型用法:
     *   <PermView Code="AD0030">
     *       <AntButton>导出</AntButton>
     *   </PermView>
     *
     *   <PermView Code="AD0010">
     *       <AntTable DataSource="@itemList">...</AntTable>
     *   </PermView>
     *
     *   <PermView Hide="true" Code="AD0020">
     *       <AntSelect>...</AntSelect>
     *   </PermView>
     * ========================================================================
     */

    /// <summary>
    /// 子内容片段 —— 有权限时正常显示.
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// 页面权限码 (如 "AD0010"/"IVM1010"/"AD0030").
    /// 留空则按当前 URL 经 MenuPermissionCatalog 解析所在页面.
    /// </summary>
    [Parameter]
    public string Code { get; set; }

    /// <summary>
    /// 动作过滤 (可省略, 仅在未指定 Code 时生效).
    /// 支持 "add" | "edit" | "audit" | "delete" | "import" | "export",
    /// 多个用逗号、竖线或空格分隔, 满足其中任一动作位权限即可.
    /// 不给 Action 时视为仅需页面权限.
    /// </summary>
    [Parameter]
    public string Action { get; set; }

    /// <summary>
    /// 隐藏标记 —— 无权限时是否整块隐藏 (默认 false, 显示覆盖态).
    /// </summary>
    [Parameter]
    public bool Hide { get; set; } = false;

    /// <summary>
    /// 无权限覆盖态 hover 提示文案 (默认 "无操作权限").
    /// </summary>
    [Parameter]
    public string DeniedTitle { get; set; } = "无操作权限";

    [Inject]
    private NavigationManager Navigation { get; set; }

    [Inject]
    private ICurrentUser CurrentUser { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Allowed)
        {
            builder.AddContent(0, ChildContent);
            return;
        }

        if (!Hide)
        {
            builder.OpenElement(1, "span");
            builder.AddAttribute(2, "class", "perm-denied");
            builder.AddAttribute(3, "title", DeniedTitle);
            builder.AddAttribute(4, "aria-disabled", "true");
            builder.AddAttribute(5, "b-buxz94zkpk");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "perm-denied-content");
            builder.AddAttribute(8, "b-buxz94zkpk");
            builder.AddContent(9, ChildContent);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n        ");
            builder.AddMarkupContent(11, "<span class=\"material-symbols-outlined perm-denied-lock\" b-buxz94zkpk>lock</span>");
            builder.CloseElement();
        }
    }

    private bool Allowed
    {
        get
        {
            if (!string.IsNullOrEmpty(Code))
            {
                return CurrentUser.HasPermission(Code);
            }

            // 自动解析当前页面权限 (以当前相对地址查找页面)
            var pageDef = Jalvanor.Erp.Models.Common.Definitions.MenuPermissionCatalog.ResolvePageByUrl("/" + Navigation.ToBaseRelativePath(Navigation.Uri));
            if (pageDef == null)
            {
                return true; // 未注册页面默认放行
            }
            var action = ParseActions(Action);
            if (action == Jalvanor.Erp.Models.Common.Definitions.MenuAction.View)
            {
                return CurrentUser.HasPermission(pageDef.Code);
            }
            foreach (var (act, _, _) in Jalvanor.Erp.Models.Common.Definitions.MenuPermissionCatalog.ActionDefs)
            {
                if ((action & act) != 0 && CurrentUser.HasPermission(Jalvanor.Erp.Models.Common.Definitions.MenuPermissionCatalog.ActionCode(pageDef.Code, act)))
                    return true;
            }
            return false;
        }
    }

    private static Jalvanor.Erp.Models.Common.Definitions.MenuAction ParseActions(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return Jalvanor.Erp.Models.Common.Definitions.MenuAction.View;
        var agg = Jalvanor.Erp.Models.Common.Definitions.MenuAction.View;
        foreach (var t in raw.Split(new[] { '|', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            switch (t.Trim().ToLowerInvariant())
            {
                case "add": agg |= Jalvanor.Erp.Models.Common.Definitions.MenuAction.Add; break;
                case "edit": agg |= Jalvanor.Erp.Models.Common.Definitions.MenuAction.Edit; break;
                case "audit": agg |= Jalvanor.Erp.Models.Common.Definitions.MenuAction.Audit; break;
                case "delete": agg |= Jalvanor.Erp.Models.Common.Definitions.MenuAction.Delete; break;
                case "import": agg |= Jalvanor.Erp.Models.Common.Definitions.MenuAction.Import; break;
                case "export": agg |= Jalvanor.Erp.Models.Common.Definitions.MenuAction.Export; break;
            }
        }
        return agg;
    }
}
