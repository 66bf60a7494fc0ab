/*
 * Blazor page for adding or editing one dictionary (datalib) entry, with its markup built by hand
 * through a RenderTreeBuilder. On start it creates an empty DTO and reads the "type" query value.
 * In edit mode it then finds the entry by the route Id in a list fetched from DatalibDal;
 * otherwise it presets the flags for a new entry. The type's display name is resolved last. Saving
 * copies the type and name back onto the DTO, writes it through CreateOrUpdateDatalib and returns
 * to the dictionary list on success. The fields form, vOperateDataType, vDataTypeName and
 * vParentValue carry state between loading, rendering and saving.
 */
using System.Linq.Expressions;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Dtos.Base;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Windows
.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Settings
{
    /// <summary>
    /// 字典库管理 - 新增/编辑字典项
    /// </summary>
    [Route("/management/settings/dictionary/edit")]
    [Route("/management/settings/dictionary/edit/{Id}")]
    public class DictionaryEdit : ComponentBase
    {
        /// <summary>
        /// Added as raw markup inside the back button, so it is inserted unescaped and should stay
        /// a constant.
        /// </summary>
        private const string BackIconSvg = "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M19 12H5M12 19l-7-7 7-7\"></path></svg>";

        /// <summary>
        /// Every DTO and parameter object on this page comes from ModelCreator.Create rather than
        /// from a constructor.
        /// </summary>
        [Inject]
        private ModelCreatorService ModelCreator { get; set; } = default!;

        [Inject]
        private DatalibDal DatalibDal { get; set; } = default!;

        [Inject]
        private AppMessageService Message { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        /// <summary>
        /// A non-empty Id alone switches the page to edit mode. If it is not a valid Guid, nothing
        /// is loaded, but the title still reads edit and save keeps ParentId.
        /// </summary>
        [Parameter]
        public string? Id { get; set; }

        /// <summary>
        /// Assigned in OnInitializedAsync before its first await, so the first render already has a
        /// non-null model. In edit mode it is replaced by the loaded entry.
        /// </summary>
        private DatalibDto form = default!;

        /// <summary>
        /// Shown in the read-only type field and written to DataTypeName on save.
        /// </summary>
        private string vDataTypeName = "";
        /// <summary>
        /// Display-only text. It changes only when a loaded entry has a parent found in the fetched
        /// list.
        /// </summary>
        private string vParentValue = "无上一级";
        /// <summary>
        /// Comes from the "type" query value and is overwritten by the loaded entry's DataType. It
        /// becomes the saved DataType and is the keyword for the load.
        /// </summary>
        private string vOperateDataType = "";

        private bool IsEdit => !string.IsNullOrEmpty(Id);

        /// <summary>
        /// Sequence numbers are fixed literals that Blazor uses for diffing. Any new element needs
        /// its own unique, unchanging number across these builders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditPageLayout>(0);
            builder.AddAttribute(1, "TitleContent", (RenderFragment)BuildTitleContent);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)BuildBodyContent);
            builder.CloseComponent();
        }

        private void BuildTitleContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "display:flex; align-items:center; gap:12px;");

            builder.OpenComponent<AntDesign.Button>(4);
            builder.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBackClick));
            builder.AddAttribute(6, "Type", "text");
            builder.AddAttribute(7, "Size", "large");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(9, BackIconSvg)));
            builder.CloseComponent();

            builder.OpenElement(11, "h2");
            builder.AddAttribute(12, "style", "margin:0; font-size:20px; font-weight:600; color:#1a1a2e;");
            builder.AddContent(13, IsEdit ? "编辑字典项" : "新增字典项");
            builder.CloseElement();

            builder.CloseElement();

            // The save button is rendered as PermView's child content, with the action string
            // "Add|Edit" passed in.
            builder.OpenComponent<AntDesign.Space>(15);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(space =>
            {
                space.OpenComponent<PermView>(17);
                space.AddAttribute(18, "Action", "Add|Edit");
                space.AddAttribute(19, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenComponent<AntDesign.SpaceItem>(20);
                    perm.AddAttribute(21, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<AntDesign.Button>(22);
                        item.AddAttribute(23, "Type", "primary");
                        item.AddAttribute(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveClick));
                        item.AddAttribute(25, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(26, "保存")));
                        item.CloseComponent();
                    }));
                    perm.CloseComponent();
                }));
                space.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildBodyContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "sp-section");
            builder.AddMarkupContent(30, "<div class=\"sp-section-title\">字典项信息</div>");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "sp-section-body");
            builder.AddAttribute(33, "style", "padding:20px;");

            builder.OpenComponent<AntDesign.Form<DatalibDto>>(34);
            builder.AddAttribute(35, "Model", form);
            builder.AddAttribute(36, "Layout", "vertical");
            builder.AddAttribute(37, "Class", "max-w-2xl");
            // The form context is ignored. BuildFormItems reads and writes the form field
            // directly, which is the same object passed as Model.
            builder.AddAttribute(38, "ChildContent", (RenderFragment<DatalibDto>)(context => BuildFormItems));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildFormItems(RenderTreeBuilder builder)
        {
            // Disabled, so the ValueChanged callback has no user path. The shown text is whatever
            // GetDataTypeName produced.
            builder.OpenComponent<AntDesign.FormItem>(39);
            builder.AddAttribute(40, "Label", "字典类型");
            builder.AddAttribute(41, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<AntDesign.Input<string>>(42);
                item.AddAttribute(43, "Disabled", true);
                item.AddAttribute(44, "Value", vDataTypeName);
                item.AddAttribute(45, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vDataTypeName = value));
                item.AddAttribute(46, "ValueExpression", (Expression<Func<string>>)(() => vDataTypeName));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.FormItem>(48);
            builder.AddAttribute(49, "Label", "上一级");
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(item =>
            {
                // Unbound and disabled: the parent can only be viewed here, never changed.
                item.OpenComponent<AntDesign.Input<string>>(51);
                item.AddAttribute(52, "Value", vParentValue);
                item.AddAttribute(53, "Disabled", true);
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.FormItem>(55);
            builder.AddAttribute(56, "Label", "设定值");
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<AntDesign.Input<string>>(58);
                item.AddAttribute(59, "Placeholder", "请输入设定值");
                // When focus leaves the value field, the mnemonic code is rebuilt from the value.
                item.AddAttribute(60, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, OnValueBlur));
                item.AddAttribute(61, "Value", form.Value);
                item.AddAttribute(62, "ValueChanged", EventCallback.Factory.Create<string>(this, value => form.Value = value));
                item.AddAttribute(63, "ValueExpression", (Expression<Func<string>>)(() => form.Value));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.FormItem>(65);
            builder.AddAttribute(66, "Label", "助记码");
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<AntDesign.Input<string>>(68);
                item.AddAttribute(69, "Disabled", true);
                // Disabled, so Code changes only through OnValueBlur or by loading an entry.
                item.AddAttribute(70, "Value", form.Code);
                item.AddAttribute(71, "ValueChanged", EventCallback.Factory.Create<string>(this, value => form.Code = value));
                item.AddAttribute(72, "ValueExpression", (Expression<Func<string>>)(() => form.Code));
                item.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<AntDesign.FormItem>(74);
            builder.AddAttribute(75, "Label", "顺序号");
            builder.AddAttribute(76, "ChildContent", (RenderFragment)(item =>
            {
                // The input keeps the order number between 0 and 999.
                item.OpenComponent<AntDesign.InputNumber<int>>(77);
                item.AddAttribute(78, "Min", 0);
                item.AddAttribute(79, "Max", 999);
                item.AddAttribute(80, "Style", "width: 100%;");
                item.AddAttribute(81, "Value", form.IndexNo);
                item.AddAttribute(82, "ValueChanged", EventCallback.Factory.Create<int>(this, value => form.IndexNo = value));
                item.AddAttribute(83, "ValueExpression", (Expression<Func<int>>)(() => form.IndexNo));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// ParseQueryParams must run before LoadData, because the load uses vOperateDataType as its
        /// search keyword.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            form = ModelCreator.Create<DatalibDto>();

            ParseQueryParams();

            // A missing or unparsable Id takes the else branch, giving a new entry of the query
            // type that can be edited and deleted and is not the default.
            if (IsEdit && Guid.TryParse(Id, out var editId))
            {
                await LoadData(editId);
            }
            else
            {
                form.DataType = vOperateDataType;
                form.AllowDelete = true;
                form.AllowEdit = true;
                form.IsDefault = false;
            }

            // Runs after loading so the name matches the loaded entry's DataType. For example, the
            // GoodsCategory code yields GoodsCategoryName.
            vDataTypeName = GetDataTypeName(form.DataType);
        }

        private void ParseQueryParams()
        {
            // Navigation.Uri is absolute, so Uri parses it directly. A missing "type" gives an
            // empty string.
            var uri = new Uri(Navigation.Uri);
            var queryParams = System.Web.HttpUtility.ParseQueryString(uri.Query);

            vOperateDataType = queryParams["type"] ?? "";
        }

        /// <summary>
        /// Compares the code against each known constant in turn and returns the first match's
        /// display name. An empty or unknown code falls through to the "未命名的类别" label.
        /// </summary>
        private string GetDataTypeName(string dataType)
        {
            if (dataType == ConstDefinition.GoodsCategory) return ConstDefinition.GoodsCategoryName;
            if (dataType == ConstDefinition.DatalibPackUnit) return ConstDefinition.DatalibPackUnitName;
            if (dataType == ConstDefinition.DatalibQltyCase) return ConstDefinition.DatalibQltyCaseName;
            if (dataType == ConstDefinition.DatalibPackCase) return ConstDefinition.DatalibPackCaseName;
            if (dataType == ConstDefinition.DatalibFaceCase) return ConstDefinition.DatalibFaceCaseName;
            if (dataType == ConstDefinition.DatalibUnqlfRsn) return ConstDefinition.DatalibUnqlfRsnName;
            if (dataType == ConstDefinition.DatalibVerifyRst) return ConstDefinition.DatalibVerifyRstName;
            if (dataType == ConstDefinition.DatalibRtnRsn) return ConstDefinition.DatalibRtnRsnName;
            if (dataType == ConstDefinition.DatalibResult) return ConstDefinition.DatalibResultName;
            if (dataType == ConstDefinition.DatalibPretreatment) return ConstDefinition.DatalibPretreatmentName;
            if (dataType == ConstDefinition.DatalibLoReason) return ConstDefinition.DatalibLoReasonName;
            if (dataType == ConstDefinition.DatalibDept) return ConstDefinition.DatalibDeptName;
            if (dataType == ConstDefinition.DatalibWorkStyle) return ConstDefinition.DatalibWorkStyleCN;
            if (dataType == ConstDefinition.DatalibCheckStyle) return ConstDefinition.DatalibCheckStyleCN;
            if (dataType == ConstDefinition.DatalibTrainingStyle) return ConstDefinition.DatalibTrainingStyleCN;
            if (dataType == ConstDefinition.DatalibTrainingResult) return ConstDefinition.DatalibTrainingResultCN;
            if (dataType == ConstDefinition.DatalibStandardTemperature) return ConstDefinition.DatalibStandardTemperatureCN;
            return "未命名的类别";
        }

        private void OnValueBlur()
        {
            // Trims and upper-cases the value. For example, " kg " becomes "KG", and a null value
            // gives an empty code.
            form.Code = (form.Value?.Trim() ?? "").ToUpper();
        }

        private async Task LoadData(Guid id)
        {
            try
            {
                // Fetches up to 9999 entries filtered by the type keyword, then searches that list
                // in memory for both the entry and its parent.
                var param = ModelCreator.Create<BaseGetParam>();
                param.Keyword = vOperateDataType;
                param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 9999 };

                // The DAL call is synchronous, so Task.Run moves it off the calling thread.
                var result = await Task.Run(() => DatalibDal.GetDatalibList(param));
                if (result?.Values != null)
                {
                    var item = result.Values.FirstOrDefault(x => x.Id == id);
                    if (item != null)
                    {
                        // The page now edits the fetched object itself, and its DataType replaces
                        // the query value.
                        form = item;
                        vOperateDataType = form.DataType;

                        // Both a null ParentId and Guid.Empty mean top level, so the parent text
                        // stays "无上一级".
                        if (form.ParentId.HasValue && form.ParentId != Guid.Empty)
                        {
                            var parent = result.Values.FirstOrDefault(x => x.Id == form.ParentId);
                            // If the parent is not in the fetched list, the default "无上一级" label
                            // is kept.
                            vParentValue = parent?.Value ?? "无上一级";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the error is shown and the form keeps whatever it held, usually the
                // empty DTO.
                await Message.Error("加载失败: " + ex.Message);
            }
        }

        private async Task OnSaveClick()
        {
            try
            {
                // An empty or whitespace-only value is rejected before any field is changed or
                // anything is written.
                if (string.IsNullOrWhiteSpace(form.Value))
                {
                    await Message.Warning("请填写设定值");
                    return;
                }

                // Copied from page state, so the saved type always matches the query or the loaded
                // entry, and the name matches the label shown.
                form.DataType = vOperateDataType;
                form.DataTypeName = vDataTypeName;

                if (!IsEdit)
                {
                    // New entries are always saved as top level. Edited entries keep their loaded
                    // ParentId.
                    form.ParentId = Guid.Empty;
                }

                var param = ModelCreator.Create<CreateDatalibParam>();
                param.Datalib = form;

                // A null result counts as failure. Any non-null result counts as success and
                // leaves the page.
                var result = await Task.Run(() => DatalibDal.CreateOrUpdateDatalib(param));
                if (result == null)
                {
                    await Message.Error("保存失败，请重新尝试！");
                    return;
                }
                await Message.Success("保存成功");
                // Navigates on the client without a forced reload, adding a history entry.
                Navigation.NavigateTo("/management/settings/dictionary", false, false);
            }
            catch (Exception ex)
            {
                await Message.Error("保存失败: " + ex.Message);
            }
        }

        private void OnBackClick()
        {
            // Leaves without saving, so unsaved changes are dropped. It goes to the same list
            // route as a successful save.
            Navigation.NavigateTo("/management/settings/dictionary", false, false);
        }
    }
}
