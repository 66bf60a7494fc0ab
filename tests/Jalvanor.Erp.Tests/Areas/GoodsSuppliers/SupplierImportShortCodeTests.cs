using System.Reflection;
using ClosedXML.Excel;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.DataPort;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Tests.Dals.SalesSide;
using Jalvanor.Erp.Windows.Service.Pages.Management.Supplier;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Services.DataPort;
using Melvonor.Mis.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Jalvanor.Erp.Tests.Areas.GoodsSuppliers;

/// <summary>
/// Suppliers imported through the import wizard's service (供货商资料) and saved on the supplier edit page, with
/// the services RunNormalMode registers.
/// </summary>
[Collection("SalesSideDb")]
public sealed class SupplierImportShortCodeTests : IDisposable
{
    private readonly SalesSideDb db;
    private readonly ServiceProvider root;
    private readonly IServiceScope scope;

    public SupplierImportShortCodeTests(SalesSideDb db)
    {
        this.db = db;
        var services = new ServiceCollection().AddLogging();
        Program.AddNormalModeServices(services, new ConfigurationBuilder().Build());
        services.AddSingleton<ICurrentUser>(db.User);
        root = services.BuildServiceProvider();
        scope = root.CreateScope();
    }

    public void Dispose()
    {
        scope.Dispose();
        root.Dispose();
    }

    private sealed class Navigation : NavigationManager
    {
        public Navigation() => Initialize("http://127.0.0.1/", "http://127.0.0.1/management/supplier/edit");
        protected override void NavigateToCore(string uri, NavigationOptions options) => Uri = ToAbsoluteUri(uri).ToString();
    }

    [Fact]
    public async Task A_supplier_file_imports_the_good_row_and_refuses_the_row_without_a_name()
    {
        var service = scope.ServiceProvider.GetRequiredService<DataImportService>();
        // The template the wizard offers for 供货商资料, filled in as a user would.
        using var book = new XLWorkbook(new MemoryStream(service.BuildTemplate(ImportTargetType.Supplier)));
        var sheet = book.Worksheet(1);
        var headers = sheet.Row(1).CellsUsed().ToDictionary(c => c.GetString().Trim('*', ' '), c => c.Address.ColumnNumber);
        sheet.Cell(2, headers["供货商编码"]).Value = "I0001";
        sheet.Cell(2, headers["供货商名称"]).Value = "上药控股有限公司";
        sheet.Cell(2, headers["企业联系电话"]).Value = "021-12345678";
        sheet.Cell(3, headers["供货商编码"]).Value = "I0002";
        var file = new MemoryStream();
        book.SaveAs(file);
        file.Position = 0;

        var parsed = await service.ParseAsync(file, ImportTargetType.Supplier, "suppliers.xlsx");
        var result = await service.ExecuteAsync(new DataImportService.ImportRequest
        {
            TargetType = ImportTargetType.Supplier, FileName = "suppliers.xlsx", FileHash = parsed.FileHash, FileSize = parsed.FileSize,
            Headers = parsed.Headers, Rows = parsed.Rows, Mapping = parsed.AutoMapping, Strategy = ImportConflictStrategy.UpsertSkip
        });

        Assert.Equal((1, 1), (result.SuccessCount, result.FailedCount));
        Assert.Contains("供货商名称", result.Rows.Single(r => r.Status == ImportRowStatus.Failed).ErrorMessage);
        // The supplier list page finds it.
        var listed = Assert.Single(scope.ServiceProvider.GetRequiredService<SupplierDal>().GetSupplierList(new GetSupplierParam { TenantId = db.TenantId, Keyword = "上药控股", PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20 } }).Values);
        Assert.Equal(("I0001", "021-12345678"), (listed.SupplierCode, listed.ContactPersonPhone));
    }

    [Fact]
    public async Task A_supplier_saved_on_the_edit_page_is_found_by_its_short_code()
    {
        // The page's services; outside a circuit, the navigation and the messages (no AntDesign message service) are the test's.
        var page = new SupplierEdit();
        var (navigation, messages) = (new Navigation(), new AppMessageService());
        foreach (var p in typeof(SupplierEdit).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic).Where(p => p.IsDefined(typeof(InjectAttribute))))
            p.SetValue(page, p.PropertyType == typeof(NavigationManager) ? navigation : p.PropertyType == typeof(AppMessageService) ? messages : scope.ServiceProvider.GetRequiredService(p.PropertyType));
        Task Call(string name) => (Task)typeof(SupplierEdit).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(page, null)!;
        await Call("OnInitializedAsync");
        // 新增 with the required fields filled and 简码 left empty.
        var form = (SupplierDto)typeof(SupplierEdit).GetField("SupplierForm", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(page)!;
        (form.SupplierName, form.CocialCreditCode, form.BusinessLicenseNumber, form.LegalRepresentative) = ("国药控股湖北", "91420000MA4K000000", "鄂AA0270001", "张三");
        await Call("OnSaveClick");
        Assert.True(navigation.Uri.EndsWith("/management/supplier"), string.Join("; ", messages.Messages.Select(m => m.Content)));

        var dal = scope.ServiceProvider.GetRequiredService<SupplierDal>();
        // The keyword lookup (SupplierDal.cs 493-508) and the supplier list's search both match the short code.
        var found = dal.GetSupplierByKeyword(new GetSupplierAccountParam { TenantId = db.TenantId, SupplierKeyword = "GYKGHB" });
        Assert.Equal(("国药控股湖北", "GYKGHB"), (found?.SupplierName, found?.SupplierDoCode));
        Assert.Equal(found.Id, Assert.Single(dal.GetSupplierList(new GetSupplierParam { TenantId = db.TenantId, Keyword = "GYKG", PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 20 } }).Values).Id);
    }
}
