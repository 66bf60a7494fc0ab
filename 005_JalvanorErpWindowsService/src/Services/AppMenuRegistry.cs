/*
 * Builds the navigation menu tree from MenuPermissionCatalog and uses it to turn any URI into
 * breadcrumb segments or an owning area key. Each resolve call rebuilds the menu with
 * BuildMenuItems, scores it with ResolveMenuMatch and MatchScore, and labels any extra segments
 * with ResolveActionLabel. The same namespace also holds a message service that shows modal
 * popups, toasts or a capped banner list under one lock. A colour-name mapper, a date-range
 * default helper that caches one tenant data parameter per instance, and a developer-mode flag
 * read from registry config complete the file.
 */
using Jalvanor.Erp.Models.Common.Definitions;

namespace Jalvanor.Erp.Windows.Service.Services
{
    /// <summary>三级导航菜单 — 一级：左侧菜单标题；二级：顶栏横向标签页；三级：子页面</summary>
    public class AppMenuItem
    {
        public string Name { get; set; } = "";
        public string Icon { get; set; } = "";
        /// <summary>
        /// Only leaf catalog groups get a Path here; non-leaf entries keep it empty and are reached
        /// through Children.
        /// </summary>
        public string Path { get; set; } = "";
        public string PermCode { get; set; } = "";
        public List<AppSubMenuItem> Children { get; set; } = new();
        public bool IsExpanded { get; set; }
    }
    public class AppSubMenuItem
    {
        public string Name { get; set; } = "";
        public string Path { get; set; } = "";
        /// <summary>
        /// GroupSubItems merges adjacent items that share a non-empty label; null or empty means
        /// the item stands in its own unlabelled group.
        /// </summary>
        public string? GroupLabel { get; set; }
        public string PermCode { get; set; } = "";
    }
    public class AppMenuGroup
    {
        public string? GroupLabel { get; set; }
        public List<AppSubMenuItem> Items { get; set; } = new();
    }
    public class BreadcrumbSegment
    {
        public string Label { get; set; } = "";
        /// <summary>
        /// Set only on the sub-menu segment; the top-level title and action segments leave it null.
        /// </summary>
        public string? Path { get; set; }
        public bool IsLast { get; set; }
    }
    public static class AppMenuRegistry
    {
        /// <summary>
        /// Returns a new list on every call, in catalog order. Leaf groups become entries with a
        /// Path and no children, and other groups map each page to a child that keeps its name,
        /// path, label and permission code.
        /// </summary>
        public static List<AppMenuItem> BuildMenuItems()
        {
            return MenuPermissionCatalog.Groups.Select(g => new AppMenuItem
            {
                Name = g.Name,
                Icon = g.Icon,
                Path = g.IsLeaf ? g.Path : "",
                PermCode = g.Code,
                Children = g.IsLeaf ? new() : g.Pages.Select(p => new AppSubMenuItem
                {
                    Name = p.Name,
                    Path = p.Path,
                    GroupLabel = p.GroupLabel,
                    PermCode = p.Code
                }).ToList()
            }).ToList();
        }
        /// <summary>
        /// Only consecutive runs of one label are merged, so a label that comes back later starts a
        /// new group. Example: labels [A, A, null, A, B] give A(2), unlabelled(1), A(1), B(1).
        /// </summary>
        public static List<AppMenuGroup> GroupSubItems(List<AppSubMenuItem> items)
        {
            var groups = new List<AppMenuGroup>();
            AppMenuGroup? current = null;
            foreach (var item in items)
            {
                if (!string.IsNullOrEmpty(item.GroupLabel))
                {
                    // String inequality is ordinal and case-sensitive, so "Sales" and "sales"
                    // start separate groups.
                    if (current != null && current.GroupLabel != item.GroupLabel)
                    {
                        groups.Add(current);
                        current = new AppMenuGroup { GroupLabel = item.GroupLabel };
                    }
                    else if (current == null)
                    {
                        current = new AppMenuGroup { GroupLabel = item.GroupLabel };
                    }
                    current.Items.Add(item);
                }
                else
                {
                    // The pending labelled group is flushed first so the output keeps the input
                    // order.
                    if (current != null) { groups.Add(current); current = null; }
                    var ungrouped = new AppMenuGroup { GroupLabel = null };
                    ungrouped.Items.Add(item);
                    groups.Add(ungrouped);
                }
            }
            // Without this flush, the last labelled run would be lost.
            if (current != null) groups.Add(current);
            return groups;
        }
        /// <summary>
        /// Builds up to three segments: the top-level title, the matched sub-menu with its path,
        /// and an action label from segments past the match. For a sub-menu "/a/b/order" and URI
        /// "/a/b/order/edit/42?x=1", the result is title, sub-menu name, then "编辑".
        /// </summary>
        public static List<BreadcrumbSegment> ResolveBreadcrumb(string uri)
        {
            var segments = new List<BreadcrumbSegment>();
            if (string.IsNullOrWhiteSpace(uri)) return segments;
            // Only the text before the first '?' is kept, and outer slashes are reduced to one
            // leading slash.
            var currentBase = "/" + uri.Trim('/').Split('?')[0];
            // The root path, including inputs made only of slashes, has no breadcrumb.
            if (string.Equals(currentBase, "/", StringComparison.Ordinal)) return segments;
            var match = ResolveMenuMatch(currentBase);
            // With no scored match, the result is at most one segment from the first-segment
            // fallback, and it is marked last.
            if (match.menuName == null)
            {
                var fallbackLabel = ResolveFallbackLabel(currentBase);
                if (!string.IsNullOrEmpty(fallbackLabel))
                    segments.Add(new BreadcrumbSegment { Label = fallbackLabel, IsLast = true });
                return segments;
            }
            segments.Add(new BreadcrumbSegment { Label = match.menuName, Path = null });
            // A leaf top-level match has no sub-menu name, so its breadcrumb skips this middle
            // segment.
            if (!string.IsNullOrEmpty(match.subMenuName) && !string.IsNullOrEmpty(match.matchedPath))
            {
                segments.Add(new BreadcrumbSegment { Label = match.subMenuName, Path = match.matchedPath });
            }
            // When matchedPath is null, ResolveActionLabel receives "" and returns null.
            var actionLabel = ResolveActionLabel(currentBase, match.matchedPath ?? "");
            if (!string.IsNullOrEmpty(actionLabel))
            {
                segments.Add(new BreadcrumbSegment { Label = actionLabel, Path = null });
            }
            // The title segment is always present at this point, so [^1] always refers to an
            // element.
            segments[^1].IsLast = true;
            return segments;
        }
        /// <summary>给定任意 URI，返回它在 BuildMenuItems 里命中项的 (areaKey, area 名)。
        /// 用于子页（如 /management/system/user-edit/{guid}）反查所属业务区域以定位 Tab 缓存。
        /// 优先级：精确子菜单 Path > 带动作段剥离后的 Path > "/group/area" 两段兜底。
        /// 返回的 name 与 ResolveBreadcrumb 命中的中间段一致（即真实业务区域名，而非一级菜单标题）。</summary>
        public static (string? areaKey, string? areaName) ResolveOwnerMenu(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) return (null, null);
            var currentBase = "/" + uri.Trim('/').Split('?')[0];
            if (string.Equals(currentBase, "/", StringComparison.Ordinal)) return (null, null);

            // 第一次精确匹配（带完整 action 段，如 /edit/{guid}、/create 等）
            var (menuName, subMenuName, matchedPath) = ResolveMenuMatch(currentBase);
            // The key is lowercased so that different casings of one URI share one key. The name
            // prefers the sub-menu and falls back to the top-level name for leaf menus.
            if (matchedPath != null)
                return (matchedPath.ToLowerInvariant(), subMenuName ?? menuName);

            // 去掉动作段再匹配一次（编辑/新增/详情/审核/导入/导出/配置/打印/预览子页 → 列表父路由）
            var stripped = StripActionSegments(currentBase);
            // The retry runs only when stripping removed something. It catches keywords inside the
            // prefix. Example: "/x/edit/y" scores 0 against "/x/y", because "edit" is not "y" or
            // "y-…", but the stripped "/x/y" scores 4.
            if (stripped != null && !string.Equals(stripped, currentBase, StringComparison.OrdinalIgnoreCase))
            {
                var (mn2, sm2, mp2) = ResolveMenuMatch(stripped);
                if (mp2 != null)
                    return (mp2.ToLowerInvariant(), sm2 ?? mn2);
            }

            // 两段兜底：硬编码的页面（如 /management/organization、/management/system/profile 等），
            // 这些路由存在但菜单未注册，按约定取 /group/area 作为业务区域。
            return ResolveGroupArea(currentBase);
        }

        /// <summary>去掉 URI 中的动作段（edit/new/create/view/detail/copy/logs 等），
        /// 用于把子页剥离为列表父路由（再次调用 ResolveMenuMatch）。</summary>
        private static string? StripActionSegments(string uri)
        {
            // Keywords are removed wherever they occur, not only at the end, and the check ignores
            // case.
            var parts = uri.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            var kept = new List<string>(parts.Length);
            foreach (var seg in parts)
            {
                if (IsActionKeyword(seg)) continue;
                kept.Add(seg);
            }
            // The caller's equality check sees this unchanged input and skips its second match.
            if (kept.Count == parts.Length) return uri; // 没有可剥离段
            // Returns null when every segment is an action keyword.
            if (kept.Count == 0) return null;
            return "/" + string.Join('/', kept);
        }

        /// <summary>对未注册菜单但路由存在的页面（如 /management/system/profile 或
        /// /management/organization）取"/group/area" 作为业务区域；仅当 /group/area 是某个
        /// 已注册子菜单 Path 的前两段时生效。</summary>
        private static (string? areaKey, string? areaName) ResolveGroupArea(string uri)
        {
            // Fewer than two segments, such as "/login", cannot form a group/area pair.
            var parts = uri.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2) return (null, null);
            var menus = BuildMenuItems();
            // /group/area 必须是菜单里某条 Path 的前两段（避免误吞 /login、/pos/... 等独立段）
            foreach (var mi in menus)
            {
                // Leaf top-level menus have no children, so they are never considered here.
                foreach (var sub in mi.Children)
                {
                    var sp = sub.Path.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
                    if (sp.Length >= 2
                        && string.Equals(sp[0], parts[0], StringComparison.OrdinalIgnoreCase)
                        && string.Equals(sp[1], parts[1], StringComparison.OrdinalIgnoreCase))
                    {
                        // The first matching child in catalog order decides the result. The name
                        // returned is the top-level menu's Name, not the sub-menu's.
                        return ($"/{parts[0]}/{parts[1]}".ToLowerInvariant(), mi.Name);
                    }
                }
            }
            return (null, null);
        }

        /// <summary>
        /// A leaf top-level entry is scored on its own Path, and other entries on each child.
        /// Because the test is strictly greater, a tie keeps the earlier entry in catalog order,
        /// and a score of 0 never wins, so a URI with no match returns three nulls.
        /// </summary>
        private static (string? menuName, string? subMenuName, string? matchedPath) ResolveMenuMatch(string uri)
        {
            var menus = BuildMenuItems();
            var bestMenuName = (string?)null;
            var bestSubMenuName = (string?)null;
            var bestMatchedPath = (string?)null;
            var bestScore = 0;
            foreach (var menu in menus)
            {
                if (menu.Children.Count == 0 && !string.IsNullOrEmpty(menu.Path))
                {
                    var score = MatchScore(uri, menu.Path);
                    if (score > bestScore)
                    {
                        bestScore = score;
                        bestMenuName = menu.Name;
                        bestSubMenuName = null;
                        bestMatchedPath = menu.Path;
                    }
                    continue;
                }
                foreach (var sub in menu.Children)
                {
                    var score = MatchScore(uri, sub.Path);
                    if (score > bestScore)
                    {
                        bestScore = score;
                        bestMenuName = menu.Name;
                        bestSubMenuName = sub.Name;
                        bestMatchedPath = sub.Path;
                    }
                }
            }
            return (bestMenuName, bestSubMenuName, bestMatchedPath);
        }
        /// <summary>
        /// A full prefix match of n segments scores 2n, and a match whose last segment appears only
        /// as a "segment-" prefix scores 2n−1. Example: menu "/a/order" scores 4 for
        /// "/a/order/edit/1", 3 for "/a/order-detail/5", and 0 for "/a". Longer paths therefore
        /// win, and an exact match beats the hyphen form of the same length.
        /// </summary>
        private static int MatchScore(string uri, string menuPath)
        {
            var uriSegs = uri.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            var menuSegs = menuPath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            // An empty menu path, or one longer than the URI, can never be a prefix.
            if (menuSegs.Length == 0 || menuSegs.Length > uriSegs.Length) return 0;
            for (int i = 0; i < menuSegs.Length; i++)
            {
                if (!string.Equals(menuSegs[i], uriSegs[i], StringComparison.OrdinalIgnoreCase))
                {
                    if (i == menuSegs.Length - 1 && uriSegs[i].StartsWith(menuSegs[i] + "-", StringComparison.OrdinalIgnoreCase))
                        return menuSegs.Length * 2 - 1;
                    return 0;
                }
            }
            return menuSegs.Length * 2;
        }
        /// <summary>
        /// Only the segment count of matchedPath is used, because MatchScore has already aligned it
        /// as a prefix. Unknown extra segments such as ids are skipped, and the first recognised
        /// segment decides the label.
        /// </summary>
        private static string? ResolveActionLabel(string uri, string matchedPath)
        {
            if (string.IsNullOrEmpty(matchedPath)) return null;
            var matchedSegCount = matchedPath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries).Length;
            var uriSegs = uri.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (uriSegs.Length <= matchedSegCount) return null;
            var extraSegs = uriSegs.Skip(matchedSegCount).ToArray();
            for (int i = 0; i < extraSegs.Length; i++)
            {
                var seg = extraSegs[i].ToLowerInvariant();
                switch (seg)
                {
                    case "edit":
                        // "edit" followed by a non-keyword such as an id means editing an existing
                        // record ("编辑"). "edit" at the end, or followed by another keyword, is
                        // treated as creating ("新增"). Example: ".../edit/42" gives 编辑 and
                        // ".../edit" gives 新增.
                        return (i + 1 < extraSegs.Length && !IsActionKeyword(extraSegs[i + 1])) ? "编辑" : "新增";
                    case "create": case "new": case "add": return "新增";
                    case "view": case "detail": case "details": case "readonly": return "详情";
                    case "approval": case "audit": return "审核";
                    case "import": return "导入";
                    case "export": return "导出";
                    case "config": case "setting": case "settings": case "configure": return "设置";
                    case "print": return "打印";
                    case "preview": return "预览";
                    case "copy": return "复制";
                    case "logs": case "log": return "日志";
                }
                // Hyphenated forms are checked only after the exact keywords fail. seg is already
                // lowercased, so these prefix tests ignore case.
                if (seg.StartsWith("edit-")) return "编辑";
                if (seg.StartsWith("new-") || seg.StartsWith("create-") || seg.StartsWith("add-")) return "新增";
                if (seg.StartsWith("detail-") || seg.StartsWith("view-")) return "详情";
                if (seg.StartsWith("audit-")) return "审核";
                if (seg.StartsWith("import-")) return "导入";
                if (seg.StartsWith("export-")) return "导出";
                if (seg.StartsWith("config-") || seg.StartsWith("setting-") || seg.StartsWith("settings-")) return "设置";
                if (seg.StartsWith("print-")) return "打印";
                if (seg.StartsWith("preview-")) return "预览";
                if (seg.StartsWith("log-") || seg.StartsWith("logs-")) return "日志";
            }
            return null;
        }
        /// <summary>
        /// Matches exactly the same words as the exact cases in ResolveActionLabel, ignoring case.
        /// Hyphenated forms such as "edit-user" are not keywords, so StripActionSegments keeps
        /// them.
        /// </summary>
        private static bool IsActionKeyword(string seg)
        {
            var lower = seg.ToLowerInvariant();
            return lower is "edit" or "create" or "new" or "add" or "view" or "detail" or "details" or "readonly"
                or "approval" or "audit" or "import" or "export" or "config" or "configure" or "setting" or "settings"
                or "print" or "preview" or "copy" or "logs" or "log";
        }
        private static string? ResolveFallbackLabel(string uri)
        {
            // Only the first segment is used. Roots outside the four listed give null, which
            // leaves the breadcrumb empty.
            var firstSeg = uri.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (string.IsNullOrEmpty(firstSeg)) return null;
            return firstSeg.ToLowerInvariant() switch
            {
                "management" => "管理后台",
                "common" => "通用",
                "pos" => "收银端",
                "login" => "登录",
                _ => null,
            };
        }
    }

    /// <summary>消息级别（小写名即样式后缀 app-msg-info / -warning / -error）</summary>
    public enum AppMessageLevel { Info, Warning, Error }

    /// <summary>统一消息服务</summary>
    public class AppMessageItem
    {
        /// <summary>
        /// A new GUID without hyphens that Dismiss uses to remove this exact item.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public string Content { get; set; } = string.Empty;
        public AppMessageLevel Level { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        /// <summary>
        /// ErrorBar and the error fallback set this to 0 and other banners to 8 or 5; this class
        /// only stores the value and never acts on it.
        /// </summary>
        public int AutoDismissSeconds { get; set; }
    }
    /// <summary>
    /// Both Ant services are optional. Without the modal service, confirmations return false and
    /// popups become banner items. Without the message service, Success shows nothing.
    /// </summary>
    public class AppMessageService
    {
        private readonly AntDesign.MessageService? AntMessage;
        private readonly AntDesign.ModalService? AntModal;

        /// <summary>
        /// Raised after every change to the banner list, outside the lock, on the calling thread.
        /// </summary>
        public event Action? OnChange;

        public IReadOnlyList<AppMessageItem> Messages
        {
            // Returns a copy taken under the lock, so readers can enumerate it while other threads
            // add or dismiss items.
            get { lock (SyncLock) return MessageItems.ToList().AsReadOnly(); }
        }
        private readonly List<AppMessageItem> MessageItems = new();
        private readonly object SyncLock = new();
        /// <summary>
        /// Holds "level|content" keys for popups currently on screen, so the same message is not
        /// stacked twice.
        /// </summary>
        private readonly HashSet<string> OpenPopupKeys = new();

        public AppMessageService(AntDesign.MessageService? antMessage = null, AntDesign.ModalService? antModal = null)
        {
            this.AntMessage = antMessage;
            this.AntModal = antModal;
        }
        /// <summary>删除确认——返回 true 表示用户确认</summary>
        public async Task<bool> ConfirmDeleteAsync(string content, string title = "确认删除")
        {
            // With no modal service, the caller sees the same result as a cancel and performs no
            // write.
            if (AntModal == null) return false;
            // Mask clicks and the Esc key are turned off, so the dialog closes only through its
            // two buttons.
            return await AntModal.ConfirmAsync(new AntDesign.ConfirmOptions
            {
                Title = title,
                Content = content,
                OkText = "确认删除",
                CancelText = "取消",
                OkType = "danger",
                Centered = true,
                MaskClosable = false,
                Keyboard = false,
            });
        }
        /// <summary>带确认框的操作确认(更新/作废/下载文档等)——返回 true 表示用户确认执行;
        /// 取消返回 false,调用方不执行任何写操作。默认 primary 色确认按钮。</summary>
        public async Task<bool> ConfirmAsync(string content, string title = "请确认", string okText = "确定", string cancelText = "取消", string okType = "primary")
        {
            if (AntModal == null) return false;
            return await AntModal.ConfirmAsync(new AntDesign.ConfirmOptions
            {
                Title = title,
                Content = content,
                OkText = okText,
                CancelText = cancelText,
                OkType = okType,
                Centered = true,
                MaskClosable = false,
                Keyboard = false,
            });
        }
        /// <summary>
        /// Only a transient toast; there is no banner fallback when the message service is absent.
        /// </summary>
        public Task Success(string content)
        {
            if (AntMessage != null) AntMessage.Success(content);
            return Task.CompletedTask;
        }
        public Task Error(string content)
        {
            ShowPopup(AppMessageLevel.Error, content);
            return Task.CompletedTask;
        }
        public Task Warning(string content)
        {
            ShowPopup(AppMessageLevel.Warning, content);
            return Task.CompletedTask;
        }
        public Task Info(string content)
        {
            ShowPopup(AppMessageLevel.Info, content);
            return Task.CompletedTask;
        }

        /// <summary>持久横幅提示(红色/错误)——切换菜单仍可见,手动关闭,用于不需要弹窗强打断的错误场景。</summary>
        public Task ErrorBar(string content)
        {
            AddMessage(new AppMessageItem { Level = AppMessageLevel.Error, Content = content, AutoDismissSeconds = 0 });
            return Task.CompletedTask;
        }
        /// <summary>持久横幅提示(橙色/警告)——8秒自动消失。</summary>
        public Task WarningBar(string content)
        {
            AddMessage(new AppMessageItem { Level = AppMessageLevel.Warning, Content = content, AutoDismissSeconds = 8 });
            return Task.CompletedTask;
        }
        /// <summary>持久横幅提示(蓝色/信息)——5秒自动消失。</summary>
        public Task InfoBar(string content)
        {
            AddMessage(new AppMessageItem { Level = AppMessageLevel.Info, Content = content, AutoDismissSeconds = 5 });
            return Task.CompletedTask;
        }
        /// <summary>弹窗提示 - 居中显示，需要点击关闭才消失</summary>
        private void ShowPopup(AppMessageLevel level, string content)
        {
            if (AntModal == null)
            {
                // In the banner fallback, errors stay until dismissed (0) and warnings and info
                // get 8 seconds.
                AddMessage(new AppMessageItem { Level = level, Content = content, AutoDismissSeconds = level == AppMessageLevel.Error ? 0 : 8 });
                return;
            }

            var key = $"{level}|{content}";
            lock (SyncLock)
            {
                // If HashSet.Add returns false, an identical popup is already open and this call
                // is dropped.
                if (!OpenPopupKeys.Add(key)) return;
            }

            // Fire-and-forget, so the caller's Task completes before the dialog closes, and
            // failures are handled inside ShowPopupCoreAsync.
            _ = ShowPopupCoreAsync(level, content, key);
        }

        private async Task ShowPopupCoreAsync(AppMessageLevel level, string content, string key)
        {
            try
            {
                if (AntModal == null) return;
                var opts = new AntDesign.ConfirmOptions
                {
                    Title = level == AppMessageLevel.Error ? "错误" : "提示",
                    Content = content,
                    OkText = "确定",
                    Centered = true,
                };
                switch (level)
                {
                    case AppMessageLevel.Warning:
                        await AntModal.WarningAsync(opts);
                        break;
                    case AppMessageLevel.Error:
                        await AntModal.ErrorAsync(opts);
                        break;
                    default:
                        await AntModal.InfoAsync(opts);
                        break;
                }
            }
            catch
            {
                // 弹窗失败不影响业务，忽略即可。
            }
            finally
            {
                lock (SyncLock)
                {
                    // The key is released on close or on failure, so the same message can pop up
                    // again later.
                    OpenPopupKeys.Remove(key);
                }
            }
        }
        public void Dismiss(string id)
        {
            // An unknown id removes nothing but still raises OnChange.
            lock (SyncLock) MessageItems.RemoveAll(m => m.Id == id);
            OnChange?.Invoke();
        }
        public void Clear()
        {
            lock (SyncLock) MessageItems.Clear();
            OnChange?.Invoke();
        }
        /// <summary>
        /// Keeps at most 8 banners. When full, the oldest are removed from the front first, so
        /// adding a ninth drops index 0.
        /// </summary>
        private void AddMessage(AppMessageItem message)
        {
            lock (SyncLock)
            {
                const int maxCount = 8;
                while (MessageItems.Count >= maxCount) MessageItems.RemoveAt(0);
                MessageItems.Add(message);
            }
            OnChange?.Invoke();
        }
    }

    /// <summary>将 Blazor 组件使用的颜色字符串映射为 BootstrapBlazor Color 枚举</summary>
    public static class ColorMapper
    {
        /// <summary>
        /// Matching ignores case. null and unknown names give Color.None, and several names share
        /// one colour, such as blue, geekblue and cyan all giving Info.
        /// </summary>
        public static BootstrapBlazor.Components.Color FromString(string? color)
            => (color?.ToLowerInvariant()) switch
            {
                "blue" or "geekblue" => BootstrapBlazor.Components.Color.Info,
                "green" or "success" => BootstrapBlazor.Components.Color.Success,
                "red" or "danger" => BootstrapBlazor.Components.Color.Danger,
                "gold" or "warning" or "orange" => BootstrapBlazor.Components.Color.Warning,
                "magenta" or "purple" => BootstrapBlazor.Components.Color.Secondary,
                "cyan" => BootstrapBlazor.Components.Color.Info,
                "grey" or "gray" or "default" => BootstrapBlazor.Components.Color.Secondary,
                _ => BootstrapBlazor.Components.Color.None,
            };
    }

    /// <summary>页面DatePicker默认时间初始化服务（D029）</summary>
    public class DateInitService
    {
        /// <summary>
        /// These strings are the values read from the DefaultQueryDateRange data parameter and
        /// offered through Options.
        /// </summary>
        public const string OptThisMonth = "ThisMonth";
        public const string Opt1Month = "1Month";
        public const string Opt3Months = "3Months";
        public const string Opt6Months = "6Months";
        public const string Opt12Months = "12Months";
        private readonly Jalvanor.Erp.Dals.DataParamDal DataParamDal;
        private readonly Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser CurrentUser;
        /// <summary>
        /// Scoped to this instance: it is filled on the first GetCurrentOption call and kept until
        /// InvalidateCache clears it.
        /// </summary>
        private string? CachedOption;

        public DateInitService(Jalvanor.Erp.Dals.DataParamDal dataParamDal, Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser currentUser)
        {
            this.DataParamDal = dataParamDal;
            this.CurrentUser = currentUser;
        }

        /// <summary>获取当前配置的选项值，未配置时默认为 1 个月</summary>
        public string GetCurrentOption()
        {
            if (!string.IsNullOrEmpty(CachedOption))
                return CachedOption;
            // A missing tenant id becomes the all-zero GUID string before the lookup.
            var tenantId = CurrentUser.TenantId ?? Guid.Empty.ToString();
            var code = Jalvanor.Erp.Models.Common.Definitions.DbConstDefinitionDataParamCode.DefaultQueryDateRange;
            var list = DataParamDal.GetDataParamsByCodes(tenantId, new[] { code });
            // An empty result or a null value both lead to the one-month default below.
            string? value = list.Count > 0 ? list[0].Value : "";
            var result = value ?? "";
            if (string.IsNullOrWhiteSpace(result)) result = Opt1Month;
            // An unrecognised stored value is cached as it is, and GetDefaultStart treats it as
            // one month.
            CachedOption = result;
            return result;
        }
        public DateTime GetDefaultStart()
        {
            var now = DateTime.Now;
            // now.Date drops the time, so rolling ranges start at midnight. AddMonths clamps the
            // day to the target month's length. ThisMonth starts at midnight on the 1st.
            return GetCurrentOption() switch
            {
                OptThisMonth => new DateTime(now.Year, now.Month, 1),
                Opt1Month => now.Date.AddMonths(-1),
                Opt3Months => now.Date.AddMonths(-3),
                Opt6Months => now.Date.AddMonths(-6),
                Opt12Months => now.Date.AddMonths(-12),
                _ => now.Date.AddMonths(-1),
            };
        }
        public DateTime GetDefaultEnd()
        {
            // 截止时间固定为当天 23:59:59
            return DateTime.Today.AddDays(1).AddSeconds(-1);
        }

        /// <summary>固定"当月"日期范围：当月1日 ~ 今日 23:59:59（不受 DataParam 配置影响）</summary>
        public static DateTime GetMonthStart() => new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        public static DateTime GetTodayEnd() => DateTime.Today.AddDays(1).AddSeconds(-1);
        public (DateTime start, DateTime end) GetDefaultRange() => (GetDefaultStart(), GetDefaultEnd());
        public void InvalidateCache() { this.CachedOption = null; }
        /// <summary>
        /// Value/text pairs for a selector. Each value is one of the option constants above.
        /// </summary>
        public static readonly IReadOnlyList<(string Value, string Text)> Options = new List<(string, string)>
        {
            (OptThisMonth, "本月"),
            (Opt1Month, "1个月"),
            (Opt3Months, "3个月"),
            (Opt6Months, "6个月"),
            (Opt12Months, "12个月"),
        };
    }

    /// <summary>开发者模式服务  注册到DI供全局页面注入</summary>
    public class DeveloperModeService : Jalvanor.Erp.Models.Common.Interfaces.IDeveloperModeService
    {
        /// <summary>开发者模式是否已启用</summary>
        public bool IsEnabled
        {
            // The setting is read from registry config on every access, with no caching. A missing
            // setting, a null Enabled or any exception gives false.
            get
            {
                try
                {
                    var dev = Jalvanor.Erp.CommonUtils.RegistryConfig<Jalvanor.Erp.Models.Dtos.DeveloperSettingDto>.Get("DeveloperSetting");
                    return dev?.Enabled == true;
                }
                catch { return false; }
            }
        }
    }
}
