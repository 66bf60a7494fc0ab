/*
 * Renders a Blazor page at /common/data-import where the user picks an Excel file, maps each Excel
 * column to a system field, and starts an import. BuildRenderTree places the search, button, table
 * and pager fragments into ListPageLayout inside FrameContainer. The fragments all read shared
 * state: the column list, the row dictionaries, the column-to-field mappings and the import
 * options. OnFileSelected reads the chosen file, shows a loading overlay and then replaces the
 * columns, rows and mappings with new empty collections. OnImportClick checks that rows exist,
 * that every required field is mapped and that no field is mapped twice, then only shows a
 * message.
 */
using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Common
{
    /// <summary>
    /// 数据导入页面。
    /// 支持选择Excel文件(xls/xlsx/xlsm)，并设置Excel列与系统字段的对照关系。
    /// </summary>
    [Microsoft.AspNetCore.Components.Route("/common/data-import")]
    public class DataImportList : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Every notice, warning and error on this page is shown through this injected service.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private AppMessageService Message { get; set; } = null!;

        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.AspNetCore.Components.NavigationManager Navigation { get; set; } = null!;

        /// <summary>选中的Excel文件名（只显示）。</summary>
        private string vFileName = "";

        /// <summary>Excel表格的列名集合。</summary>
        private List<string> ExcelColumns = new();

        /// <summary>Excel表格的数据（Dictionary形式）。</summary>
        private List<Dictionary<string, string>> ExcelData = new();

        /// <summary>选中的数据行。</summary>
        private List<Dictionary<string, string>> SelectedRows = new();

        /// <summary>列对照关系 key=Excel列名 value=系统字段名。</summary>
        private Dictionary<string, string> ColumnMappings = new();

        /// <summary>导入选项配置。</summary>
        private List<ImportDataOption> ImportOptions = new();

        /// <summary>是否多选。</summary>
        private bool vMultiSelect;
        /// <summary>
        /// Holds a reference to the rendered table, set through AddComponentReferenceCapture when
        /// the table renders.
        /// </summary>
        private BootstrapBlazor.Components.Table<Dictionary<string, string>>? dgvList;
        /// <summary>
        /// While this is true, the table fragment draws a loading overlay above the grid;
        /// OnFileSelected sets it for the duration of the file read.
        /// </summary>
        private bool Loading;

        /// <summary>
        /// Sequence numbers are assigned by hand and keep counting up through the helper fragments
        /// (7–16, 18–27, 29–86), so each frame has a fixed number that Blazor's diffing can match
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FrameContainer>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(frame =>
            {
                frame.AddMarkupContent(2, "<div class=\"page-title\">数据导入</div>");
                frame.OpenComponent<ListPageLayout>(3);
                // The layout reports a switch between single and multiple selection; the stored
                // flag feeds the table's IsMultipleSelect on the next render.
                frame.AddAttribute(4, "OnSelectionModeChanged", EventCallback.Factory.Create<bool>(this, v => vMultiSelect = v));
                frame.AddAttribute(5, "OnPrint", EventCallback.Factory.Create(this, OnPrint));
                frame.AddAttribute(6, "SearchContent", (RenderFragment)BuildSearchContent);
                frame.AddAttribute(17, "ButtonContent", (RenderFragment)BuildButtonContent);
                frame.AddAttribute(28, "TableContent", (RenderFragment)BuildTableContent);
                // The pager only shows the row count; the table itself has pagination turned off,
                // so every row lives in one virtually scrolled grid.
                frame.AddAttribute(87, "PaginationContent", (RenderFragment)(pager =>
                {
                    pager.OpenElement(88, "div");
                    pager.AddAttribute(89, "class", "flex justify-between items-center");
                    pager.AddAttribute(90, "style", "padding: 8px 16px;");
                    pager.OpenElement(91, "span");
                    pager.AddMarkupContent(92, "共 ");
                    pager.AddContent(93, ExcelData.Count);
                    pager.AddMarkupContent(94, " 条数据");
                    pager.CloseElement();
                    pager.CloseElement();
                }));
                frame.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildSearchContent(RenderTreeBuilder search)
        {
            search.OpenElement(7, "div");
            search.AddAttribute(8, "class", "flex gap-4 flex-wrap items-center");
            search.AddMarkupContent(9, "<span>选择Excel文件：</span>");
            // Only the OnChange callback and the accept filter are passed; the filter limits the
            // browser's file dialog to .xls, .xlsx and .xlsm.
            search.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(10);
            search.AddAttribute(11, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
            search.AddAttribute(12, "accept", ".xls,.xlsx,.xlsm");
            search.CloseComponent();
            // The file name tag appears only after a file has been chosen, because OnFileSelected
            // sets vFileName before it reads the file.
            if (!string.IsNullOrEmpty(vFileName))
            {
                search.OpenComponent<AntDesign.Tag>(13);
                search.AddAttribute(14, "Color", "processing");
                search.AddAttribute(15, "ChildContent", (RenderFragment)(tag => tag.AddContent(16, vFileName)));
                search.CloseComponent();
            }
            search.CloseElement();
        }

        private void BuildButtonContent(RenderTreeBuilder buttons)
        {
            buttons.OpenElement(18, "div");
            buttons.AddAttribute(19, "class", "flex justify-start gap-2");
            buttons.OpenComponent<AntDesign.Button>(20);
            buttons.AddAttribute(21, "Type", "primary");
            buttons.AddAttribute(22, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnImportClick));
            // The button is disabled while there are no rows; OnImportClick repeats the same
            // check.
            buttons.AddAttribute(23, "Disabled", ExcelData.Count == 0);
            buttons.AddAttribute(24, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(25);
                content.AddAttribute(26, "Type", "import");
                content.CloseComponent();
                content.AddMarkupContent(27, "确认导入");
            }));
            buttons.CloseComponent();
            buttons.CloseElement();
        }

        /// <summary>
        /// Draws the column-mapping panel (only when columns exist), then the data grid, then the
        /// optional loading overlay.
        /// </summary>
        private void BuildTableContent(RenderTreeBuilder table)
        {
            if (ExcelColumns.Count > 0)
            {
                table.OpenElement(29, "div");
                table.AddAttribute(30, "class", "p-4");
                table.AddAttribute(31, "style", "background: #f8fafd; border-radius: 8px; margin-bottom: 8px;");
                table.AddMarkupContent(32, "<div style=\"font-weight: 600; margin-bottom: 8px;\">列对照关系设置</div>");
                table.OpenElement(33, "div");
                table.AddAttribute(34, "class", "flex gap-4 flex-wrap");
                // Each iteration reuses the same sequence numbers, so Blazor matches the mapping
                // controls by position; the foreach variable is new in each iteration, so every
                // lambda below captures its own column name.
                foreach (var col in ExcelColumns)
                {
                    table.OpenElement(35, "div");
                    table.AddAttribute(36, "class", "flex flex-col gap-1");
                    table.AddAttribute(37, "style", "min-width: 150px;");
                    table.OpenElement(38, "span");
                    table.AddAttribute(39, "style", "font-size: 12px; color: #666;");
                    table.AddContent(40, col);
                    table.CloseElement();
                    table.OpenComponent<AntDesign.Select<string, string>>(42);
                    table.AddAttribute(43, "Style", "width: 160px;");
                    table.AddAttribute(44, "Placeholder", "--不导入--");
                    // The indexer throws KeyNotFoundException if a column has no entry, so
                    // ColumnMappings must hold a key for every name in ExcelColumns before this
                    // renders.
                    table.AddAttribute(45, "Value", ColumnMappings[col]);
                    // Writes the chosen field back under this Excel column. For example, choosing
                    // "Name" for column "A" gives ColumnMappings["A"] = "Name"; choosing the first
                    // option stores "".
                    table.AddAttribute(46, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ColumnMappings[col] = value));
                    table.AddAttribute(47, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => ColumnMappings[col]));
                    table.AddAttribute(48, "ChildContent", (RenderFragment)(options =>
                    {
                        options.OpenComponent<AntDesign.SelectOption<string, string>>(49);
                        // An empty value stands for "do not import". OnImportClick's duplicate
                        // check skips empty values, so many columns can stay unmapped.
                        options.AddAttribute(50, "Value", "");
                        options.AddAttribute(51, "Label", "--不导入--");
                        options.CloseComponent();
                        // The option comment is used as both the value and the label, so mappings
                        // store the display text, and the required-field check in OnImportClick
                        // compares against the same text.
                        foreach (var option in ImportOptions)
                        {
                            options.OpenComponent<AntDesign.SelectOption<string, string>>(52);
                            options.AddAttribute(53, "Value", option.EntityPropertyComment);
                            options.AddAttribute(54, "Label", option.EntityPropertyComment);
                            options.CloseComponent();
                        }
                    }));
                    table.CloseComponent();
                    table.CloseElement();
                }
                table.CloseElement();
                table.CloseElement();
            }

            table.OpenComponent<BootstrapBlazor.Components.Table<Dictionary<string, string>>>(55);
            table.AddAttribute(56, "Items", (IEnumerable<Dictionary<string, string>>)ExcelData);
            table.AddAttribute(57, "IsBordered", true);
            table.AddAttribute(58, "ShowEmpty", true);
            table.AddAttribute(59, "EmptyText", "请先选择Excel文件");
            // Follows the flag set through OnSelectionModeChanged, so the grid switches between
            // single and multiple row selection on the next render.
            table.AddAttribute(60, "IsMultipleSelect", vMultiSelect);
            table.AddAttribute(61, "ShowToolbar", false);
            table.AddAttribute(62, "ShowSearch", false);
            table.AddAttribute(63, "ShowExtendButtons", false);
            table.AddAttribute(64, "ShowDefaultButtons", false);
            table.AddAttribute(65, "IsPagination", false);
            table.AddAttribute(66, "ClickToSelect", true);
            // Virtual scrolling draws only the visible rows and works out positions from the fixed
            // RowHeight of 42, so the row height must match the real rendered height.
            table.AddAttribute(67, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            table.AddAttribute(68, "RowHeight", 42f);
            table.AddAttribute(69, "SelectedRows", SelectedRows);
            // Two-way binding: the grid hands back a new selection list, which replaces
            // SelectedRows and is passed back in on the next render.
            table.AddAttribute(70, "SelectedRowsChanged", EventCallback.Factory.Create<List<Dictionary<string, string>>>(this, rows => SelectedRows = rows));
            table.AddAttribute(71, "TableColumns", (RenderFragment<Dictionary<string, string>>)(context => columns =>
            {
                columns.OpenComponent<BootstrapBlazor.Components.TableColumn<Dictionary<string, string>, string>>(72);
                columns.AddAttribute(73, "FieldName", "RowIndex");
                columns.AddAttribute(74, "Text", "行号");
                columns.AddAttribute(75, "Width", (int?)60);
                columns.AddAttribute(76, "Align", (BootstrapBlazor.Components.Alignment?)BootstrapBlazor.Components.Alignment.Center);
                // IndexOf compares the dictionaries by reference and scans from the start, so the
                // third row (index 2) shows 3. Two rows with the same content still get different
                // numbers. Each call costs time in proportion to the row count.
                columns.AddAttribute(77, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<Dictionary<string, string>, string>>)(item => cell =>
                    cell.AddContent(78, ExcelData.IndexOf(item.Row) + 1)));
                columns.CloseComponent();
                // Adds one grid column per Excel column, in the same order as ExcelColumns.
                foreach (var localCol in ExcelColumns)
                {
                    columns.OpenComponent<BootstrapBlazor.Components.TableColumn<Dictionary<string, string>, string>>(79);
                    columns.AddAttribute(80, "FieldName", localCol);
                    columns.AddAttribute(81, "Text", localCol);
                    columns.AddAttribute(82, "Width", (int?)120);
                    // The value goes through GetColumnValue, so a row without this key shows an
                    // empty cell instead of throwing.
                    columns.AddAttribute(83, "Template", (RenderFragment<BootstrapBlazor.Components.TableColumnContext<Dictionary<string, string>, string>>)(item => cell =>
                        cell.AddContent(84, GetColumnValue(item.Row, localCol))));
                    columns.CloseComponent();
                }
            }));
            table.AddComponentReferenceCapture(85, value => dgvList = (BootstrapBlazor.Components.Table<Dictionary<string, string>>)value);
            table.CloseComponent();

            // The overlay is added after the table so it sits on top of the grid while Loading is
            // true.
            if (Loading)
            {
                table.AddMarkupContent(86, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\n                        <span>数据加载中...</span></div></div>");
            }
        }

        private string GetFirstColumn(Dictionary<string, string> row) =>
            row.FirstOrDefault().Value ?? "";

        /// <summary>
        /// 获取单元格值的辅助方法。
        /// </summary>
        private string GetColumnValue(Dictionary<string, string> row, string col)
        {
            // Returns "" when the key is missing, so rows with fewer keys than ExcelColumns still
            // render.
            if (!row.ContainsKey(col)) return "";
            return row[col];
        }

        /// <summary>
        /// 选择Excel文件回调。
        /// 读取文件内容并重置列信息。
        /// </summary>
        private async Task OnFileSelected(InputFileChangeEventArgs e)
        {
            var file = e.File;
            // Returns early without touching the page state when no file came with the event.
            if (file == null) return;

            vFileName = file.Name;
            // StateHasChanged is called before the first await, so the file name tag and the
            // loading overlay show while the file is being read.
            Loading = true;
            StateHasChanged();

            try
            {
                // Reading more than 10 MB makes the stream throw; the catch below reports this as
                // a read failure.
                using var stream = file.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024); // 10MB
                using var ms = new System.IO.MemoryStream();
                await stream.CopyToAsync(ms);
                ms.Position = 0;

                var content = new MultipartFormDataContent();
                content.Add(new StreamContent(new System.IO.MemoryStream(ms.ToArray())), "file", file.Name);

                // The user is told to set the column mappings before clicking import.
                await Message.Info("文件已选择，请配置列对照关系后点击确认导入。Web端数据导入功能需要后端API支持Excel解析。");

                // The columns, rows and mappings are replaced, not cleared in place, so the grid
                // and mapping panel rebuild from the new collections on the next render.
                ExcelColumns = new();
                ExcelData = new();
                ColumnMappings = new();
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; the columns, rows and mappings keep their
                // earlier values because the reset above was skipped.
                await Message.Error($"读取文件失败: {ex.Message}");
            }
            finally
            {
                // The finally block clears the overlay and redraws after both success and failure,
                // so a failed read does not leave the page stuck loading.
                Loading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// 确认导入按钮回调。
        /// 验证列对照关系。
        /// </summary>
        private async Task OnImportClick()
        {
            // This guard repeats the button's disabled state, in case the handler runs while there
            // are no rows.
            if (ExcelData.Count == 0)
            {
                await Message.Warning("没有可导入的数据");
                return;
            }

            // 检查必填列
            var requiredOptions = ImportOptions.Where(o => o.IsRequest).ToList();
            // Stops at the first required option whose comment is not any mapping value, and
            // reports that field by name.
            foreach (var opt in requiredOptions)
            {
                if (!ColumnMappings.Values.Contains(opt.EntityPropertyComment))
                {
                    await Message.Error($"[{opt.EntityPropertyComment}]列必须设置对照关系");
                    return;
                }
            }

            // 检查是否有重复的对照关系
            var duplicates = ColumnMappings.Values
                .Where(v => !string.IsNullOrEmpty(v))
                .GroupBy(v => v)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();

            // Empty mappings are dropped before grouping. For example, {A:"Name", B:"Name", C:""}
            // gives one group "Name" with count 2, so the message lists [Name].
            if (duplicates.Count > 0)
            {
                await Message.Error($"[{string.Join(",", duplicates)}]列指定了多个对照关系，请重新检查");
                return;
            }

            // Reached only when rows exist, every required field is mapped and no field is mapped
            // twice; the user is then told to run the import from the client.
            await Message.Info("数据导入功能请到客户端执行");
        }

        private Task OnPrint() => Task.CompletedTask;
    }
}
