/*
 * Shows a store-information settings page and keeps its seven text fields in per-tenant data
 * parameters, each stored under a fixed code. On first initialization the component queries those
 * codes, fills the working form and takes a separate snapshot of it. Inputs write straight into
 * the working form; Save writes every field back in one batch and refreshes the snapshot, while
 * Reset replaces the working form with a fresh copy of the snapshot. The working form and the
 * snapshot are always distinct instances, so edits never leak into the snapshot.
 */
using System.Linq.Expressions;
using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using OneOf;
using RowGutter = OneOf.OneOf<int, System.Collections.Generic.Dictionary<string, int>, System.ValueTuple<int, int>, System.ValueTuple<System.Collections.Generic.Dictionary<string, int>, int>, System.ValueTuple<int, System.Collections.Generic.Dictionary<string, int>>, System.ValueTuple<System.Collections.Generic.Dictionary<string, int>, System.Collections.Generic.Dictionary<string, int>>>;

namespace Jalvanor.Erp.Windows.Service.Pages.Management
{
    [Route("/management/store")]
    public class StoreList : ComponentBase
    {
        [Inject] private ICurrentUser CurrentUser { get; set; } = null!;
        [Inject] private DataParamDal DataParamDal { get; set; } = null!;
        [Inject] private AppMessageService Message { get; set; } = null!;

        /// <summary>
        /// Working copy bound to the form and inputs; it is replaced wholesale on load and on
        /// reset, never mutated in place by those paths.
        /// </summary>
        private StoreForm StoreFormData = new();
        /// <summary>
        /// Last loaded or successfully saved values; only CopyForm writes it, and Reset restores
        /// from it.
        /// </summary>
        private StoreForm vOriginalForm = new();

        /// <summary>
        /// Only the Values are read, to build the query in BindingDataSource; the load mapping and
        /// the save dictionary repeat the same code strings, so a new field must be added in all
        /// three places.
        /// </summary>
        private static readonly Dictionary<string, string> ParamCodes = new()
        {
            { nameof(StoreForm.StoreName), "store_name" },
            { nameof(StoreForm.StoreCode), "store_code" },
            { nameof(StoreForm.Phone), "store_phone" },
            { nameof(StoreForm.Manager), "store_manager" },
            { nameof(StoreForm.Address), "store_address" },
            { nameof(StoreForm.BusinessHours), "store_business_hours" },
            { nameof(StoreForm.Remark), "store_remark" }
        };

        /// <summary>
        /// Builds the layout by hand with RenderTreeBuilder: a header with Reset and Save buttons,
        /// then a vertical form of two-column rows and full-width items.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<EditPageLayout>(0);
            __builder.AddAttribute(1, "Title", "门店信息");
            __builder.AddAttribute(2, "Subtitle", "门店基本信息设置，修改后点击保存生效");
            // Header content is a separate fragment, so its sequence numbers continue from the
            // outer builder's without overlapping it.
            __builder.AddAttribute(3, "HeaderActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<SpaceItem>(4);
                actions.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Button>(6);
                    // Creating the callback with this as receiver makes the component re-render
                    // after OnCancelClick, which is what shows the restored values.
                    item.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnCancelClick)));
                    item.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(9, "重置")));
                    item.CloseComponent();
                }));
                actions.CloseComponent();
                actions.AddMarkupContent(10, "\n        ");
                actions.OpenComponent<SpaceItem>(11);
                actions.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Button>(13);
                    item.AddAttribute(14, "Type", "primary");
                    item.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OnSaveClick)));
                    item.AddAttribute(16, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(17, "保存设置")));
                    item.CloseComponent();
                }));
                actions.CloseComponent();
            }));
            __builder.AddAttribute(18, "ChildContent", (RenderFragment)(content =>
            {
                // The form receives whatever instance StoreFormData holds at render time, so after
                // a load or reset it is handed the new object.
                content.OpenComponent<Form<StoreForm>>(19);
                content.AddAttribute(20, "Model", StoreFormData);
                content.AddAttribute(21, "Layout", "vertical");
                content.AddAttribute(22, "ChildContent", (RenderFragment<StoreForm>)(context => form =>
                {
                    form.OpenElement(23, "div");
                    form.AddAttribute(24, "class", "sp-section");
                    form.AddMarkupContent(25, "<div class=\"sp-section-title\">基本信息</div>\n                        ");
                    form.OpenElement(26, "div");
                    form.AddAttribute(27, "class", "sp-section-form");

                    // Each helper uses its base number plus fixed offsets, and callers leave gaps
                    // for them: the row at 28 takes 28–30, the column at 31 takes 31–33, its form
                    // item gets 34–36, and the input at 37 takes 37–41, so the next column starts
                    // at 43.
                    RenderRow(form, 28, columns =>
                    {
                        RenderColumn(columns, 31, "门店名称", field =>
                            RenderTextInput(field, 37, "请输入门店名称", StoreFormData.StoreName,
                                value => StoreFormData.StoreName = value, () => StoreFormData.StoreName));
                        columns.AddMarkupContent(42, "\n                                ");
                        RenderColumn(columns, 43, "门店编码", field =>
                            RenderTextInput(field, 49, "请输入门店编码", StoreFormData.StoreCode,
                                value => StoreFormData.StoreCode = value, () => StoreFormData.StoreCode));
                    });
                    form.AddMarkupContent(54, "\n                            ");
                    RenderRow(form, 55, columns =>
                    {
                        RenderColumn(columns, 58, "联系电话", field =>
                            RenderTextInput(field, 64, "请输入联系电话", StoreFormData.Phone,
                                value => StoreFormData.Phone = value, () => StoreFormData.Phone));
                        columns.AddMarkupContent(69, "\n                                ");
                        RenderColumn(columns, 70, "负责人", field =>
                            RenderTextInput(field, 76, "请输入负责人", StoreFormData.Manager,
                                value => StoreFormData.Manager = value, () => StoreFormData.Manager));
                    });
                    form.AddMarkupContent(81, "\n                            ");
                    // Full-width items skip Row/Col and place the FormItem directly in the form
                    // body.
                    RenderFormItem(form, 82, "门店地址", field =>
                        RenderTextInput(field, 85, "请输入门店地址", StoreFormData.Address,
                            value => StoreFormData.Address = value, () => StoreFormData.Address));
                    form.AddMarkupContent(90, "\n                            ");
                    RenderFormItem(form, 91, "营业时间", field =>
                        RenderTextInput(field, 94, "例: 08:00-22:00", StoreFormData.BusinessHours,
                            value => StoreFormData.BusinessHours = value, () => StoreFormData.BusinessHours));
                    form.AddMarkupContent(99, "\n                            ");
                    RenderFormItem(form, 100, "备注", field =>
                    {
                        field.OpenComponent<TextArea>(103);
                        field.AddAttribute(104, "Placeholder", "备注信息");
                        // Rows is passed as an unsigned value.
                        field.AddAttribute(105, "Rows", 3u);
                        field.AddAttribute(106, "Value", StoreFormData.Remark);
                        // Remark uses a TextArea rather than RenderTextInput, so its binding is
                        // written out here with the same Value/ValueChanged/ValueExpression trio.
                        field.AddAttribute(107, "ValueChanged", EventCallback.Factory.Create<string>(this, value => StoreFormData.Remark = value));
                        field.AddAttribute(108, "ValueExpression", (Expression<Func<string>>)(() => StoreFormData.Remark));
                        field.CloseComponent();
                    });

                    form.CloseElement();
                    form.CloseElement();
                }));
                content.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Wraps the column fragment in a Row with a 16-pixel gutter; the base sequence consumes
        /// three numbers.
        /// </summary>
        private static void RenderRow(RenderTreeBuilder builder, int sequence, RenderFragment columns)
        {
            builder.OpenComponent<Row>(sequence);
            // The int is cast to the OneOf alias so the attribute value has the union type the
            // Gutter parameter declares.
            builder.AddAttribute(sequence + 1, "Gutter", (RowGutter)16);
            builder.AddAttribute(sequence + 2, "ChildContent", columns);
            builder.CloseComponent();
        }

        private static void RenderColumn(RenderTreeBuilder builder, int sequence, string label, RenderFragment field)
        {
            builder.OpenComponent<Col>(sequence);
            // Span 12 of the 24-column grid gives each column half the row, so two columns fill
            // it.
            builder.AddAttribute(sequence + 1, "Span", (OneOf<string, int>)12);
            // The form item is rendered inside the column's own fragment at sequence + 3, which is
            // why a column reserves six numbers in total.
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(column => RenderFormItem(column, sequence + 3, label, field)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Labels a field fragment with a FormItem; uses the base sequence and the next two.
        /// </summary>
        private static void RenderFormItem(RenderTreeBuilder builder, int sequence, string label, RenderFragment field)
        {
            builder.OpenComponent<FormItem>(sequence);
            builder.AddAttribute(sequence + 1, "Label", label);
            builder.AddAttribute(sequence + 2, "ChildContent", field);
            builder.CloseComponent();
        }

        /// <summary>
        /// Binds a string Input two-way: the current value flows in, and edits flow back through
        /// setValue into StoreFormData.
        /// </summary>
        private void RenderTextInput(RenderTreeBuilder builder, int sequence, string placeholder, string value,
            Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenComponent<Input<string>>(sequence);
            builder.AddAttribute(sequence + 1, "Placeholder", placeholder);
            builder.AddAttribute(sequence + 2, "Value", value);
            builder.AddAttribute(sequence + 3, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            // The expression lets the form identify which model property this input edits.
            builder.AddAttribute(sequence + 4, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Data is loaded before the OnInit hook runs, so an override of OnInit sees the filled
        /// form.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await BindingDataSource();
            await OnInit();
        }

        protected async Task BindingDataSource()
        {
            // Fetches all seven codes in a single DAL call.
            var codes = ParamCodes.Values.ToArray();
            try
            {
                // The DAL call is synchronous; Task.Run moves it off the calling thread.
                var dataParams = await Task.Run(() =>
                    DataParamDal.GetDataParamsByCodes(CurrentUser.TenantId, codes));

                // A code that is absent or has a null value becomes "", and if a code appears more
                // than once the first match wins.
                StoreFormData = new StoreForm
                {
                    StoreName = dataParams.FirstOrDefault(x => x.Code == "store_name")?.Value ?? "",
                    StoreCode = dataParams.FirstOrDefault(x => x.Code == "store_code")?.Value ?? "",
                    Phone = dataParams.FirstOrDefault(x => x.Code == "store_phone")?.Value ?? "",
                    Manager = dataParams.FirstOrDefault(x => x.Code == "store_manager")?.Value ?? "",
                    Address = dataParams.FirstOrDefault(x => x.Code == "store_address")?.Value ?? "",
                    BusinessHours = dataParams.FirstOrDefault(x => x.Code == "store_business_hours")?.Value ?? "",
                    Remark = dataParams.FirstOrDefault(x => x.Code == "store_remark")?.Value ?? ""
                };
                // The snapshot is taken only after a successful load; on failure both forms stay
                // at their empty defaults.
                CopyForm(StoreFormData, ref vOriginalForm);
            }
            catch (Exception ex)
            {
                // Failures are reported to the user rather than thrown, so initialization still
                // completes.
                await Message.Error($"加载门店信息失败: {ex.Message}");
            }
        }

        /// <summary>
        /// Extension point that runs after loading; it does nothing here.
        /// </summary>
        protected virtual Task OnInit() => Task.CompletedTask;

        /// <summary>
        /// Saves the current field values for the tenant and, only on success, makes them the new
        /// reset point.
        /// </summary>
        protected async Task OnSaveClick()
        {
            try
            {
                // Keys must match the codes used when loading, or saved values would not be read
                // back.
                var values = new Dictionary<string, string?>
                {
                    { "store_name", StoreFormData.StoreName },
                    { "store_code", StoreFormData.StoreCode },
                    { "store_phone", StoreFormData.Phone },
                    { "store_manager", StoreFormData.Manager },
                    { "store_address", StoreFormData.Address },
                    { "store_business_hours", StoreFormData.BusinessHours },
                    { "store_remark", StoreFormData.Remark }
                };
                // Every field is sent, including empty strings, so blanking an input stores an
                // empty value rather than leaving the old one.
                await Task.Run(() => DataParamDal.BatchSaveDataParams(CurrentUser.TenantId, values));
                // Runs only after the batch save returns, so a failed save leaves Reset restoring
                // the last saved state.
                CopyForm(StoreFormData, ref vOriginalForm);
                await Message.Success("保存成功");
            }
            catch (Exception ex)
            {
                // The entered values stay in the form after a failure, so the user can retry.
                await Message.Error($"保存门店信息失败: {ex.Message}");
            }
        }

        /// <summary>
        /// Discards unsaved edits by restoring the snapshot; nothing is written to storage.
        /// </summary>
        protected void OnCancelClick()
        {
            // CopyForm builds a new instance, so further edits after a reset still leave the
            // snapshot untouched.
            CopyForm(vOriginalForm, ref StoreFormData);
        }

        /// <summary>
        /// Copies all seven fields into a new StoreForm and assigns it through the ref, replacing
        /// the target field instead of changing the object it pointed to.
        /// </summary>
        private void CopyForm(StoreForm src, ref StoreForm dest)
        {
            dest = new StoreForm
            {
                StoreName = src.StoreName,
                StoreCode = src.StoreCode,
                Phone = src.Phone,
                Manager = src.Manager,
                Address = src.Address,
                BusinessHours = src.BusinessHours,
                Remark = src.Remark
            };
        }

        /// <summary>
        /// Form model whose properties all start as "", so bindings never receive null from a fresh
        /// instance.
        /// </summary>
        private class StoreForm
        {
            public string StoreName { get; set; } = "";
            public string StoreCode { get; set; } = "";
            public string Phone { get; set; } = "";
            public string Manager { get; set; } = "";
            public string Address { get; set; } = "";
            public string BusinessHours { get; set; } = "";
            public string Remark { get; set; } = "";
        }
    }
}
