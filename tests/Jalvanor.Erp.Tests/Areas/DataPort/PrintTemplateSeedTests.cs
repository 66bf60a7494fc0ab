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
        var root = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        var shipped = Path.Combine(root, "002_JalvanorErpWindows", "Resources", "ReportTemplates");
        // What the insurance channels register for every receipt and for the refund (RegisterData: columns under the property names).
        var insurance = new Dictionary<string, Dictionary<string, Type>> {
            [ConstDefinition.PrintTemplateModuleYbReceipt] = new() { ["结算信息"] = typeof(setlinfo_2102), ["定点信息"] = typeof(print_entinfo), ["明细分割信息"] = typeof(print_detlcutinfo_2102) },
            [ConstDefinition.PrintTemplateModuleYbReturnReceipt] = new() { ["结算信息"] = typeof(setlinfo_2102), ["定点信息"] = typeof(print_entinfo), ["参保信息"] = typeof(insuinfo_print) } };
        // 主单/明细 carry the aliases the shell's handler gives them (RegisterDataSource(report, …, "主单", …, { { "Property", "别名" } … })) in the method the module is bound by.
        var handlers = Directory.GetFiles(Path.Combine(root, "002_JalvanorErpWindows", "src", "Busi", "WebBridge", "Handlers"), "*.cs").Select(File.ReadAllText).Where(c => c.Contains("RegisterDataSource(report")).ToList();
        IEnumerable<string> Registered(string module, string source)
        {
            if (insurance.TryGetValue(module, out var types)) return types.GetValueOrDefault(source)?.GetProperties().Select(p => p.Name) ?? [];
            var name = Regex.Escape("ConstDefinition." + typeof(ConstDefinition).GetProperties().First(p => p.Name.StartsWith("PrintTemplateModule") && (string?)p.GetValue(null) == module).Name) + @"\b";
            var code = handlers.Single(c => Regex.IsMatch(c, name));
            var bind = Regex.Match(code, name + @"\).*\s*return (\w+)\(");
            if (bind.Success) code = Regex.Match(code, $@"private bool {bind.Groups[1].Value}\(.*?(?=private|#endregion)", RegexOptions.Singleline).Value;
            var call = Regex.Match(code, $@"RegisterDataSource\(report, [^;]*?""{source}"".*?\}}\);", RegexOptions.Singleline).Value;
            return Regex.Matches(call, @"\{\s*""\w+"",\s*""([^""]+)""\s*\}").Select(m => m.Groups[1].Value);
        }

        var modules = new[] { ConstDefinition.PrintTemplateModuleGoodsFirstApv, ConstDefinition.PrintTemplateModuleEntpFirstApv, ConstDefinition.PrintTemplateModuleDrugRecall,
            ConstDefinition.PrintTemplateModuleCleaningInspection, ConstDefinition.PrintTemplateModuleDeviceRegister, ConstDefinition.PrintTemplateModuleSaleReturnReceipt,
            ConstDefinition.PrintTemplateModuleYbReceipt, ConstDefinition.PrintTemplateModuleYbReturnReceipt }.Select(m => (m, (Guid?)null));
        // 打印设置's 设为默认 on the 小票式 rows (and back to the 结算单): the shell then loads that row's file.
        var picked = new[] { DbConstDefinitionDefault.PrintTemplateYbReceipt_XiaoPiao.Id, DbConstDefinitionDefault.PrintTemplateYbReceipt_ManBing.Id, DbConstDefinitionDefault.PrintTemplateYbReceipt.Id }
            .Select(id => (ConstDefinition.PrintTemplateModuleYbReceipt, (Guid?)id));
        var loaded = new List<string>();
        foreach (var (module, row) in modules.Concat(picked))
        {
            if (row != null) new PrintSettingDal(db.User).SetDefaultPrintSetting(module, row.Value);
            var template = controller.GetDefaultPrintTemplate(new ShellPrintTemplateInput { ModuleName = module }).Value!;
            Assert.True(template.Found, module);
            Assert.True(File.Exists(Path.Combine(shipped, template.TemplateFileName)), template.TemplateFileName);
            loaded.Add(template.TemplateFileName);
            var xml = XDocument.Load(Path.Combine(shipped, template.TemplateFileName)).ToString();
            foreach (Match field in Regex.Matches(xml, @"\[([^\[\].]+)\.([^\[\]]+)\]"))
                Assert.True(Registered(module, field.Groups[1].Value).Contains(field.Groups[2].Value), $"{template.TemplateFileName}: {field.Value}");
        }
        Assert.Equal(Directory.GetFiles(shipped, "*.frx").Select(Path.GetFileName).Order(), loaded.Distinct().Order());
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
