/*
 * Immutable menu definitions, in which a MenuGroupDef owns a list of MenuPageDef leaves. Both
 * constructors turn a null path into an empty string, so consumers can test Path without a null
 * check.
 */
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Common.Definitions
{
    /// <summary>二级页面定义（叶子菜单，点击进入功能）</summary>
    public sealed class MenuPageDef
    {
        public string Code { get; }
        public string Name { get; }
        /// <summary>前端路由路径；为 null 时取空串</summary>
        public string Path { get; }
        /// <summary>
        /// 所属二级分组（折叠组）名称；为 null 表示直属模块入口。
        /// </summary>
        public string GroupLabel { get; }
        public MenuAction Actions { get; }

        public MenuPageDef(string code, string name, string path, MenuAction actions = MenuAction.None, string groupLabel = null)
        {
            Code = code;
            Name = name;
            Path = path ?? string.Empty;
            Actions = actions;
            GroupLabel = groupLabel;
        }
    }

    /// <summary>一级菜单分组（含多个二级页面）</summary>
    public sealed class MenuGroupDef
    {
        public string Code { get; }
        public string Name { get; }
        public string Icon { get; }
        /// <summary>叶子组可点击进入的路径；纯父级为空</summary>
        public string Path { get; }
        public IReadOnlyList<MenuPageDef> Pages { get; }

        public MenuGroupDef(string code, string name, string icon, string path, IReadOnlyList<MenuPageDef> pages)
        {
            Code = code;
            Name = name;
            Icon = icon;
            Path = path ?? string.Empty;
            // A null pages argument becomes a shared empty array, which keeps Pages.Count in
            // IsLeaf from failing.
            Pages = pages ?? Array.Empty<MenuPageDef>();
        }

        /// <summary>
        /// A group is directly clickable only when it has no pages and a non-empty path. No pages
        /// with path "/a" gives true. Any pages give false whatever the path. No pages with a null
        /// path gives false.
        /// </summary>
        public bool IsLeaf => Pages.Count == 0 && !string.IsNullOrEmpty(Path);
    }
}
