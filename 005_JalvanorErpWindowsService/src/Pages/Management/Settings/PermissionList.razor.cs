/*
 * Renders a read-only permission tree inside a FrameContainer by walking
 * MenuPermissionCatalog.Groups. Each group becomes a bordered card showing its name and code.
 * Under it, the pages from Pages(group) each get a row with name, code tag, a fixed menu tag and,
 * when present, green tags for the actions they allow. No state is held and nothing is edited; the
 * page reflects the catalog on every render.
 */
using AntDesign;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

/// <summary>权限管理：从 <see cref="MenuPermissionCatalog"/> 只读展示权限树（权限=菜单自动生成，不随意修改）</summary>
[Route("/management/settings/permission")]
public partial class PermissionList : ComponentBase
{
    /// <summary>
    /// The render tree is built by hand, so each call site keeps one fixed literal sequence number
    /// that is reused in every loop iteration; this lets the Blazor diff match frames between
    /// renders, so new calls need their own unique constant rather than a computed one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "Title", "权限管理");
        // This fragment is not run here but when FrameContainer renders its ChildContent, so all
        // markup below ends up inside the container's frame.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "p-6");

            content.OpenElement(5, "div");
            content.AddAttribute(6, "class", "flex justify-between items-center mb-6");
            content.AddMarkupContent(7, "<h2 class=\"text-lg font-semibold text-slate-900\">权限设置</h2>\n        ");
            content.OpenComponent<Tag>(8);
            content.AddAttribute(9, "Color", "blue");
            content.AddAttribute(10, "ChildContent", (RenderFragment)(tag =>
                tag.AddMarkupContent(11, "权限由系统按菜单自动生成，与侧边栏一一对应，不可修改")));
            // Every Open must be paired with a Close in the same order; this one closes the Tag
            // and the next closes the header div opened at 23.
            content.CloseComponent();
            content.CloseElement();

            content.AddMarkupContent(12, "\n\n    \n    ");

            content.OpenElement(13, "div");
            content.AddAttribute(14, "class", "bg-white rounded-xl p-6");
            foreach (var group in MenuPermissionCatalog.Groups)
            {
                content.OpenElement(15, "div");
                content.AddAttribute(16, "class", "mb-4 border border-slate-200 rounded-lg p-4");

                content.OpenElement(17, "div");
                content.AddAttribute(18, "class", "mb-2");
                content.OpenElement(19, "div");
                content.AddAttribute(20, "class", "font-medium text-slate-800");
                content.AddContent(21, group.Name);
                content.AddMarkupContent(22, "\n                        ");
                content.OpenComponent<Tag>(23);
                content.AddAttribute(24, "Class", "ml-2");
                // The foreach variable is fresh per iteration, so each deferred tag fragment shows
                // its own group's code rather than the last one's.
                content.AddAttribute(25, "ChildContent", (RenderFragment)(tag => tag.AddContent(26, group.Code)));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();

                content.AddMarkupContent(27, "\n                ");

                content.OpenElement(28, "div");
                content.AddAttribute(29, "class", "ml-6 space-y-1");
                // Leaf groups come back as a single synthetic page, so this loop yields at least
                // one row for them.
                foreach (var pg in Pages(group))
                {
                    content.OpenElement(30, "div");
                    content.AddAttribute(31, "class", "py-1 text-sm");

                    content.OpenElement(32, "span");
                    content.AddAttribute(33, "class", "text-slate-600");
                    content.AddContent(34, pg.Name);
                    content.AddMarkupContent(35, "\n                                ");
                    content.OpenComponent<Tag>(36);
                    content.AddAttribute(38, "Class", "ml-1");
                    content.AddAttribute(39, "ChildContent", (RenderFragment)(tag => tag.AddContent(40, pg.Code)));
                    content.CloseComponent();
                    content.AddMarkupContent(41, "\n                                ");
                    content.OpenComponent<Tag>(42);
                    content.AddAttribute(44, "Color", "blue");
                    content.AddAttribute(45, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(46, "菜单")));
                    content.CloseComponent();
                    content.CloseElement();

                    // Pages with no flags skip the wrapper span entirely, so no empty element is
                    // emitted; synthetic leaf pages always take this skip.
                    if (pg.Actions != MenuAction.None)
                    {
                        content.OpenElement(47, "span");
                        content.AddAttribute(48, "class", "ml-2");
                        foreach (var act in MenuPermissionCatalog.ActionDefs)
                        {
                            // Flag test: if pg.Actions holds A|B and act.Item1 is B, (A|B)&B
                            // equals B, not None, so a tag with act.Item3 is shown; actions appear
                            // in ActionDefs order.
                            if ((pg.Actions & act.Item1) != MenuAction.None)
                            {
                                content.OpenComponent<Tag>(49);
                                content.AddAttribute(51, "Color", "green");
                                content.AddAttribute(52, "ChildContent", (RenderFragment)(tag => tag.AddContent(53, act.Item3)));
                                content.CloseComponent();
                            }
                        }
                        content.CloseElement();
                    }

                    // Closes the row div from 61 after the optional span, so action tags sit in
                    // the same row as the page name.
                    content.CloseElement();
                }
                content.CloseElement();

                content.CloseElement();
            }
            content.CloseElement();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private static IEnumerable<MenuPageDef> Pages(MenuGroupDef g)
    {
        if (!g.IsLeaf)
        {
            return g.Pages;
        }

        // A leaf group is shown as one page built from its own code, name and path, with no
        // actions and a null last argument.
        return new[] { new MenuPageDef(g.Code, g.Name, g.Path, MenuAction.None, null) };
    }
}
