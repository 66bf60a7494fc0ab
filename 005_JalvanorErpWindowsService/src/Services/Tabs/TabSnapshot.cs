/*
 * Persistable form of a tab: key, title, URL and pin flag, without page types.
 */
namespace Jalvanor.Erp.Windows.Service.Services.Tabs
{
    public class TabSnapshot
    {
        public string Key { get; set; } = "";
        public string Title { get; set; } = "";
        public string Url { get; set; } = "";
        public bool IsPinned { get; set; }
    }
}
