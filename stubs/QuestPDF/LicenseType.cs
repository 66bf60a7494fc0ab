// Stand-in for QuestPDF (not served by the registry): the licence kinds an application declares.
namespace QuestPDF.Infrastructure;

public enum LicenseType
{
    Community,
    Professional,
    Enterprise
}
