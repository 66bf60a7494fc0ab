using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.ShellApi;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Controllers;
using Jalvanor.Erp.Windows.Service.Services.Print;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.DataPort;

/// <summary>
/// The print buttons that go to the desktop shell's report printing (goods and supplier first approval, drug recall) name
/// only a module: the shell asks the template-default call for its template and loads it from its Resources/ReportTemplates.
/// </summary>
[Collection("SalesSideDb")]
public class PrintTemplateSeedTests(SalesSideDb db)
{
    [Fact]
    public void A_new_database_has_each_modules_default_template_and_the_shell_ships_it()
    {
        var context = new SalesSideDb.TestSystemContext(db.TenantId);
        var controller = new ShellDataApiController(OrmDb.Instance.Fsql, new YbCallLogDal(), db.User, context,
            new PosReceiptTemplateBll(new PosReceiptTemplateDal()), new ReceiptRenderService(context));
        var shipped = Path.Combine(new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Parent!.Parent!.Parent!.Parent!.FullName,
            "002_JalvanorErpWindows", "Resources", "ReportTemplates");

        foreach (var module in new[] { ConstDefinition.PrintTemplateModuleGoodsFirstApv, ConstDefinition.PrintTemplateModuleEntpFirstApv, ConstDefinition.PrintTemplateModuleDrugRecall })
        {
            var template = controller.GetDefaultPrintTemplate(new ShellPrintTemplateInput { ModuleName = module }).Value!;
            Assert.True(template.Found, module);
            Assert.True(File.Exists(Path.Combine(shipped, template.TemplateFileName)), template.TemplateFileName);
        }
    }
}
