// Stand-in for QuestPDF (not served): the global settings class.
using QuestPDF.Infrastructure;

namespace QuestPDF;

public static class Settings
{
    /// <summary>Licence the application declares for the library.</summary>
    public static LicenseType? License { get; set; }
}
