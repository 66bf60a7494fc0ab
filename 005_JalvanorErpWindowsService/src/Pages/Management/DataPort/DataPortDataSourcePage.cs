/*
 * Renders the data source list page by building the Blazor render tree in code. A titled frame
 * holds a list layout whose search, button and table slots are filled by three builder methods,
 * followed by the edit modal and the page's style block. The search bar, table and row links read
 * the keyword, TableData, Loading and UcEditModal and call the click handlers kept in the other
 * half of this partial class. Every column goes through AddColumn and the permission-wrapped links
 * go through AddPermLink, each inside its own region so its inner sequence numbers can restart at
 * zero.
 */
using System;
using System.Linq.Expressions;
using BootstrapBlazor.Components;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;
using Jalvanor.Erp.Windows.Service.Shared.DataPort;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.DataPort;

[Route("/management/data-port/datasources")]
public partial class DataPortDataSourcePage : ComponentBase
{
    /// <summary>
    /// Scoped CSS for the dpds- classes used below; the status pill's modifier classes ok, failed
    /// and untested are exactly the values StatusClass returns, so renaming one side without the
    /// other loses the colouring.
    /// </summary>
    private const string PageStyle = @"<style>
    .dpds-search-bar { display: flex; gap: 8px; align-items: center; flex-wrap: wrap; }
    .dpds-hint { font-size: 12px; color: #8c8c8c; margin-left: 8px; flex: 1 1 auto; min-width: 0; }
    .dpds-remark { font-size: 12px; color: #8c8c8c; margin-top: 2px; line-height: 1.4; }

    .dpds-status {
        display: inline-flex; align-items: center; gap: 4px;
        font-size: 12px; padding: 2px 8px; border-radius: 12px;
        background: #fafafa; border: 1px solid #f0f0f0;
    }
    .dpds-status.ok { background: #f6ffed; border-color: #b7eb8f; color: #389e0d; }
    .dpds-status.failed { background: #fff1f0; border-color: #ffa39e; color: #cf1322; }
    .dpds-status.untested { background: #fafafa; border-color: #d9d9d9; color: #8c8c8c; }
    .dpds-status-icon { font-weight: bold; }
    .dpds-status-text { font-weight: 500; }
    .dpds-status-time { color: #bfbfbf; margin-left: 4px; }
</style>";

    /// <summary>
    /// Sequence numbers are fixed literals because Blazor's diff matches frames by sequence; each
    /// RenderFragment is built as its own fragment, so numbers only need to be unique and rising
    /// within the fragment they are written in, and gaps such as 4, 28, 39 and 165 are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        builder.AddAttribute(1, "Title", "数据源管理");
        // The layout's slots receive method groups cast to RenderFragment, so each slot re-runs
        // its builder method whenever the layout renders it and picks up the current field values.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(frame =>
        {
            frame.OpenComponent<ListPageLayout>(3);
            frame.AddAttribute(4, "SearchContent", (RenderFragment)BuildSearchContent);
            frame.AddAttribute(28, "ButtonContent", (RenderFragment)BuildButtonContent);
            frame.AddAttribute(39, "TableContent", (RenderFragment)BuildTableContent);
            frame.CloseComponent();
        }));
        builder.CloseComponent();

        // The modal sits outside the frame as a sibling; when it raises OnSaved, OnSavedFromModal
        // reloads the list.
        builder.OpenComponent<DataSourceEditModal>(165);
        builder.AddAttribute(166, "OnSaved", EventCallback.Factory.Create(this, OnSavedFromModal));
        // The reference is assigned only once the modal has been rendered, so UcEditModal is null
        // before that and the open handlers check for it.
        builder.AddComponentReferenceCapture(167, value => UcEditModal = (DataSourceEditModal)value);
        builder.CloseComponent();

        builder.AddMarkupContent(169, PageStyle);
    }

    private void BuildSearchContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "dpds-search-bar");

        // Two-way binding written out by hand: Value pushes vKeyword down, ValueChanged writes
        // edits back and ValueExpression identifies the bound field; pressing Enter runs the same
        // search as the button.
        builder.OpenComponent<AntDesign.Input<string>>(7);
        builder.AddAttribute(8, "Placeholder", "按名称 / 备注搜索");
        builder.AddAttribute(9, "Style", "width: 240px;");
        builder.AddAttribute(10, "OnPressEnter", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchClick));
        builder.AddAttribute(11, "Value", vKeyword);
        builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => vKeyword = value));
        builder.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => vKeyword));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(15);
        builder.AddAttribute(16, "Type", AntDesign.ButtonType.Primary);
        builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClick));
        builder.AddAttribute(18, "Loading", Loading);
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(content => content.AddContent(20, "查询")));
        builder.CloseComponent();

        builder.OpenComponent<AntDesign.Button>(22);
        builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClick));
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(content => content.AddContent(25, "重置")));
        builder.CloseComponent();

        builder.AddMarkupContent(27, "<span class=\"dpds-hint\">数据源用于\"导入向导\"中切换\"数据库源\"模式时直接选用。连接串经 IDataProtector 加密后落表，跨机器迁移需重新输入。</span>");

        builder.CloseElement();
    }

    private void BuildButtonContent(RenderTreeBuilder builder)
    {
        // The new button is passed to PermView as ChildContent together with the Add action, so
        // whether it appears depends on PermView.
        builder.OpenComponent<PermView>(29);
        builder.AddAttribute(30, "Action", "Add");
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(32);
            perm.AddAttribute(33, "Type", AntDesign.ButtonType.Primary);
            perm.AddAttribute(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnNewClick));
            perm.AddAttribute(35, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AntDesign.Icon>(36);
                content.AddAttribute(37, "Type", "plus");
                content.CloseComponent();
                content.AddContent(38, " 新建数据源");
            }));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildTableContent(RenderTreeBuilder builder)
    {
        // Items is the whole TableData list. With pagination off, virtual scrolling runs inside a
        // fixed 600px height. The built-in toolbar, search and default buttons are turned off
        // because this page supplies its own.
        builder.OpenComponent<Table<DataImportDataSourceDto>>(40);
        builder.AddAttribute(41, "ColumnMinWidth", 200);
        builder.AddAttribute(42, "Items", TableData);
        builder.AddAttribute(43, "IsBordered", true);
        builder.AddAttribute(44, "IsStriped", true);
        builder.AddAttribute(45, "ShowEmpty", true);
        builder.AddAttribute(46, "EmptyText", "暂无已保存的数据源，点右上角「新建数据源」");
        builder.AddAttribute(47, "IsMultipleSelect", false);
        builder.AddAttribute(48, "ShowToolbar", false);
        builder.AddAttribute(49, "ShowSearch", false);
        builder.AddAttribute(50, "ShowExtendButtons", false);
        builder.AddAttribute(51, "ShowDefaultButtons", false);
        builder.AddAttribute(52, "IsPagination", false);
        builder.AddAttribute(53, "ScrollMode", ScrollMode.Virtual);
        builder.AddAttribute(54, "Height", 600);
        // TableColumns is a template over one row: context is the DTO instance, and each AddColumn
        // call binds a field through its value, a setter and an expression. The outer sequences
        // 56, 68, 80 and onward rise in source order.
        builder.AddAttribute(55, "TableColumns", (RenderFragment<DataImportDataSourceDto>)(context => columns =>
        {
            AddColumn(columns, 56, "名称", null, context.DataSourceName, value => context.DataSourceName = value, () => context.DataSourceName,
                template: item => content =>
                {
                    content.OpenElement(0, "strong");
                    content.AddContent(1, item.Row.DataSourceName);
                    content.CloseElement();
                    // The remark line is added under the name only when the remark has
                    // non-whitespace text, so empty remarks leave no blank line.
                    if (!string.IsNullOrWhiteSpace(item.Row.Remark))
                    {
                        content.OpenElement(2, "div");
                        content.AddAttribute(3, "class", "dpds-remark");
                        content.AddContent(4, item.Row.Remark);
                        content.CloseElement();
                    }
                });

            AddColumn(columns, 68, "类型", 120, context.DbType, value => context.DbType = value, () => context.DbType,
                template: item => content =>
                {
                    content.OpenComponent<AntDesign.Tag>(0);
                    // The colour comes from the raw type string while the text comes from the
                    // display-name lookup, so an unlisted type still gets a label but with the
                    // default colour.
                    content.AddAttribute(1, "Color", DbTypeColor(item.Row.DbType));
                    content.AddAttribute(2, "ChildContent", (RenderFragment)(tag =>
                        tag.AddContent(3, Jalvanor.Erp.Models.Common.DataPort.DataSourceDbType.GetDisplayName(item.Row.DbType))));
                    content.CloseComponent();
                });

            AddColumn(columns, 80, "连接状态", 200, context.TestStatus, value => context.TestStatus = value, () => context.TestStatus,
                template: item => content =>
                {
                    content.OpenElement(0, "div");
                    // The class is the base pill class plus StatusClass's modifier, e.g. a
                    // TestStatus of "Failed" gives "dpds-status failed"; the last test message
                    // becomes the hover tooltip.
                    content.AddAttribute(1, "class", "dpds-status " + StatusClass(item.Row.TestStatus));
                    content.AddAttribute(2, "title", item.Row.LastTestMessage);
                    content.OpenElement(3, "span");
                    content.AddAttribute(4, "class", "dpds-status-icon");
                    content.AddContent(5, StatusIcon(item.Row.TestStatus));
                    content.CloseElement();
                    content.AddMarkupContent(6, " ");
                    content.OpenElement(7, "span");
                    content.AddAttribute(8, "class", "dpds-status-text");
                    content.AddContent(9, StatusText(item.Row.TestStatus));
                    content.CloseElement();
                    // The time is only added after a test has been recorded; its format leaves out
                    // the year to keep the pill short.
                    if (item.Row.LastTestTime != null)
                    {
                        content.OpenElement(10, "span");
                        content.AddAttribute(11, "class", "dpds-status-time");
                        content.AddContent(12, item.Row.LastTestTime.Value.ToString("MM-dd HH:mm"));
                        content.CloseElement();
                    }
                    content.CloseElement();
                });

            AddColumn(columns, 101, "使用次数", 90, context.UseCount, value => context.UseCount = value, () => context.UseCount,
                align: Alignment.Right);

            AddColumn(columns, 109, "最近使用", 140, context.LastUsedTime, value => context.LastUsedTime = value, () => context.LastUsedTime,
                template: item => content =>
                    content.AddContent(0, item.Row.LastUsedTime?.ToString("yyyy-MM-dd HH:mm") ?? "未使用"));

            AddColumn(columns, 118, "创建人", 100, context.CreatorName, value => context.CreatorName = value, () => context.CreatorName);

            AddColumn(columns, 125, "创建时间", 140, context.CreationTime, value => context.CreationTime = value, () => context.CreationTime,
                template: item => content =>
                    content.AddContent(0, item.Row.CreationTime.ToString("yyyy-MM-dd HH:mm")));

            // The action column is bound to Id only to satisfy TableColumn's field parameters; the
            // template replaces the cell content entirely.
            AddColumn(columns, 134, "操作", 170, context.Id, value => context.Id = value, () => context.Id,
                sortable: true,
                template: item => content =>
                {
                    content.OpenElement(0, "div");
                    content.AddAttribute(1, "class", "action-btns");
                    content.OpenElement(2, "a");
                    content.AddAttribute(3, "class", "btn-action-edit");
                    // Unlike Edit and Delete, the Test link is not wrapped in PermView. Each
                    // handler lambda captures item.Row, so a click acts on the row it was rendered
                    // for.
                    content.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTestClick(item.Row)));
                    content.AddContent(5, "测试");
                    content.CloseElement();
                    content.AddMarkupContent(6, " ");
                    AddPermLink(content, 7, "Edit", "btn-action-edit", "编辑",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditClick(item.Row)));
                    content.AddMarkupContent(8, " ");
                    AddPermLink(content, 9, "Delete", "btn-action-delete", "删除",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteClick(item.Row)));
                    content.CloseElement();
                });
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one TableColumn inside a region opened at the given sequence, so every column can
    /// reuse inner numbers 0 to 8 without clashing. Width, Align, Sortable and Template are only
    /// set when supplied, which leaves the component's own defaults in place otherwise.
    /// </summary>
    private void AddColumn<TType>(RenderTreeBuilder builder, int sequence, string text, int? width,
        TType field, Action<TType> setField, Expression<Func<TType>> fieldExpression,
        RenderFragment<TableColumnContext<DataImportDataSourceDto, TType>>? template = null,
        Alignment? align = null, bool? sortable = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TableColumn<DataImportDataSourceDto, TType>>(0);
        builder.AddAttribute(1, "Text", text);
        if (width != null)
        {
            builder.AddAttribute(2, "Width", width.Value);
        }
        if (align != null)
        {
            builder.AddAttribute(3, "Align", align.Value);
        }
        if (sortable != null)
        {
            builder.AddAttribute(4, "Sortable", sortable.Value);
        }
        builder.AddAttribute(5, "Field", field);
        // setField is wrapped in an EventCallback on this page, so a value written back through
        // FieldChanged also triggers a re-render of the page.
        builder.AddAttribute(6, "FieldChanged", EventCallback.Factory.Create<TType>(this, setField));
        builder.AddAttribute(7, "FieldExpression", fieldExpression);
        if (template != null)
        {
            builder.AddAttribute(8, "Template", template);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps a single action link in PermView with the given action name, inside its own region. It
    /// can be static because the click handler arrives as an EventCallback already bound to the
    /// page.
    /// </summary>
    private static void AddPermLink(RenderTreeBuilder builder, int sequence, string action, string cssClass, string text,
        EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<PermView>(0);
        builder.AddAttribute(1, "Action", action);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(0, "a");
            content.AddAttribute(1, "class", cssClass);
            content.AddAttribute(2, "onclick", onClick);
            content.AddContent(3, text);
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
