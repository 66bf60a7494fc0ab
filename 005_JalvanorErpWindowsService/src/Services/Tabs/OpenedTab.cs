/*
 * State of one workspace tab: its area key, title and shown URL. It also holds the area's own page
 * and an optional overlay page, each with route parameters and a refresh counter, plus a pin flag.
 */
using System;
namespace Jalvanor.Erp.Windows.Service.Services.Tabs
{
    public class OpenedTab
    {
        public string Key { get; set; } = "";
        public string Title { get; set; } = "";
        public string CurrentUrl { get; set; } = "";
        public Type? MenuPageType { get; set; }
        public System.Collections.Generic.IDictionary<string, object?>? MenuPageParameters { get; set; }
        public int MenuPageRefreshNonce { get; set; }
        public string? OverlayUrl { get; set; }
        public Type? OverlayPageType { get; set; }
        public System.Collections.Generic.IDictionary<string, object?>? OverlayPageParameters { get; set; }
        public int OverlayPageRefreshNonce { get; set; }
        public bool IsPinned { get; set; }
        /// <summary>
        /// False for tabs rebuilt from snapshots until a page is routed into them.
        /// </summary>
        public bool IsLoaded => MenuPageType != null || OverlayPageType != null;
        public bool IsOverlayActive => OverlayPageType != null;
    }
}
