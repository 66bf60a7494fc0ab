/*
 * Keeps a session's tabs, one per owning menu area, in a case-insensitive map plus an Order list
 * that fixes display order. OpenOrActivate maps each navigation to its area tab, either as the
 * area's own page or as an overlay page on top of it. Close, RefreshActive and RestoreSnapshots
 * change the same state, and state changes raise OnChanged for the UI. At most MaxTabs tabs exist,
 * and dashboard tabs are created pinned.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Jalvanor.Erp.Windows.Service.Services.Tabs
{
    public class TabManagerService
    {
        public const int MaxTabs = 10;
        public const string DashboardPath = "/dashboard";
        private readonly Dictionary<string, OpenedTab> Tabs = new Dictionary<string, OpenedTab>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> Order = new List<string>();
        /// <summary>
        /// Built fresh on each read, in Order sequence, skipping keys missing from the map.
        /// </summary>
        public IReadOnlyList<OpenedTab> OpenedTabs => Order.Where(key => Tabs.TryGetValue(key, out _)).Select(key => Tabs[key]).ToList();
        public string? ActiveKey { get; private set; }
        public OpenedTab? ActiveTab => ActiveKey != null && Tabs.TryGetValue(ActiveKey, out var t) ? t : null;
        public event System.Action? OnChanged;
        public OpenTabResult OpenOrActivate(Microsoft.AspNetCore.Components.RouteData routeData, string fullUrl)
        {
            string key = NormalizeKey(fullUrl);
            // The root path opens no tab.
            if (key == "/") return OpenTabResult.Allowed;
            var owner = AppMenuRegistry.ResolveOwnerMenu(key);
            string? ownerKey = owner.areaKey;
            string? ownerTitle = owner.areaName;
            // URLs outside any known menu area are allowed but get no tab.
            if (ownerKey == null) return OpenTabResult.Allowed;
            string plateKey = ownerKey;
            bool isOwner = string.Equals(key, plateKey, StringComparison.OrdinalIgnoreCase);
            if (!Tabs.TryGetValue(plateKey, out var tab))
            {
                // With 10 tabs open, a new area is refused, and the caller is sent back to the
                // active tab's URL, or to the dashboard when none is active.
                if (Tabs.Count >= MaxTabs)
                {
                    string redirect = ActiveTab?.CurrentUrl ?? DashboardPath;
                    return OpenTabResult.Reject($"标签页已达上限（最多 {MaxTabs} 个），请先关闭部分标签后再打开新页面。", redirect);
                }
                tab = new OpenedTab
                {
                    Key = plateKey,
                    Title = string.IsNullOrWhiteSpace(ownerTitle) ? plateKey : ownerTitle!,
                    CurrentUrl = fullUrl,
                    IsPinned = string.Equals(plateKey, DashboardPath, StringComparison.OrdinalIgnoreCase)
                };
                Tabs[plateKey] = tab; Order.Add(plateKey);
            }
            tab.CurrentUrl = fullUrl;
            if (isOwner)
            {
                // The area page type and its route parameters are captured only on the first
                // visit. Later visits to the area root reuse them and just drop any overlay.
                if (tab.MenuPageType == null)
                {
                    tab.MenuPageType = routeData.PageType;
                    tab.MenuPageParameters = BuildParameters(routeData.RouteValues);
                }
                tab.OverlayUrl = null; tab.OverlayPageType = null; tab.OverlayPageParameters = null;
            }
            else
            {
                // Any other URL in the area replaces the overlay. For example, under area key
                // /sales, visiting /sales/orders/5 keeps the /sales page and shows the orders page
                // over it.
                tab.OverlayUrl = key; tab.OverlayPageType = routeData.PageType; tab.OverlayPageParameters = BuildParameters(routeData.RouteValues);
            }
            ActiveKey = plateKey; OnChanged?.Invoke(); return OpenTabResult.Allowed;
        }
        public string? Close(string key)
        {
            // Unknown and pinned tabs are not closed. A null result means no navigation is needed.
            if (!Tabs.TryGetValue(key, out var tab) || tab.IsPinned) return null;
            bool wasActive = string.Equals(ActiveKey, key, StringComparison.OrdinalIgnoreCase);
            int idx = Order.IndexOf(tab.Key);
            Tabs.Remove(key); if (idx >= 0) Order.RemoveAt(idx);
            if (!wasActive) { OnChanged?.Invoke(); return null; }
            string redirect;
            if (Order.Count == 0) { ActiveKey = null; redirect = DashboardPath; }
            else
            {
                // The left neighbour becomes active, or the new first tab when the closed one was
                // first. With order a,b,c, closing active b activates a, and closing active a
                // activates b.
                int newIdx = Math.Max(0, idx - 1);
                if (newIdx >= Order.Count) newIdx = Order.Count - 1;
                var neighbor = Tabs[Order[newIdx]];
                ActiveKey = neighbor.Key; redirect = neighbor.CurrentUrl;
            }
            OnChanged?.Invoke(); return redirect;
        }
        public void RefreshActive()
        {
            var tab = ActiveTab; if (tab == null) return;
            if (tab.IsOverlayActive) tab.OverlayPageRefreshNonce++; else tab.MenuPageRefreshNonce++;
            OnChanged?.Invoke();
        }
        /// <summary>
        /// Page types and parameters are not exported, so restored tabs stay unloaded until
        /// visited.
        /// </summary>
        public TabSnapshot[] ExportSnapshots() => Order.Select(key => { var tab = Tabs[key]; return new TabSnapshot { Key = tab.Key, Title = tab.Title, Url = tab.CurrentUrl, IsPinned = tab.IsPinned }; }).ToArray();
        public void RestoreSnapshots(IEnumerable<TabSnapshot> snapshots)
        {
            bool added = false;
            foreach (var snap in snapshots)
            {
                // Keys from a snapshot are only lower-cased. A missing key is derived from the
                // snapshot's URL with NormalizeKey.
                string key = string.IsNullOrWhiteSpace(snap.Key) ? NormalizeKey(snap.Url) : snap.Key.ToLowerInvariant();
                if (Tabs.ContainsKey(key)) continue;
                // Tabs already open are skipped, and restoring stops at MaxTabs. OnChanged fires
                // once, and only if something was added.
                if (Tabs.Count >= MaxTabs) break;
                Tabs[key] = new OpenedTab
                {
                    Key = key,
                    Title = string.IsNullOrWhiteSpace(snap.Title) ? ResolveFallbackTitle(key) : snap.Title,
                    CurrentUrl = snap.Url,
                    IsPinned = snap.IsPinned || string.Equals(key, DashboardPath, StringComparison.OrdinalIgnoreCase)
                };
                Order.Add(key); added = true;
            }
            if (added) OnChanged?.Invoke();
        }
        public static string NormalizeKey(string? fullUrl)
        {
            if (string.IsNullOrWhiteSpace(fullUrl)) return "/";
            string path = fullUrl;
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri)) path = uri.AbsolutePath;
            int q = path.IndexOf('?'); if (q >= 0) path = path.Substring(0, q);
            int f = path.IndexOf('#'); if (f >= 0) path = path.Substring(0, f);
            path = path.Trim();
            if (path.Length == 0 || path == "/") return "/";
            return ("/" + path.Trim('/')).ToLowerInvariant();
        }
        private static string ResolveFallbackTitle(string key)
        {
            if (string.Equals(key, DashboardPath, StringComparison.OrdinalIgnoreCase)) return "工作台";
            var owner = AppMenuRegistry.ResolveOwnerMenu(key);
            return owner.areaName ?? key;
        }
        private static IDictionary<string, object?>? BuildParameters(IReadOnlyDictionary<string, object?>? routeValues)
        {
            // Null route values are dropped, and an empty result comes back as null.
            if (routeValues == null || routeValues.Count == 0) return null;
            var dict = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in routeValues) { if (kv.Value != null) dict[kv.Key] = kv.Value; }
            return dict.Count == 0 ? null : dict;
        }
    }
}
