using System.Text.RegularExpressions;
using System.Xml.Linq;
using Jalvanor.Erp.Blls;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Dals.Medical;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.ShellApi;
using Jalvanor.Erp.Models.YiBao.SdkDto;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Controllers;
using Jalvanor.Erp.Windows.Service.Services.Print;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.DataPort;

/// <summary>
/// The print buttons that go to the desktop shell's report printing (goods and supplier first approval, drug recall,
/// sanitation check, device register, the POS return receipt) name only a module: the shell asks the template-default call
/// for its template and loads it from its Resources/ReportTemplates; the insurance channels load their receipts from there by name.
/// </summary>
[Collection("SalesSideDb")]
public class PrintTemplateSeedTests(SalesSideDb db)
{
    private ShellDataApiController Controller()
    {
        var context = new SalesSideDb.TestSystemContext(db.TenantId);
        return new ShellDataApiController(OrmDb.Instance.Fsql, new YbCallLogDal(), db.User, context,
            new PosReceiptTemplateBll(new PosReceiptTemplateDal()), new ReceiptRenderService(context));
    }

    [Fact]
    public void A_new_database_has_each_modules_default_template_and_the_shell_ships_it()
    {
        var controller = Controller();
        var shipped = Path.Combine(new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Parent!.Parent!.Parent!.Parent!.FullName,
            "002_JalvanorErpWindows", "Resources", "ReportTemplates");
        // What the insurance channels register (RegisterData: columns under the property names); 主单/明细 carry the shell's aliases.
        var registered = new Dictionary<string, Type> { ["结算信息"] = typeof(setlinfo_2102), ["定点信息"] = typeof(print_entinfo),
            ["明细分割信息"] = typeof(print_detlcutinfo_2102), ["参保信息"] = typeof(insuinfo_print) };

        foreach (var module in new[] { ConstDefinition.PrintTemplateModuleGoodsFirstApv, ConstDefinition.PrintTemplateModuleEntpFirstApv, ConstDefinition.PrintTemplateModuleDrugRecall,
            ConstDefinition.PrintTemplateModuleCleaningInspection, ConstDefinition.PrintTemplateModuleDeviceRegister, ConstDefinition.PrintTemplateModuleSaleReturnReceipt,
            ConstDefinition.PrintTemplateModuleYbReceipt, ConstDefinition.PrintTemplateModuleYbReturnReceipt })
        {
            var template = controller.GetDefaultPrintTemplate(new ShellPrintTemplateInput { ModuleName = module }).Value!;
            Assert.True(template.Found, module);
            Assert.True(File.Exists(Path.Combine(shipped, template.TemplateFileName)), template.TemplateFileName);
            var xml = XDocument.Load(Path.Combine(shipped, template.TemplateFileName)).ToString();
            foreach (Match field in Regex.Matches(xml, @"\[([^\[\].]+)\.(\w+)\]").Where(m => m.Groups[1].Value is not ("主单" or "明细")))
                Assert.NotNull(registered[field.Groups[1].Value].GetProperty(field.Groups[2].Value));
        }
    }

    /// <summary>商品首营's 打印: the shell's data for a saved approval table carries the goods record's name and spec.</summary>
    [Fact]
    public void The_goods_first_approval_print_data_has_the_goods_name_and_spec()
    {
        var code = Guid.NewGuid().ToString("N")[..8];
        OrmDb.Instance.Fsql.Insert(new GoodsBaseinfoEntity { Id = Guid.NewGuid(), TenantId = db.TenantId, GoodCode = code, GoodName = "阿莫西林胶囊", Spec = "0.25g*24粒", State = GoodsStatus.Normal }).ExecuteAffrows();
        var dal = new GoodsFirstApvtableDal();
        dal.Create(new BaseParam<GoodsFirstApvtableDto>(new GoodsFirstApvtableDto { GoodCode = code, BusinessView = "同意经营" }) { TenantId = db.TenantId });

        var row = Assert.Single(Controller().GetGoodsFirstApvPrint(new ShellPrintByGoodCodesInput { GoodCodes = new() { code, "NO-SUCH" } }, dal).Value!.Main);
        Assert.Equal(("阿莫西林胶囊", "0.25g*24粒", "同意经营"), (row.GoodName, row.Spec, row.BusinessView));
    }
}
