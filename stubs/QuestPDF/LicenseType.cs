// Stand-in for QuestPDF (not served): the licence kinds an application declares.
namespace QuestPDF.Infrastructure;

public enum LicenseType
{
    Community,
    Professional,
    Enterprise
}
