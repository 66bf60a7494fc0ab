/*
 * Renders the medical institution search page by hand-building a render tree: a ListPageLayout
 * receives a search-bar fragment and a table fragment, and empty fragments for its button and
 * pagination slots. The search bar binds two text inputs and a type dropdown to vOrgCode, vOrgName
 * and vOrgType, and wires its two buttons to OnSearchClick and OnResetClick from the other half of
 * this partial class. The table draws TableData with one column per MedOrgItem property and adds a
 * loading overlay while Loading is set. AddTextField and AddColumn wrap each control in its own
 * region, so their internal sequence numbers can repeat from call to call.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.YBAuxiliary
{
    public partial class YbPage1202
    {
        /// <summary>
        /// OnSearchClick uses these services: CurrentUser supplies the sign number, Si runs the
        /// query and Message shows errors.
        /// </summary>
        [Microsoft.AspNetCore.Components.InjectAttribute] private Jalvanor.Erp.Models.Common.Interfaces.ICurrentUser CurrentUser { get; set; } = default!;
        [Microsoft.AspNetCore.Components.InjectAttribute] private Jalvanor.Erp.Medical.Abstractions.SDK.IMedicalSiService Si { get; set; } = default!;
        [Microsoft.AspNetCore.Components.InjectAttribute] private Jalvanor.Erp.Windows.Service.Services.AppMessageService Message { get; set; } = default!;

        private static readonly (string Value, string Label)[] OrgTypeOptions =
        {
            ("1", "1-医院"),
            ("2", "2-药店"),
            ("3", "3-康复"),
            ("4", "4-假肢"),
            ("5", "5-计生")
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Jalvanor.Erp.Windows.Service.Shared.ListPageLayout>(0);
            builder.AddAttribute(1, "SearchContent", (RenderFragment)BuildSearchContent);
            // Empty fragments make the layout render nothing in the button and pagination slots.
            builder.AddAttribute(2, "ButtonContent", (RenderFragment)(content => { }));
            builder.AddAttribute(3, "TableContent", (RenderFragment)BuildTableContent);
            builder.AddAttribute(4, "PaginationContent", (RenderFragment)(content => { }));
            builder.CloseComponent();
        }

        private void BuildSearchContent(RenderTreeBuilder builder)
        {
            // The setter writes each edit back to the field, so OnSearchClick always reads the
            // latest text.
            AddTextField(builder, 0, "机构编码:", "请输入机构编码", vOrgCode, value => vOrgCode = value, () => vOrgCode);
            builder.AddMarkupContent(1, "\r\n            ");
            AddTextField(builder, 2, "机构名称:", "请输入机构名称", vOrgName, value => vOrgName = value, () => vOrgName);
            builder.AddMarkupContent(3, "\r\n            ");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "search-field");
            builder.AddMarkupContent(6, "<span class=\"search-field-label\">机构类型:</span>\r\n                ");
            builder.OpenComponent<AntDesign.Select<string, string>>(7);
            builder.AddAttribute(8, "Placeholder", "请选择机构类型");
            builder.AddAttribute(9, "Style", "width: 160px;");
            builder.AddAttribute(10, "AllowClear", true);
            // Value, ValueChanged and ValueExpression together form the two-way binding that
            // AntDesign form components expect for vOrgType.
            builder.AddAttribute(11, "Value", vOrgType);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vOrgType = value));
            builder.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => vOrgType));
            builder.AddAttribute(14, "SelectOptions", (RenderFragment)(options =>
            {
                // Every pass reuses sequences 0 to 2. The option array is static, so the diff
                // matches the options by position.
                foreach (var option in OrgTypeOptions)
                {
                    options.OpenComponent<AntDesign.SelectOption<string, string>>(0);
                    options.AddAttribute(1, "Value", option.Value);
                    options.AddAttribute(2, "Label", option.Label);
                    options.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n            ");

            builder.OpenComponent<AntDesign.Button>(16);
            builder.AddAttribute(17, "Type", "primary");
            builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
            // OnSearchClick sets Loading before the query and clears it afterwards, so the button
            // shows its busy state for the length of the call.
            builder.AddAttribute(19, "Loading", Loading);
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "查询")));
            builder.CloseComponent();
            builder.AddMarkupContent(21, "\r\n            ");

            builder.OpenComponent<AntDesign.Button>(22);
            builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "重置")));
            builder.CloseComponent();
        }

        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string placeholder, string value, Action<string> setter, Expression<Func<string>> expression)
        {
            // The region scopes the sequence numbers 0 to 8 used below. Without it, two calls
            // would emit the same numbers next to the caller's own sequences and confuse the
            // render diff.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "search-field");
            builder.AddMarkupContent(2, "<span class=\"search-field-label\">" + label + "</span>\r\n                ");
            builder.OpenComponent<AntDesign.Input<string>>(3);
            builder.AddAttribute(4, "Placeholder", placeholder);
            builder.AddAttribute(5, "Style", "width: 200px;");
            builder.AddAttribute(6, "Value", value);
            // The callback is created on this component, so each edit runs the setter and then
            // re-renders the page.
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create(this, setter));
            builder.AddAttribute(8, "ValueExpression", expression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildTableContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BootstrapBlazor.Components.Table<MedOrgItem>>(0);
            // OnSearchClick and OnResetClick replace TableData with a new list rather than
            // changing it in place. The next render therefore passes the table a fresh Items
            // reference.
            builder.AddAttribute(1, "Items", (IEnumerable<MedOrgItem>)TableData);
            builder.AddAttribute(2, "IsBordered", true);
            builder.AddAttribute(3, "ShowEmpty", true);
            builder.AddAttribute(4, "EmptyText", "未查询到相关数据");
            builder.AddAttribute(5, "IsMultipleSelect", false);
            builder.AddAttribute(6, "ShowToolbar", false);
            builder.AddAttribute(7, "ShowSearch", false);
            builder.AddAttribute(8, "ShowExtendButtons", false);
            builder.AddAttribute(9, "ShowDefaultButtons", false);
            // Paging is turned off. Virtual scrolling with a fixed 600-pixel height renders only
            // the visible rows, however many the query returns.
            builder.AddAttribute(10, "IsPagination", false);
            builder.AddAttribute(11, "ClickToSelect", true);
            builder.AddAttribute(12, "ScrollMode", BootstrapBlazor.Components.ScrollMode.Virtual);
            builder.AddAttribute(13, "Height", (int?)600);
            builder.AddAttribute(14, "TableColumns", (RenderFragment<MedOrgItem>)BuildColumns);
            builder.CloseComponent();

            // The overlay is emitted after the table only while Loading is true. It is placed over
            // the table by its CSS classes.
            if (Loading)
            {
                builder.AddMarkupContent(15, "<div class=\"dx-grid-loading-overlay\"><div class=\"dx-grid-loading-box\"><div class=\"dx-grid-loading-spinner\"></div>\r\n                        <span>数据加载中...</span></div></div>");
            }
        }

        /// <summary>
        /// Binds each column's Field, FieldChanged and FieldExpression to the current row's
        /// properties through a getter, a setter and an expression.
        /// </summary>
        private RenderFragment BuildColumns(MedOrgItem context) => builder =>
        {
            // The field binding here is the institution code, but the template replaces the cell
            // with the row's 1-based position. For example, the third item in TableData shows 3.
            // IndexOf matches by reference because MedOrgItem does not override Equals.
            AddColumn(builder, 0, "序号", 60, context.FixmedinsCode, value => context.FixmedinsCode = value, () => context.FixmedinsCode,
                BootstrapBlazor.Components.Alignment.Center,
                item => cell => cell.AddContent(0, TableData.IndexOf(item.Row) + 1));
            AddColumn(builder, 1, "机构编码", 140, context.FixmedinsCode, value => context.FixmedinsCode = value, () => context.FixmedinsCode);
            AddColumn(builder, 2, "机构名称", 200, context.FixmedinsName, value => context.FixmedinsName = value, () => context.FixmedinsName);
            // Shows the type code as a blue tag with the name from GetOrgTypeName, so "2" shows
            // the second option's name and an unknown code shows itself.
            AddColumn(builder, 3, "机构类型", 100, context.FixmedinsType, value => context.FixmedinsType = value, () => context.FixmedinsType,
                null,
                item => cell =>
                {
                    cell.OpenComponent<AntDesign.Tag>(0);
                    cell.AddAttribute(1, "Color", "blue");
                    cell.AddAttribute(2, "ChildContent", (RenderFragment)(tag => tag.AddContent(0, GetOrgTypeName(item.Row.FixmedinsType))));
                    cell.CloseComponent();
                });
            AddColumn(builder, 4, "地址", 250, context.Addr, value => context.Addr = value, () => context.Addr);
            AddColumn(builder, 5, "电话", 140, context.Tel, value => context.Tel = value, () => context.Tel);
            AddColumn(builder, 6, "有效开始", 120, context.Begndate, value => context.Begndate = value, () => context.Begndate);
            AddColumn(builder, 7, "有效结束", 120, context.Enddate, value => context.Enddate = value, () => context.Enddate);
        };

        /// <summary>
        /// The alignment and template arguments are optional. Leaving them null keeps the table's
        /// defaults.
        /// </summary>
        private void AddColumn(RenderTreeBuilder builder, int sequence, string text, int width, string field, Action<string> setter, Expression<Func<string>> expression,
            BootstrapBlazor.Components.Alignment? align = null,
            RenderFragment<BootstrapBlazor.Components.TableColumnContext<MedOrgItem, string>>? template = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<BootstrapBlazor.Components.TableColumn<MedOrgItem, string>>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Width", (int?)width);
            // Align is added only when a value is given, and sequence 3 stays reserved for it. The
            // numbers stay fixed whether or not the attribute appears.
            if (align != null)
            {
                builder.AddAttribute(3, "Align", align.Value);
            }
            builder.AddAttribute(4, "Field", field);
            builder.AddAttribute(5, "FieldChanged", EventCallback.Factory.Create(this, setter));
            builder.AddAttribute(6, "FieldExpression", expression);
            // Without a template, the column displays the bound Field value as text.
            if (template != null)
            {
                builder.AddAttribute(7, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
#pragma warning restore 1591
