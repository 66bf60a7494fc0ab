/*
 * Shows the saved field-mapping templates for one import target at a time, and lets the user
 * switch targets, export a template, mark one as default, delete one or import one from a JSON
 * file. The render tree is built by hand: BuildRenderTree passes three fragments to
 * ListPageLayout, and RenderTable declares its columns through AddColumn. The state shared by the
 * handlers is VTargetType and TableData. Every handler that changes data calls Load afterwards to
 * fetch the current target's list again. Errors are caught and shown through AppMessageService
 * rather than rethrown.
 */
namespace Jalvanor.Erp.Windows.Service.Pages.Management.DataPort
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Jalvanor.Erp.Models.Common.DataPort;
    using Jalvanor.Erp.Windows.Service.Services;
    using Jalvanor.Erp.Windows.Service.Services.DataPort;
    using Jalvanor.Erp.Windows.Service.Shared;
    using Jalvanor.Erp.Windows.Service.Shared.Components;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;

    /// <summary>
    /// 字段映射模板管理页
    /// </summary>
    [Route("/management/data-port/templates")]
    public class DataPortTemplatePage : ComponentBase
    {
        [Inject]
        private IJSRuntime JS { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private AppMessageService Message { get; set; }

        [Inject]
        private DataImportService ImportService { get; set; }

        /// <summary>
        /// Key of the selected import target. It starts as "Goods" and is passed to
        /// GetTemplatesAsync by Load. RenderTargetBar compares it with each
        /// ImportTargetType.AllTargets key to pick the pill that gets the "active" class.
        /// </summary>
        private string VTargetType = "Goods";

        /// <summary>
        /// Rows bound to the table. Load replaces the whole list. It starts empty, so the table
        /// shows its empty text until the first load finishes, and a failed load leaves the
        /// previous rows in place.
        /// </summary>
        private List<Models.Dtos.DataImportMappingTemplateDto> TableData = new();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "Title", "字段映射模板管理");
            // The page body is a ListPageLayout whose search, button and table slots are filled by
            // the three Render methods below.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(frame =>
            {
                frame.OpenComponent<ListPageLayout>(3);
                frame.AddAttribute(4, "SearchContent", (RenderFragment)RenderTargetBar);
                frame.AddAttribute(5, "ButtonContent", (RenderFragment)RenderButtons);
                frame.AddAttribute(6, "TableContent", (RenderFragment)RenderTable);
                frame.CloseComponent();
            }));
            builder.CloseComponent();
            // Style block placed after the FrameContainer at sequence 7. It defines the dpt-
            // classes that RenderTargetBar uses.
            builder.AddMarkupContent(7, "<style>\r\n    .dpt-target-bar { display: flex; flex-direction: column; gap: 6px; width: 100%; }\r\n    .dpt-pill-tab { margin-bottom: 0; }\r\n    .dpt-hint { font-size: 12px; color: #8c8c8c; }\r\n</style>");
        }

        private void RenderTargetBar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dpt-target-bar");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pill-tab-nav dpt-pill-tab");
            foreach (var target in ImportTargetType.AllTargets)
            {
                // The key is copied into a local so that each button's click lambda captures the
                // key of its own iteration.
                var key = target.Key;
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "type", "button");
                builder.AddAttribute(6, "class", VTargetType == key ? "pill-tab-btn active" : "pill-tab-btn");
                // The EventCallback uses this page as receiver, so the page renders again after
                // OnTargetChanged has finished reloading the rows.
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTargetChanged(key)));
                builder.AddContent(8, target.Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(9, "<div class=\"dpt-hint\">模板由<strong>导入向导第 3 步</strong>\"保存当前映射\"产生；本页支持<strong>导入/导出</strong>实现跨环境迁移。</div>");
            builder.CloseElement();
        }

        private void RenderButtons(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; gap:8px;");
            builder.OpenComponent<PermView>(2);
            builder.AddAttribute(3, "Action", "Add");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(perm =>
            {
                // A visible label whose "for" points at the hidden InputFile below. Clicking the
                // styled label opens the browser's file picker, which means the file input itself
                // never needs to be visible.
                perm.OpenElement(5, "label");
                perm.AddAttribute(6, "class", "ant-btn");
                perm.AddAttribute(7, "style", "cursor:pointer; margin:0;");
                perm.AddAttribute(8, "for", "dpt-import-file");
                perm.OpenComponent<AntDesign.Icon>(9);
                perm.AddAttribute(10, "Type", "upload");
                perm.CloseComponent();
                perm.AddMarkupContent(11, " 导入模板");
                perm.CloseElement();
                // The id must match the label's "for" value above. "accept" only filters the
                // picker to .json files. OnImportFileSelected still checks the size itself.
                perm.OpenComponent<InputFile>(12);
                perm.AddAttribute(13, "id", "dpt-import-file");
                perm.AddAttribute(14, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnImportFileSelected));
                perm.AddAttribute(15, "accept", ".json");
                perm.AddAttribute(16, "style", "display:none;");
                perm.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderTable(RenderTreeBuilder builder)
        {
            // Virtual scrolling inside a fixed 600px height replaces paging. The toolbar, search
            // and built-in buttons are turned off, so every action comes from the custom column
            // templates.
            builder.OpenComponent<BootstrapBlazor.Components.Table<Models.Dtos.DataImportMappingTemplateDto>>(0);
            builder.AddAttribute(1, "ColumnMinWidth", (int?)320);
            builder.AddAttribute(2, "Items", (IEnumerable<Models.Dtos.DataImportMappingTemplateDto>)TableData);
            builder.AddAttribute(3, "IsBordered", true);
            builder.AddAttribute(4, "ShowEmpty", true);
            builder.AddAttribute(5, "EmptyText", "该目标暂无保存的映射模板");
            builder.AddAttribute(6, "IsMultipleSelect", false);
            builder.AddAttribute(7, "ShowToolbar", false);
            builder.AddAttribute(8, "ShowSearch", false);
            builder.AddAttribute(9, "ShowExtendButtons", false);
            builder.AddAttribute(10, "ShowDefaultButtons", false);
            builder.AddAttribute(11, "IsPagination", false);
            builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(13, "Height", (int?)600);
            builder.AddAttribute(14, "TableColumns", (RenderFragment<Models.Dtos.DataImportMappingTemplateDto>)RenderColumns);
            builder.CloseComponent();
        }

        /// <summary>
        /// The table calls this once per row context. Each column receives that row's property
        /// value, a setter and an expression for the same property. The templates read item.Row, so
        /// a cell always shows the row it belongs to.
        /// </summary>
        private RenderFragment RenderColumns(Models.Dtos.DataImportMappingTemplateDto context) => builder =>
        {
            AddColumn(builder, 0, "模板名称", 240,
                context.TemplateName, v => context.TemplateName = v, () => context.TemplateName,
                item => cell =>
                {
                    // The default template gets a star before its name, and the action column
                    // hides its "set default" link for that row.
                    if (item.Row.IsDefault)
                    {
                        cell.AddMarkupContent(0, "<span style=\"color: #faad14; margin-right: 4px;\">★</span>");
                    }
                    cell.OpenElement(1, "strong");
                    cell.AddContent(2, item.Row.TemplateName);
                    cell.CloseElement();
                });

            AddColumn(builder, 1, "导入对象", 120,
                context.TargetType, v => context.TargetType = v, () => context.TargetType,
                item => cell =>
                {
                    cell.OpenComponent<AntDesign.Tag>(0);
                    cell.AddAttribute(1, "Color", "blue");
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag =>
                    {
                        tag.AddContent(3, ImportTargetType.GetDisplayName(item.Row.TargetType));
                    }));
                    cell.CloseComponent();
                });

            AddColumn(builder, 2, "使用次数", 100,
                context.UseCount, v => context.UseCount = v, () => context.UseCount,
                align: BootstrapBlazor.Components.Alignment.Right);

            AddColumn(builder, 3, "最近使用", 160,
                context.LastUsedTime, v => context.LastUsedTime = v, () => context.LastUsedTime,
                item => cell =>
                {
                    // A null LastUsedTime is shown as the "未使用" text instead of a date.
                    cell.AddContent(0, item.Row.LastUsedTime?.ToString("yyyy-MM-dd HH:mm") ?? "未使用");
                });

            AddColumn(builder, 4, "创建人", 100,
                context.CreatorName, v => context.CreatorName = v, () => context.CreatorName);

            AddColumn(builder, 5, "创建时间", 160,
                context.CreationTime, v => context.CreationTime = v, () => context.CreationTime,
                item => cell =>
                {
                    cell.AddContent(0, item.Row.CreationTime.ToString("yyyy-MM-dd HH:mm"));
                });

            // Width is null here, so AddColumn adds no Width attribute and this column takes the
            // table's remaining layout width.
            AddColumn(builder, 6, "字段映射", null,
                context.MappingJson, v => context.MappingJson = v, () => context.MappingJson,
                item => cell =>
                {
                    cell.OpenElement(0, "details");
                    cell.AddMarkupContent(1, "<summary style=\"cursor:pointer; color:#1890ff; font-size:12px;\">展开映射</summary>");
                    cell.OpenElement(2, "pre");
                    cell.AddAttribute(3, "style", "font-size:11px; background:#fafafa; padding:8px; border-radius:4px; max-width:300px; overflow:auto; white-space: pre-wrap;");
                    // The JSON is shown indented inside a collapsed details element. Text that
                    // does not parse is shown as it is stored.
                    cell.AddContent(4, PrettyJson(item.Row.MappingJson));
                    cell.CloseElement();
                    cell.CloseElement();
                });

            // The column is bound to Id only to give it a field type. Its template renders the
            // export, set-default and delete actions.
            AddColumn(builder, 7, "操作", 190,
                context.Id, v => context.Id = v, () => context.Id,
                item => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "action-btns");
                    cell.OpenElement(2, "a");
                    cell.AddAttribute(3, "class", "btn-action-edit");
                    cell.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnExportClick(item.Row)));
                    cell.AddMarkupContent(5, "导出");
                    cell.CloseElement();
                    // The "set default" action is omitted for the row that is already default.
                    if (!item.Row.IsDefault)
                    {
                        cell.OpenElement(6, "a");
                        cell.AddAttribute(7, "class", "btn-action-edit");
                        cell.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSetDefaultClick(item.Row)));
                        cell.AddMarkupContent(9, "设为默认");
                        cell.CloseElement();
                    }
                    // Delete is wrapped in PermView with Action "Delete", just as import is
                    // wrapped with Action "Add".
                    cell.OpenComponent<PermView>(10);
                    cell.AddAttribute(11, "Action", "Delete");
                    cell.AddAttribute(12, "ChildContent", (RenderFragment)(perm =>
                    {
                        perm.OpenElement(13, "a");
                        perm.AddAttribute(14, "class", "btn-action-delete");
                        perm.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                        perm.AddMarkupContent(16, "删除");
                        perm.CloseElement();
                    }));
                    cell.CloseComponent();
                    cell.CloseElement();
                },
                isFixed: true);
        };

        /// <summary>
        /// Adds one TableColumn bound to a DTO property. OpenRegion(sequence) gives each column its
        /// own sequence-number space, so the inner numbers 0–8 can repeat on every call without
        /// clashing when Blazor diffs the tree. Width, Align, Fixed and Template are added only
        /// when supplied, so the column's own defaults apply otherwise.
        /// </summary>
        private void AddColumn<TType>(
            RenderTreeBuilder builder,
            int sequence,
            string text,
            int? width,
            TType field,
            Action<TType> fieldChanged,
            Expression<Func<TType>> fieldExpression,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<Models.Dtos.DataImportMappingTemplateDto, TType>> template = null,
            BootstrapBlazor.Components.Alignment? align = null,
            bool isFixed = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<Models.Dtos.DataImportMappingTemplateDto, TType>>(0);
            builder.AddAttribute(1, "Text", text);
            if (width.HasValue)
            {
                builder.AddAttribute(2, "Width", width);
            }
            if (align.HasValue)
            {
                builder.AddAttribute(3, "Align", align);
            }
            if (isFixed)
            {
                builder.AddAttribute(4, "Fixed", true);
            }
            builder.AddAttribute(5, "Field", field);
            // Field, FieldChanged and FieldExpression together form the component's two-way
            // binding. The setter is wrapped in an EventCallback with this page as receiver.
            builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, fieldChanged));
            builder.AddAttribute(7, "FieldExpression", fieldExpression);
            if (template != null)
            {
                builder.AddAttribute(8, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override async Task OnInitializedAsync()
        {
            // The first load uses the initial target, "Goods".
            await Load();
        }

        private async Task OnTargetChanged(string v)
        {
            // The target is set before Load, so the query and the active pill both reflect the new
            // choice.
            VTargetType = v;
            await Load();
        }

        /// <summary>
        /// Fetches the templates for VTargetType into TableData. On failure it shows the error,
        /// keeps the old rows and lets no exception escape to the event handler.
        /// </summary>
        private async Task Load()
        {
            try
            {
                TableData = await ImportService.GetTemplatesAsync(VTargetType);
            }
            catch (Exception ex)
            {
                await Message.Error($"加载失败：{ex.Message}");
            }
        }

        private async Task OnSetDefaultClick(Models.Dtos.DataImportMappingTemplateDto t)
        {
            try
            {
                // The flag is set on the row object itself, and the whole DTO is sent to
                // SaveTemplateAsync. The Load that follows pulls fresh rows, so the star and links
                // match whatever flags the service stored.
                t.IsDefault = true;
                await ImportService.SaveTemplateAsync(t);
                await Message.Success($"已将「{t.TemplateName}」设为默认模板");
                await Load();
            }
            catch (Exception ex)
            {
                await Message.Error($"操作失败：{ex.Message}");
            }
        }

        private async Task OnDeleteClick(Models.Dtos.DataImportMappingTemplateDto t)
        {
            // When the confirmation returns false, nothing is deleted and nothing is reloaded.
            if (!await Message.ConfirmDeleteAsync($"确定删除模板「{t.TemplateName}」？", "确认删除"))
            {
                return;
            }

            try
            {
                await ImportService.DeleteTemplateAsync(t.Id);
                await Message.Success("已删除");
                await Load();
            }
            catch (Exception ex)
            {
                await Message.Error($"删除失败：{ex.Message}");
            }
        }

        private async Task OnExportClick(Models.Dtos.DataImportMappingTemplateDto t)
        {
            try
            {
                // A null result means the service found no template with this Id, for example
                // because it was deleted after the list was loaded.
                var result = await ImportService.ExportTemplateAsync(t.Id);
                if (result == null)
                {
                    await Message.Error("模板已不存在");
                    return;
                }

                var (bytes, fileName) = result.Value;
                // The bytes are base64-encoded so the file can be embedded directly in a data URL
                // for the browser download.
                var base64 = Convert.ToBase64String(bytes);

                // The doubled braces are escaped braces in the interpolated string. The script
                // creates an anchor with the data URL and the download name, then clicks it. The
                // file name is JSON-serialized so it arrives as a quoted string literal, and null
                // becomes "".
                await JS.InvokeVoidAsync("eval",
                    $"(function(){{var a=document.createElement('a');a.href='data:application/json;base64,{base64}';a.download={System.Text.Json.JsonSerializer.Serialize(fileName ?? string.Empty)};a.click();}})()");

                await Message.Success($"已导出「{t.TemplateName}」");
            }
            catch (Exception ex)
            {
                await Message.Error($"导出失败：{ex.Message}");
            }
        }

        private async Task OnImportFileSelected(InputFileChangeEventArgs e)
        {
            // Only the first selected file is used, through e.File.
            var file = e.File;
            if (file == null)
            {
                return;
            }

            // 模板文件很小，限制 1MB 防止误传大文件
            if (file.Size > 1024 * 1024)
            {
                // The limit is 1024 × 1024 = 1,048,576 bytes. A file of exactly that size passes
                // this check.
                await Message.Error("模板文件最大 1MB");
                return;
            }

            try
            {
                // The same limit is passed to OpenReadStream. Its default maximum is 512,000
                // bytes, so without this argument files between about 500 KB and 1 MB would throw
                // while being read.
                using var stream = file.OpenReadStream(1024 * 1024);
                await ImportService.ImportTemplateAsync(stream);
                // The imported template may belong to another target, and Load only refreshes the
                // current one. That is why the message tells the user to switch targets.
                await Message.Success("模板已导入；如未在当前列表显示，请切换到该模板对应的导入对象查看");
                await Load();
            }
            catch (Exception ex)
            {
                await Message.Error($"导入失败：{ex.Message}");
            }
        }

        /// <summary>
        /// Reformats mapping JSON for display. Null or whitespace input returns "". Valid JSON is
        /// parsed into a generic Newtonsoft object and written back indented, so {"a":1} becomes
        /// three lines. Any parse error returns the input unchanged, so one bad row cannot break
        /// rendering.
        /// </summary>
        private static string PrettyJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return string.Empty;
            }

            try
            {
                var obj = Newtonsoft.Json.JsonConvert.DeserializeObject(json);
                return Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented);
            }
            catch
            {
                return json;
            }
        }
    }
}
