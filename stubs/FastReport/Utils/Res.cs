// Stand-in for FastReport (not served by the registry): the UI-language resources; the locale file is only noted.
namespace FastReport.Utils
{
    public static class Res
    {
        public static string LocaleFile { get; private set; }

        public static void LoadLocale(string fileName) => LocaleFile = fileName;
    }
}
