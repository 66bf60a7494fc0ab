/*
 * Code-behind for a Blazor settings page that lists dictionary entries by category type. A fixed
 * tree of category groups is built once on initialization, and clicking an item stores its type
 * key in vCurrentType and reloads tableData from DatalibDal. Add and edit navigate to an edit
 * route with the type and a mode in the query string, while set-default and delete call the data
 * layer and then reload the list. Every row action works on the first entry of SelectedRows, and
 * add and edit are refused for the goods-category type.
 */
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings;

public partial class DictionaryList
{
    /// <summary>
    /// Injected properties are filled in by the framework before OnInitialized runs; the null!
    /// initializer only silences nullable warnings.
    /// </summary>
    [Inject] private ModelCreatorService ModelCreator { get; set; } = null!;
    [Inject] private DatalibDal DatalibDal { get; set; } = null!;
    [Inject] private ModalService Modal { get; set; } = null!;
    [Inject] private AppMessageService Message { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// The table can hold several selected rows, but only the first one is ever acted on, through
    /// selectedItem.
    /// </summary>
    private List<DatalibDto> SelectedRows = new();
    private BootstrapBlazor.Components.Table<DatalibDto> dgvList = null!;
    /// <summary>
    /// Stays empty until a category is clicked; BindingDataSource and OnAddClick treat empty as "no
    /// category chosen".
    /// </summary>
    private string vCurrentType = "";
    private bool loading = false;
    private List<DatalibDto> tableData = new();
    private DatalibDto? selectedItem => SelectedRows.FirstOrDefault();
    /// <summary>
    /// Only the add and edit handlers check this flag; set-default and delete do not consult it.
    /// </summary>
    private bool isReadonlyType => vCurrentType == ConstDefinition.GoodsCategory;

    private List<CategoryGroup> categoryGroups = new();

    protected override void OnInitialized()
    {
        InitCategoryGroups();
    }

    private void InitCategoryGroups()
    {
        // Each item's TypeKey is what OnCategoryClick receives; only the last group starts
        // collapsed.
        categoryGroups = new List<CategoryGroup>
        {
            new() { Name = "商品信息", IsExpanded = true, Items = new()
            {
                new() { Name = "商品分类", TypeKey = ConstDefinition.GoodsCategory },
                new() { Name = "商品包装单位", TypeKey = ConstDefinition.DatalibPackUnit },
            }},
            new() { Name = "检查检验信息", IsExpanded = true, Items = new()
            {
                new() { Name = "包装情况", TypeKey = ConstDefinition.DatalibPackCase },
                new() { Name = "质量状况", TypeKey = ConstDefinition.DatalibQltyCase },
                new() { Name = "外观质量", TypeKey = ConstDefinition.DatalibFaceCase },
                new() { Name = "不合格原因", TypeKey = ConstDefinition.DatalibUnqlfRsn },
                new() { Name = "验收结论", TypeKey = ConstDefinition.DatalibVerifyRst },
                new() { Name = "退入预处理", TypeKey = ConstDefinition.DatalibPretreatment },
                new() { Name = "退入处理结果", TypeKey = ConstDefinition.DatalibResult },
                new() { Name = "退货原因", TypeKey = ConstDefinition.DatalibRtnRsn },
                new() { Name = "损溢理由", TypeKey = ConstDefinition.DatalibLoReason },
            }},
            new() { Name = "部门信息", IsExpanded = true, Items = new()
            {
                new() { Name = "部门设置", TypeKey = ConstDefinition.DatalibDept },
            }},
            new() { Name = "GSP信息", IsExpanded = false, Items = new()
            {
                new() { Name = "工种", TypeKey = ConstDefinition.DatalibWorkStyle },
                new() { Name = "检查类型", TypeKey = ConstDefinition.DatalibCheckStyle },
                new() { Name = "培训方式", TypeKey = ConstDefinition.DatalibTrainingStyle },
                new() { Name = "考核结果", TypeKey = ConstDefinition.DatalibTrainingResult },
                new() { Name = "标准温度", TypeKey = ConstDefinition.DatalibStandardTemperature },
            }},
        };
    }

    private void ToggleGroup(CategoryGroup group)
    {
        group.IsExpanded = !group.IsExpanded;
    }

    private async Task OnCategoryClick(string typeKey)
    {
        vCurrentType = typeKey;
        await BindingDataSource();
    }

    private async Task BindingDataSource()
    {
        // Without a chosen type there is nothing to query, so the current table is left untouched.
        if (string.IsNullOrEmpty(vCurrentType)) return;

        loading = true;
        // Rendering before the await lets the loading indicator appear while the query runs.
        StateHasChanged();

        try
        {
            var param = ModelCreator.Create<BaseGetParam>();
            param.Keyword = vCurrentType;
            // Page 1 with size 9999 fetches the whole category in one page, up to 9999 rows.
            param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };

            // Task.Run moves the synchronous data-layer call off the render thread.
            var result = await Task.Run(() => DatalibDal.GetDatalibList(param));
            if (result != null)
            {
                // A null Values becomes an empty list; a null result leaves the previous rows in
                // place.
                tableData = result.Values ?? new();
            }
        }
        catch (Exception ex)
        {
            await Message.Error("加载失败: " + ex.Message);
        }
        finally
        {
            // Runs on success and on error, so the loading state is always cleared.
            loading = false;
            StateHasChanged();
        }
    }

    private void OnAddClick()
    {
        if (string.IsNullOrEmpty(vCurrentType))
        {
            Message.Warning("请先在左侧选择字典类别");
            return;
        }
        // The type check comes after the empty check, so with no category the user gets the
        // "choose a category" warning instead.
        if (isReadonlyType)
        {
            Message.Warning("系统字典表不允许调整");
            return;
        }

        Navigation.NavigateTo($"/management/settings/dictionary/edit?type={vCurrentType}&mode=add");
    }

    private void OnEditClick()
    {
        // With no category chosen this flag is false, so the missing selection is caught by the
        // null check below.
        if (isReadonlyType)
        {
            Message.Warning("系统字典表不允许调整");
            return;
        }
        var model = selectedItem;
        if (model == null) { Message.Warning("请选择要修改的数据！"); return; }
        if (!model.AllowEdit) { Message.Warning("该项数据禁止修改！"); return; }
        Navigation.NavigateTo($"/management/settings/dictionary/edit/{model.Id}?type={vCurrentType}&mode=edit");
    }

    private async Task OnSetDefaultClick()
    {
        var model = selectedItem;
        if (model == null) { await Message.Warning("请先选择一条数据"); return; }
        try
        {
            // The type is taken from the selected row's DataType, not from vCurrentType.
            var param = ModelCreator.Create<CreateDatalibDefautParam>();
            param.Id = model.Id;
            param.DatalibType = model.DataType;
            // The returned value is not inspected; the list is reloaded whether or not the update
            // took effect.
            await Task.Run(() => DatalibDal.UpdateDefault(param));
            await BindingDataSource();
        }
        catch (Exception ex) { await Message.Error("设置失败: " + ex.Message); }
    }

    private async Task OnDeleteConfirm()
    {
        var model = selectedItem;
        if (model == null)
        {
            await Message.Warning("请先选择要删除的数据");
            return;
        }
        if (!model.AllowDelete)
        {
            await Message.Warning("该数据不允许删除！");
            return;
        }

        // Only an explicit confirmation continues; cancelling returns without touching data.
        var confirmed = await Message.ConfirmDeleteAsync($"确定要删除数据「{model.Code}：{model.Value}」？", "确认删除");

        if (!confirmed) return;

        try
        {
            var param = ModelCreator.Create<BaseDeleteParam>();
            param.Id = model.Id;
            var result = await Task.Run(() => DatalibDal.DeleteDatalib(param));
            // On a false result the list is not reloaded, so the row stays visible.
            if (result)
            {
                await Message.Success("删除成功！");
                await BindingDataSource();
            }
            else
            {
                await Message.Error("删除失败，请重新尝试！");
            }
        }
        catch (Exception ex) { await Message.Error("删除失败: " + ex.Message); }
    }

    /// <summary>
    /// One collapsible node of the left-hand tree; ToggleGroup flips IsExpanded and the next render
    /// shows or hides Items.
    /// </summary>
    private class CategoryGroup
    {
        public string Name { get; set; } = "";
        public bool IsExpanded { get; set; } = true;
        public List<CategoryItem> Items { get; set; } = new();
    }

    private class CategoryItem
    {
        public string Name { get; set; } = "";
        public string TypeKey { get; set; } = "";
    }
}
