/*
 * Renders a Blazor page for maintaining a three-level structure of warehouses, zones and shelves:
 * a tree on the left and an edit form on the right, with markup built by hand through
 * BuildRenderTree and helper methods. Warehouses load once at start. Zones and shelves load when a
 * node is first expanded and are kept in caches keyed by id strings. Clicking a node copies its
 * DTO into a fresh entity held in one of three editing fields, and SelectedLevel picks which form
 * the detail panel draws. Save and delete call the matching DAL on a pool thread, then reload only
 * the level they touched, replacing its cache entry.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Jalvanor.Erp.Windows.Service.Shared;
using Jalvanor.Erp.Windows.Service.Shared.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Warehouse;

/// <summary>
/// 仓库管理 - 三级结构：仓库 → 区域 → 货位
/// </summary>
[Route("/management/warehouse/manage")]
public class WarehouseManage : ComponentBase
{
    #region [ - Injectbable - ]

    /// <summary>
    /// Shows the validation errors, success notices and delete confirmations used by every save and
    /// delete handler below.
    /// </summary>
    [Inject]
    private AppMessageService MessageSvc { get; set; } = null!;

    [Inject]
    private AntDesign.ModalService ModalService { get; set; } = null!;

    /// <summary>
    /// Creates the query parameter objects and the blank entities for new records; each parameter
    /// object comes from here before its paging or filter fields are set.
    /// </summary>
    [Inject]
    private ModelCreatorService ModelCreator { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// The three DALs are called inside Task.Run for list, insert, update and delete, so that work
    /// runs on a pool thread while the event handler awaits it; ExistsCode is the one call made
    /// directly.
    /// </summary>
    [Inject]
    private Jalvanor.Erp.Dals.WarehouseShelfDal WarehouseShelfDal { get; set; } = null!;

    [Inject]
    private Jalvanor.Erp.Dals.WarehouseZoneDal WarehouseZoneDal { get; set; } = null!;

    [Inject]
    private Jalvanor.Erp.Dals.WarehouseDal WarehouseDal { get; set; } = null!;

    #endregion

    #region [ - Fileds - ]

    /// <summary>
    /// Root level of the tree, replaced wholesale by LoadWarehouses. It starts as an empty list
    /// rather than null, so a render that happens before the first load finishes draws the
    /// empty-tree message.
    /// </summary>
    private List<WarehouseDto> Warehouses = new();

    // 缓存各级数据
    private Dictionary<string, List<WarehouseZoneDto>> ZonesCache = new();
    /// <summary>
    /// ZonesCache is keyed by warehouse id and ShelvesCache by zone id, both in the ToString form
    /// of Id. A present key means that level was fetched at least once, so expanding does not query
    /// it again; only the load calls made after save or delete overwrite an entry.
    /// </summary>
    private Dictionary<string, List<WarehouseShelfDto>> ShelvesCache = new();

    // 树展开状态
    private HashSet<string> ExpandedWarehouses = new();
    /// <summary>
    /// Ids of expanded nodes, in the same string form as the cache keys. Collapsing a warehouse
    /// leaves its zones' ids in ExpandedZones, so those zones reopen already expanded when the
    /// warehouse is expanded again.
    /// </summary>
    private HashSet<string> ExpandedZones = new();

    // 搜索
    private string vTreeSearch = "";

    // 当前选中
    private string SelectedLevel = "none"; // none / warehouse / zone / shelf
    /// <summary>
    /// Each level keeps its own selected id. A tree item is drawn active only when its id matches
    /// and SelectedLevel names its level, so selecting a zone leaves SelectedWarehouseId set but
    /// removes the highlight from the warehouse.
    /// </summary>
    private string SelectedWarehouseId = "";
    private string SelectedZoneId = "";
    private string SelectedShelfId = "";

    #endregion

    #region [ - 编辑状态 - ]

    // 仓库编辑
    private WarehouseEntity? EditingWarehouse;
    // 区域编辑
    private WarehouseZoneEntity? EditingZone;
    // 库位编辑
    private WarehouseShelfEntity? EditingShelf;

    /// <summary>
    /// True while the form holds a blank record from one of the OnAdd handlers. It switches the
    /// header title and hides the delete button. It also makes save call Insert instead of Update
    /// and, for warehouses, passes null instead of the record's id to the code check. A successful
    /// save sets it back to false.
    /// </summary>
    private bool IsAdding = false;
    /// <summary>
    /// Drives the Loading state of the save button. It is set just before the DAL work and cleared
    /// in finally, so an early return from inside the try block also clears it.
    /// </summary>
    private bool Saving = false;

    #endregion

    #region [ - 页面布局 - ]

    /// <summary>
    /// Emitted as raw markup after the FrameContainer rather than inside it; it defines the wh-
    /// classes used by every render method below.
    /// </summary>
    private const string PageStyle = "<style>\r\n    .wh-manage-page {\r\n        display: flex;\r\n        flex-direction: column;\r\n        height: 100%;\r\n        background: var(--bg-page);\r\n    }\r\n    .wh-header {\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: space-between;\r\n        padding: 16px 24px;\r\n        background: #fff;\r\n        border-bottom: 1px solid #f0f0f0;\r\n    }\r\n    .wh-header-left {\r\n        display: flex;\r\n        align-items: center;\r\n        gap: 10px;\r\n    }\r\n    .wh-body {\r\n        display: flex;\r\n        flex: 1;\r\n        overflow: hidden;\r\n        gap: 1px;\r\n        background: #e8e8e8;\r\n    }\r\n    .wh-tree-panel {\r\n        width: 320px;\r\n        min-width: 320px;\r\n        display: flex;\r\n        flex-direction: column;\r\n        background: #fff;\r\n    }\r\n    .wh-tree-header {\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: space-between;\r\n        padding: 12px 16px;\r\n        border-bottom: 1px solid #f0f0f0;\r\n    }\r\n    .wh-tree-search {\r\n        padding: 8px 12px;\r\n        border-bottom: 1px solid #f5f5f5;\r\n    }\r\n    .wh-tree-body {\r\n        flex: 1;\r\n        overflow-y: auto;\r\n        padding: 8px 0;\r\n    }\r\n    .wh-tree-empty {\r\n        display: flex;\r\n        flex-direction: column;\r\n        align-items: center;\r\n        justify-content: center;\r\n        height: 300px;\r\n    }\r\n    .wh-tree-node {\r\n        /* Tree node wrapper */\r\n    }\r\n    .wh-tree-item {\r\n        display: flex;\r\n        align-items: center;\r\n        gap: 6px;\r\n        padding: 7px 12px;\r\n        cursor: pointer;\r\n        border-radius: 6px;\r\n        margin: 1px 8px;\r\n        transition: all 0.15s;\r\n        font-size: 13px;\r\n    }\r\n    .wh-tree-item:hover {\r\n        background: #f5f7fa;\r\n    }\r\n    .wh-tree-item.active {\r\n        background: #e6f7ff;\r\n        color: #1890ff;\r\n    }\r\n    .wh-tree-item.wh-tree-add {\r\n        border: 1px dashed #d9d9d9;\r\n        justify-content: center;\r\n        margin-top: 4px;\r\n    }\r\n    .wh-tree-item.wh-tree-add:hover {\r\n        border-color: #1890ff;\r\n        background: #f0f8ff;\r\n    }\r\n    .wh-tree-icon {\r\n        font-size: 18px;\r\n        color: #999;\r\n        cursor: pointer;\r\n        transition: transform 0.2s;\r\n    }\r\n    .wh-tree-label {\r\n        flex: 1;\r\n        overflow: hidden;\r\n        text-overflow: ellipsis;\r\n        white-space: nowrap;\r\n    }\r\n    .wh-detail-panel {\r\n        flex: 1;\r\n        display: flex;\r\n        flex-direction: column;\r\n        background: #fff;\r\n        overflow-y: auto;\r\n    }\r\n    .wh-detail-empty {\r\n        display: flex;\r\n        flex-direction: column;\r\n        align-items: center;\r\n        justify-content: center;\r\n        height: 100%;\r\n        min-height: 400px;\r\n    }\r\n    .wh-detail-header {\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: space-between;\r\n        padding: 16px 24px;\r\n        border-bottom: 1px solid #f0f0f0;\r\n    }\r\n    .wh-detail-form {\r\n        padding: 24px;\r\n    }\r\n    .wh-form-grid {\r\n        display: grid;\r\n        grid-template-columns: repeat(2, 1fr);\r\n        gap: 16px;\r\n        max-width: 720px;\r\n    }\r\n    .wh-form-grid .form-item {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 6px;\r\n    }\r\n    .wh-form-grid .form-item label {\r\n        font-size: 13px;\r\n        font-weight: 500;\r\n        color: #333;\r\n    }\r\n    .wh-form-grid .form-item label.required::before {\r\n        content: \"* \";\r\n        color: #ff4d4f;\r\n    }\r\n</style>";

    /// <summary>
    /// Sequence numbers across this method and its helpers are unique and static. Each helper takes
    /// a base number and uses fixed offsets above it, so each caller leaves a gap exactly as wide
    /// as the helper consumes. New markup needs fresh static numbers, because Blazor's diff matches
    /// frames by sequence.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FrameContainer>(0);
        // FrameContainer receives the whole page as ChildContent: a static header, then a body div
        // holding the tree panel and the detail panel side by side.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "wh-manage-page");
            content.AddMarkupContent(4, "<div class=\"wh-header\"><div class=\"wh-header-left\"><span class=\"material-symbols-outlined\" style=\"font-size:24px;color:#1890ff;\">warehouse</span>\r\n                <h3 style=\"margin:0;font-size:18px;font-weight:600;\">仓库管理</h3></div></div>\r\n\r\n        ");
            content.OpenElement(5, "div");
            content.AddAttribute(6, "class", "wh-body");
            BuildTreePanel(content);
            content.AddMarkupContent(119, "\r\n\r\n            \r\n            ");
            BuildDetailPanel(content);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(473, "\r\n\r\n");
        builder.AddMarkupContent(474, PageStyle);
    }

    /// <summary>
    /// Draws the left column in three parts: a header with the add-warehouse button, the search
    /// box, and the tree body. The body shows either an empty-state prompt or one node per
    /// warehouse in list order.
    /// </summary>
    private void BuildTreePanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "wh-tree-panel");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "wh-tree-header");
        builder.AddMarkupContent(11, "<span style=\"font-weight:600;font-size:14px;\">仓库结构</span>\r\n                    ");
        // The add button is passed as PermView's child content with Action "Add"; the same wrapper
        // and action surround every add entry point in the tree.
        builder.OpenComponent<PermView>(12);
        builder.AddAttribute(13, "Action", "Add");
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(perm =>
        {
            perm.OpenComponent<AntDesign.Button>(15);
            perm.AddAttribute(16, "Type", "primary");
            perm.AddAttribute(17, "Size", "small");
            perm.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddWarehouseClick));
            perm.AddAttribute(19, "Icon", AntDesign.IconType.Outline.Plus);
            perm.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(21, "新增仓库")));
            perm.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(22, "\r\n                ");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "wh-tree-search");
        builder.OpenComponent<AntDesign.Input<string>>(25);
        builder.AddAttribute(26, "Placeholder", "搜索仓库/区域/货位...");
        // OnkeyUp re-renders after each key release. ValueChanged writes the text into
        // vTreeSearch, and Value, ValueChanged and ValueExpression together form the input's
        // two-way binding.
        builder.AddAttribute(27, "OnkeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnTreeSearchChanged));
        builder.AddAttribute(28, "Value", vTreeSearch);
        builder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { vTreeSearch = value; }));
        builder.AddAttribute(30, "ValueExpression", (Expression<Func<string>>)(() => vTreeSearch));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(31, "\r\n                ");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "wh-tree-body");
        // Covers a null result.Values assigned by LoadWarehouses as well as an empty list. The
        // empty list is also what shows before the first load completes.
        if (Warehouses == null || Warehouses.Count == 0)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "wh-tree-empty");
            builder.AddMarkupContent(36, "<span class=\"material-symbols-outlined\" style=\"font-size:48px;color:#d9d9d9;\">inventory_2</span>\r\n                            ");
            builder.AddMarkupContent(37, "<p style=\"color:#999;margin-top:8px;\">暂无仓库数据</p>\r\n                            ");
            builder.OpenComponent<PermView>(38);
            builder.AddAttribute(39, "Action", "Add");
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenComponent<AntDesign.Button>(41);
                perm.AddAttribute(42, "Type", "link");
                perm.AddAttribute(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddWarehouseClick));
                perm.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(45, "点击新增仓库")));
                perm.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            foreach (var wh in Warehouses)
            {
                BuildWarehouseNode(builder, wh);
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Draws one warehouse row and, when the warehouse is expanded, its cached zones followed by an
    /// add-zone row. A click on the row selects the warehouse; a click on the chevron icon toggles
    /// expansion.
    /// </summary>
    private void BuildWarehouseNode(RenderTreeBuilder builder, WarehouseDto wh)
    {
        // This string serves as the selection id, the expansion key and the ZonesCache key, so all
        // three lookups depend on the same ToString form of Id.
        var warehouseId = wh.Id.ToString();

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "wh-tree-node");

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "wh-tree-item " + (SelectedWarehouseId == warehouseId && SelectedLevel == "warehouse" ? "active" : ""));
        builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectWarehouse(wh)));
        builder.OpenElement(51, "span");
        builder.AddAttribute(52, "class", "material-symbols-outlined wh-tree-icon");
        // Stops the chevron click from bubbling to the row's onclick, so expanding a node does not
        // also select it and replace the form being edited.
        builder.AddEventStopPropagationAttribute(53, "onclick", true);
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleWarehouse(warehouseId)));
        builder.AddContent(55, ExpandedWarehouses.Contains(warehouseId) ? "expand_more" : "chevron_right");
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n                                    ");
        builder.AddMarkupContent(57, "<span class=\"material-symbols-outlined\" style=\"font-size:18px;color:#1890ff;\">warehouse</span>\r\n                                    ");
        builder.OpenElement(58, "span");
        builder.AddAttribute(59, "class", "wh-tree-label");
        builder.AddContent(60, wh.WarehouseName);
        builder.CloseElement();
        builder.AddMarkupContent(61, "\r\n                                    ");
        builder.OpenComponent<AntDesign.Tag>(62);
        // The tag colour and text both follow IsActive from the DTO, not the entity being edited,
        // so they change only after a save reloads the list.
        builder.AddAttribute(63, "Color", wh.IsActive ? "success" : "default");
        builder.AddAttribute(64, "Style", "margin-left:auto;font-size:11px;");
        builder.AddAttribute(65, "ChildContent", (RenderFragment)(tag => tag.AddContent(66, wh.IsActive ? "启用" : "停用")));
        builder.CloseComponent();
        builder.CloseElement();

        // ToggleWarehouse adds the id before awaiting LoadZones, so a render during the fetch
        // reaches here with no cache entry. The empty list then draws just the add-zone row until
        // the zones arrive and the handler's final re-render shows them.
        if (ExpandedWarehouses.Contains(warehouseId))
        {
            var zones = ZonesCache.ContainsKey(warehouseId) ? ZonesCache[warehouseId] : new List<WarehouseZoneDto>();
            foreach (var zone in zones)
            {
                BuildZoneNode(builder, zone, wh);
            }

            // The add-zone row is indented 24px like the zones. Its closure captures wh, so
            // OnAddZoneClick receives the parent warehouse's id and name.
            builder.OpenComponent<PermView>(108);
            builder.AddAttribute(109, "Action", "Add");
            builder.AddAttribute(110, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenElement(111, "div");
                perm.AddAttribute(112, "class", "wh-tree-node");
                perm.AddAttribute(113, "style", "padding-left:24px;");
                perm.OpenElement(114, "div");
                perm.AddAttribute(115, "class", "wh-tree-item wh-tree-add");
                perm.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddZoneClick(wh)));
                perm.AddMarkupContent(117, "<span class=\"material-symbols-outlined\" style=\"font-size:14px;color:#1890ff;\">add</span>\r\n                                            ");
                perm.AddMarkupContent(118, "<span style=\"color:#1890ff;font-size:12px;\">添加区域</span>");
                perm.CloseElement();
                perm.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Mirrors BuildWarehouseNode one level down, indented 24px. Shelves are drawn inline at 48px,
    /// followed by an add-shelf row. Shelves have no toggle; clicking one only selects it.
    /// </summary>
    private void BuildZoneNode(RenderTreeBuilder builder, WarehouseZoneDto zone, WarehouseDto wh)
    {
        var zoneId = zone.Id.ToString();

        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "wh-tree-node");
        builder.AddAttribute(69, "style", "padding-left:24px;");

        builder.OpenElement(70, "div");
        // Active only when this zone's id matches SelectedZoneId and the selected level is "zone".
        builder.AddAttribute(71, "class", "wh-tree-item " + (SelectedZoneId == zoneId && SelectedLevel == "zone" ? "active" : ""));
        builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectZone(zone, wh)));
        builder.OpenElement(73, "span");
        builder.AddAttribute(74, "class", "material-symbols-outlined wh-tree-icon");
        builder.AddEventStopPropagationAttribute(75, "onclick", true);
        builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleZone(zoneId)));
        builder.AddContent(77, ExpandedZones.Contains(zoneId) ? "expand_more" : "chevron_right");
        builder.CloseElement();
        builder.AddMarkupContent(78, "\r\n                                                ");
        builder.AddMarkupContent(79, "<span class=\"material-symbols-outlined\" style=\"font-size:16px;color:#52c41a;\">grid_view</span>\r\n                                                ");
        builder.OpenElement(80, "span");
        builder.AddAttribute(81, "class", "wh-tree-label");
        builder.AddContent(82, zone.ZoneName);
        builder.CloseElement();
        builder.CloseElement();

        if (ExpandedZones.Contains(zoneId))
        {
            // Same pending-fetch case as for zones: ToggleZone marks the zone expanded before
            // LoadShelves finishes, so only the add-shelf row appears until the shelves arrive.
            var shelves = ShelvesCache.ContainsKey(zoneId) ? ShelvesCache[zoneId] : new List<WarehouseShelfDto>();
            foreach (var shelf in shelves)
            {
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "wh-tree-node");
                builder.AddAttribute(85, "style", "padding-left:48px;");
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "wh-tree-item " + (SelectedShelfId == shelf.Id.ToString() && SelectedLevel == "shelf" ? "active" : ""));
                // The lambda captures shelf, zone and wh from this iteration, so each row selects
                // its own shelf. The shelf code is drawn right-aligned after the name.
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectShelf(shelf, zone, wh)));
                builder.AddMarkupContent(89, "<span class=\"material-symbols-outlined\" style=\"font-size:14px;color:#fa8c16;\">shelves</span>\r\n                                                            ");
                builder.OpenElement(90, "span");
                builder.AddAttribute(91, "class", "wh-tree-label");
                builder.AddContent(92, shelf.ShelfName);
                builder.CloseElement();
                builder.AddMarkupContent(93, "\r\n                                                            ");
                builder.OpenElement(94, "span");
                builder.AddAttribute(95, "style", "color:#999;font-size:12px;margin-left:auto;");
                builder.AddContent(96, shelf.ShelfCode);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenComponent<PermView>(97);
            builder.AddAttribute(98, "Action", "Add");
            builder.AddAttribute(99, "ChildContent", (RenderFragment)(perm =>
            {
                perm.OpenElement(100, "div");
                perm.AddAttribute(101, "class", "wh-tree-node");
                perm.AddAttribute(102, "style", "padding-left:48px;");
                perm.OpenElement(103, "div");
                perm.AddAttribute(104, "class", "wh-tree-item wh-tree-add");
                // Captures zone and wh, so the new shelf gets both parents' ids and names from
                // OnAddShelfClick.
                perm.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddShelfClick(zone, wh)));
                perm.AddMarkupContent(106, "<span class=\"material-symbols-outlined\" style=\"font-size:14px;color:#1890ff;\">add</span>\r\n                                                        ");
                perm.AddMarkupContent(107, "<span style=\"color:#1890ff;font-size:12px;\">添加货位</span>");
                perm.CloseElement();
                perm.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Picks the form from SelectedLevel. A level whose editing field is null matches no branch and
    /// leaves the panel blank, with no placeholder. The detail builders below rely on this null
    /// check before they dereference their editing field.
    /// </summary>
    private void BuildDetailPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "wh-detail-panel");
        if (SelectedLevel == "none")
        {
            builder.AddMarkupContent(122, "<div class=\"wh-detail-empty\"><span class=\"material-symbols-outlined\" style=\"font-size:64px;color:#d9d9d9;\">account_tree</span>\r\n                        <h4 style=\"color:#999;margin-top:16px;\">请在左侧选择仓库、区域或货位</h4>\r\n                        <p style=\"color:#bbb;font-size:13px;\">支持三级结构管理：仓库 → 区域 → 货位</p></div>");
        }
        else if (SelectedLevel == "warehouse" && EditingWarehouse != null)
        {
            BuildWarehouseDetail(builder);
        }
        else if (SelectedLevel == "zone" && EditingZone != null)
        {
            BuildZoneDetail(builder);
        }
        else if (SelectedLevel == "shelf" && EditingShelf != null)
        {
            BuildShelfDetail(builder);
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Header with a level tag, the title and the delete and save actions, then a two-column grid
    /// of fields bound straight to EditingWarehouse. The title reads the name being edited, so it
    /// follows the input as the user types.
    /// </summary>
    private void BuildWarehouseDetail(RenderTreeBuilder builder)
    {
        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "wh-detail-header");
        builder.OpenElement(125, "div");
        builder.OpenComponent<AntDesign.Tag>(126);
        builder.AddAttribute(127, "Color", "blue");
        builder.AddAttribute(128, "Style", "margin-right:8px;");
        builder.AddAttribute(129, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(130, "仓库")));
        builder.CloseComponent();
        builder.AddMarkupContent(131, "\r\n                            ");
        builder.OpenElement(132, "span");
        builder.AddAttribute(133, "style", "font-size:16px;font-weight:600;");
        builder.AddContent(134, IsAdding ? "新增仓库" : EditingWarehouse.WarehouseName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(135, "\r\n                        ");
        // BuildDetailActions consumes 136 through 158, which is why the next sequence here is 159.
        BuildDetailActions(builder, 136, OnDeleteWarehouseClick, OnSaveWarehouseClick);
        builder.CloseElement();

        builder.AddMarkupContent(159, "\r\n                    ");
        builder.OpenElement(160, "div");
        builder.AddAttribute(161, "class", "wh-detail-form");
        builder.OpenElement(162, "div");
        builder.AddAttribute(163, "class", "wh-form-grid");

        builder.OpenElement(164, "div");
        builder.AddAttribute(165, "class", "form-item");
        builder.AddMarkupContent(166, "<label class=\"required\">仓库编码</label>\r\n                                ");
        // AddTextInput uses sequence to sequence+4, so base 167 occupies 167 through 171 and the
        // next markup takes 172. Each setter lambda writes into the entity copy, not the DTO shown
        // in the tree.
        AddTextInput(builder, 167, "如: WH001", EditingWarehouse.WarehouseCode,
            value => { EditingWarehouse.WarehouseCode = value; }, () => EditingWarehouse.WarehouseCode);
        builder.CloseElement();
        builder.AddMarkupContent(172, "\r\n                            ");

        builder.OpenElement(173, "div");
        builder.AddAttribute(174, "class", "form-item");
        builder.AddMarkupContent(175, "<label class=\"required\">仓库名称</label>\r\n                                ");
        AddTextInput(builder, 176, "如: 主仓库", EditingWarehouse.WarehouseName,
            value => { EditingWarehouse.WarehouseName = value; }, () => EditingWarehouse.WarehouseName);
        builder.CloseElement();
        builder.AddMarkupContent(181, "\r\n                            ");

        builder.OpenElement(182, "div");
        builder.AddAttribute(183, "class", "form-item");
        builder.AddMarkupContent(184, "<label>仓库类型</label>\r\n                                ");
        // Four options at base 185 take 185 through 206. The select uses 185 to 191, and the
        // options start at 192 and step by 4 (192, 196, 200, 204), with separator markup one below
        // each option after the first. The last option ends at 206, hence 207 next.
        AddOptionSelect(builder, 185, EditingWarehouse.WarehouseType,
            value => { EditingWarehouse.WarehouseType = value; }, () => EditingWarehouse.WarehouseType,
            "主仓库", "分仓库", "退货仓", "中转仓");
        builder.CloseElement();
        builder.AddMarkupContent(207, "\r\n                            ");

        builder.OpenElement(208, "div");
        builder.AddAttribute(209, "class", "form-item");
        builder.AddMarkupContent(210, "<label>负责人</label>\r\n                                ");
        AddTextInput(builder, 211, "仓库负责人", EditingWarehouse.Manager,
            value => { EditingWarehouse.Manager = value; }, () => EditingWarehouse.Manager);
        builder.CloseElement();
        builder.AddMarkupContent(216, "\r\n                            ");

        builder.OpenElement(217, "div");
        builder.AddAttribute(218, "class", "form-item");
        builder.AddMarkupContent(219, "<label>联系电话</label>\r\n                                ");
        AddTextInput(builder, 220, "联系电话", EditingWarehouse.ContactPhone,
            value => { EditingWarehouse.ContactPhone = value; }, () => EditingWarehouse.ContactPhone);
        builder.CloseElement();
        builder.AddMarkupContent(225, "\r\n                            ");

        builder.OpenElement(226, "div");
        builder.AddAttribute(227, "class", "form-item");
        builder.AddMarkupContent(228, "<label>状态</label>\r\n                                ");
        // The switch at 229 spans 229 through 233. It starts on for new records because each add
        // handler sets IsActive to true.
        AddStatusSwitch(builder, 229, EditingWarehouse.IsActive, value => { EditingWarehouse.IsActive = value; });
        builder.CloseElement();
        builder.AddMarkupContent(234, "\r\n                            ");

        builder.OpenElement(235, "div");
        builder.AddAttribute(236, "class", "form-item");
        // grid-column span 2 lets the address and remark fields take a whole row of the two-column
        // grid.
        builder.AddAttribute(237, "style", "grid-column: span 2;");
        builder.AddMarkupContent(238, "<label>仓库地址</label>\r\n                                ");
        AddTextInput(builder, 239, "仓库详细地址", EditingWarehouse.Address,
            value => { EditingWarehouse.Address = value; }, () => EditingWarehouse.Address);
        builder.CloseElement();
        builder.AddMarkupContent(244, "\r\n                            ");

        builder.OpenElement(245, "div");
        builder.AddAttribute(246, "class", "form-item");
        builder.AddAttribute(247, "style", "grid-column: span 2;");
        builder.AddMarkupContent(248, "<label>备注</label>\r\n                                ");
        AddRemarkTextArea(builder, 249, EditingWarehouse.Remark,
            value => { EditingWarehouse.Remark = value; }, () => EditingWarehouse.Remark);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Same layout as the warehouse form. When editing, the parent warehouse name copied into
    /// EditingZone appears after the title. The actions use 271 through 293.
    /// </summary>
    private void BuildZoneDetail(RenderTreeBuilder builder)
    {
        builder.OpenElement(255, "div");
        builder.AddAttribute(256, "class", "wh-detail-header");
        builder.OpenElement(257, "div");
        builder.OpenComponent<AntDesign.Tag>(258);
        builder.AddAttribute(259, "Color", "green");
        builder.AddAttribute(260, "Style", "margin-right:8px;");
        builder.AddAttribute(261, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(262, "区域")));
        builder.CloseComponent();
        builder.AddMarkupContent(263, "\r\n                            ");
        builder.OpenElement(264, "span");
        builder.AddAttribute(265, "style", "font-size:16px;font-weight:600;");
        builder.AddContent(266, IsAdding ? "新增区域" : EditingZone.ZoneName);
        builder.CloseElement();
        // The parent name is drawn only for existing zones; for a new zone the name filled by
        // OnAddZoneClick is not displayed.
        if (!IsAdding)
        {
            builder.OpenElement(267, "span");
            builder.AddAttribute(268, "style", "color:#999;font-size:13px;margin-left:8px;");
            builder.AddContent(269, EditingZone.WarehouseName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(270, "\r\n                        ");
        BuildDetailActions(builder, 271, OnDeleteZoneClick, OnSaveZoneClick);
        builder.CloseElement();

        builder.AddMarkupContent(294, "\r\n                    ");
        builder.OpenElement(295, "div");
        builder.AddAttribute(296, "class", "wh-detail-form");
        builder.OpenElement(297, "div");
        builder.AddAttribute(298, "class", "wh-form-grid");

        builder.OpenElement(299, "div");
        builder.AddAttribute(300, "class", "form-item");
        builder.AddMarkupContent(301, "<label class=\"required\">区域编码</label>\r\n                                ");
        AddTextInput(builder, 302, "如: A", EditingZone.ZoneCode,
            value => { EditingZone.ZoneCode = value; }, () => EditingZone.ZoneCode);
        builder.CloseElement();
        builder.AddMarkupContent(307, "\r\n                            ");

        builder.OpenElement(308, "div");
        builder.AddAttribute(309, "class", "form-item");
        builder.AddMarkupContent(310, "<label class=\"required\">区域名称</label>\r\n                                ");
        AddTextInput(builder, 311, "如: 常温区", EditingZone.ZoneName,
            value => { EditingZone.ZoneName = value; }, () => EditingZone.ZoneName);
        builder.CloseElement();
        builder.AddMarkupContent(316, "\r\n                            ");

        builder.OpenElement(317, "div");
        builder.AddAttribute(318, "class", "form-item");
        builder.AddMarkupContent(319, "<label>存储类型</label>\r\n                                ");
        AddOptionSelect(builder, 320, EditingZone.StorageType,
            value => { EditingZone.StorageType = value; }, () => EditingZone.StorageType,
            "常温", "阴凉", "冷藏", "冷冻");
        builder.CloseElement();
        builder.AddMarkupContent(342, "\r\n                            ");

        builder.OpenElement(343, "div");
        builder.AddAttribute(344, "class", "form-item");
        builder.AddMarkupContent(345, "<label>温度要求</label>\r\n                                ");
        AddTextInput(builder, 346, "如: 10-30°C", EditingZone.TemperatureRange,
            value => { EditingZone.TemperatureRange = value; }, () => EditingZone.TemperatureRange);
        builder.CloseElement();
        builder.AddMarkupContent(351, "\r\n                            ");

        builder.OpenElement(352, "div");
        builder.AddAttribute(353, "class", "form-item");
        builder.AddMarkupContent(354, "<label>湿度要求</label>\r\n                                ");
        AddTextInput(builder, 355, "如: 35-75%RH", EditingZone.HumidityRange,
            value => { EditingZone.HumidityRange = value; }, () => EditingZone.HumidityRange);
        builder.CloseElement();
        builder.AddMarkupContent(360, "\r\n                            ");

        builder.OpenElement(361, "div");
        builder.AddAttribute(362, "class", "form-item");
        builder.AddMarkupContent(363, "<label>状态</label>\r\n                                ");
        AddStatusSwitch(builder, 364, EditingZone.IsActive, value => { EditingZone.IsActive = value; });
        builder.CloseElement();
        builder.AddMarkupContent(369, "\r\n                            ");

        builder.OpenElement(370, "div");
        builder.AddAttribute(371, "class", "form-item");
        builder.AddAttribute(372, "style", "grid-column: span 2;");
        builder.AddMarkupContent(373, "<label>备注</label>\r\n                                ");
        AddRemarkTextArea(builder, 374, EditingZone.Remark,
            value => { EditingZone.Remark = value; }, () => EditingZone.Remark);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Same pattern for a shelf. When editing, the subtitle shows the copied warehouse name, then "
    /// / ", then the zone name. Capacity is bound inline rather than through a helper.
    /// </summary>
    private void BuildShelfDetail(RenderTreeBuilder builder)
    {
        builder.OpenElement(380, "div");
        builder.AddAttribute(381, "class", "wh-detail-header");
        builder.OpenElement(382, "div");
        builder.OpenComponent<AntDesign.Tag>(383);
        builder.AddAttribute(384, "Color", "orange");
        builder.AddAttribute(385, "Style", "margin-right:8px;");
        builder.AddAttribute(386, "ChildContent", (RenderFragment)(tag => tag.AddMarkupContent(387, "货位")));
        builder.CloseComponent();
        builder.AddMarkupContent(388, "\r\n                            ");
        builder.OpenElement(389, "span");
        builder.AddAttribute(390, "style", "font-size:16px;font-weight:600;");
        builder.AddContent(391, IsAdding ? "新增货位" : EditingShelf.ShelfName);
        builder.CloseElement();
        if (!IsAdding)
        {
            builder.OpenElement(392, "span");
            builder.AddAttribute(393, "style", "color:#999;font-size:13px;margin-left:8px;");
            builder.AddContent(394, EditingShelf.WarehouseName);
            builder.AddContent(395, " / ");
            builder.AddContent(396, EditingShelf.ZoneName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(397, "\r\n                        ");
        BuildDetailActions(builder, 398, OnDeleteShelfClick, OnSaveShelfClick);
        builder.CloseElement();

        builder.AddMarkupContent(421, "\r\n                    ");
        builder.OpenElement(422, "div");
        builder.AddAttribute(423, "class", "wh-detail-form");
        builder.OpenElement(424, "div");
        builder.AddAttribute(425, "class", "wh-form-grid");

        builder.OpenElement(426, "div");
        builder.AddAttribute(427, "class", "form-item");
        builder.AddMarkupContent(428, "<label class=\"required\">货位编码</label>\r\n                                ");
        AddTextInput(builder, 429, "如: A-01-01", EditingShelf.ShelfCode,
            value => { EditingShelf.ShelfCode = value; }, () => EditingShelf.ShelfCode);
        builder.CloseElement();
        builder.AddMarkupContent(434, "\r\n                            ");

        builder.OpenElement(435, "div");
        builder.AddAttribute(436, "class", "form-item");
        builder.AddMarkupContent(437, "<label class=\"required\">货位名称</label>\r\n                                ");
        AddTextInput(builder, 438, "如: A区1排1层", EditingShelf.ShelfName,
            value => { EditingShelf.ShelfName = value; }, () => EditingShelf.ShelfName);
        builder.CloseElement();
        builder.AddMarkupContent(443, "\r\n                            ");

        builder.OpenElement(444, "div");
        builder.AddAttribute(445, "class", "form-item");
        builder.AddMarkupContent(446, "<label>容量</label>\r\n                                ");
        // InputNumber<int> with Min 0. The ints are boxed to object so the general AddAttribute
        // overload is used. This block takes 447 through 452, leaving 453 for the separator.
        builder.OpenComponent<AntDesign.InputNumber<int>>(447);
        builder.AddAttribute(448, "Min", (object)0);
        builder.AddAttribute(449, "Style", "width:100%;");
        builder.AddAttribute(450, "Value", (object)EditingShelf.Capacity);
        builder.AddAttribute(451, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { EditingShelf.Capacity = value; }));
        builder.AddAttribute(452, "ValueExpression", (Expression<Func<int>>)(() => EditingShelf.Capacity));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(453, "\r\n                            ");

        builder.OpenElement(454, "div");
        builder.AddAttribute(455, "class", "form-item");
        builder.AddMarkupContent(456, "<label>状态</label>\r\n                                ");
        AddStatusSwitch(builder, 457, EditingShelf.IsActive, value => { EditingShelf.IsActive = value; });
        builder.CloseElement();
        builder.AddMarkupContent(462, "\r\n                            ");

        builder.OpenElement(463, "div");
        builder.AddAttribute(464, "class", "form-item");
        builder.AddAttribute(465, "style", "grid-column: span 2;");
        builder.AddMarkupContent(466, "<label>备注</label>\r\n                                ");
        AddRemarkTextArea(builder, 467, EditingShelf.Remark,
            value => { EditingShelf.Remark = value; }, () => EditingShelf.Remark);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the delete and save buttons inside a Space, using offsets 0 to 22 from sequence, so
    /// callers must leave 23 numbers free. Delete is omitted while adding, because no stored record
    /// exists yet. Save sits under PermView with Action "Add|Edit" and shows Saving as its loading
    /// state.
    /// </summary>
    private void BuildDetailActions(RenderTreeBuilder builder, int sequence, Func<Task> onDelete, Func<Task> onSave)
    {
        builder.OpenComponent<AntDesign.Space>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(space =>
        {
            if (!IsAdding)
            {
                space.OpenComponent<AntDesign.SpaceItem>(sequence + 2);
                space.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<PermView>(sequence + 4);
                    item.AddAttribute(sequence + 5, "Action", "Delete");
                    item.AddAttribute(sequence + 6, "ChildContent", (RenderFragment)(perm =>
                    {
                        perm.OpenComponent<AntDesign.Button>(sequence + 7);
                        perm.AddAttribute(sequence + 8, "Danger", true);
                        // The Func<Task> handler becomes an EventCallback on this component, so
                        // the page re-renders after it completes; the mouse event arguments are
                        // dropped.
                        perm.AddAttribute(sequence + 9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onDelete));
                        perm.AddAttribute(sequence + 10, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(sequence + 11, "删除")));
                        perm.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                space.CloseComponent();
            }

            space.OpenComponent<AntDesign.SpaceItem>(sequence + 12);
            space.AddAttribute(sequence + 13, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<PermView>(sequence + 14);
                item.AddAttribute(sequence + 15, "Action", "Add|Edit");
                item.AddAttribute(sequence + 16, "ChildContent", (RenderFragment)(perm =>
                {
                    perm.OpenComponent<AntDesign.Button>(sequence + 17);
                    perm.AddAttribute(sequence + 18, "Type", "primary");
                    perm.AddAttribute(sequence + 19, "Loading", Saving);
                    perm.AddAttribute(sequence + 20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onSave));
                    perm.AddAttribute(sequence + 21, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(sequence + 22, "保存")));
                    perm.CloseComponent();
                }));
                item.CloseComponent();
            }));
            space.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits an Input&lt;string&gt; bound two-way. Value shows the current field, ValueChanged runs
    /// setValue with the new text, and ValueExpression names the bound field. It uses sequence
    /// through sequence+4.
    /// </summary>
    private void AddTextInput(RenderTreeBuilder builder, int sequence, string placeholder, string value,
        Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenComponent<AntDesign.Input<string>>(sequence);
        builder.AddAttribute(sequence + 1, "Placeholder", placeholder);
        builder.AddAttribute(sequence + 2, "Value", value);
        builder.AddAttribute(sequence + 3, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddAttribute(sequence + 4, "ValueExpression", valueExpression);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each option string serves as both value and label, so the entity field stores exactly the
    /// displayed text. AllowClear lets the user remove the choice.
    /// </summary>
    private void AddOptionSelect(RenderTreeBuilder builder, int sequence, string value,
        Action<string> setValue, Expression<Func<string>> valueExpression, params string[] options)
    {
        builder.OpenComponent<AntDesign.Select<string, string>>(sequence);
        builder.AddAttribute(sequence + 1, "Placeholder", "请选择");
        builder.AddAttribute(sequence + 2, "AllowClear", true);
        builder.AddAttribute(sequence + 3, "Value", value);
        builder.AddAttribute(sequence + 4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddAttribute(sequence + 5, "ValueExpression", valueExpression);
        builder.AddAttribute(sequence + 6, "SelectOptions", (RenderFragment)(optionBuilder =>
        {
            for (var i = 0; i < options.Length; i++)
            {
                // Each option takes four numbers: the separator at optionSequence-1 and the option
                // at optionSequence to optionSequence+2. With base 320, i=0 gives 327 and i=3
                // gives 339, ending at 341, so the caller continues at 342.
                var optionSequence = sequence + 7 + i * 4;
                // The first option has no separator, so its optionSequence-1 slot is sequence+6,
                // already taken by the SelectOptions attribute itself.
                if (i > 0)
                    optionBuilder.AddMarkupContent(optionSequence - 1, "\r\n                                        ");
                optionBuilder.OpenComponent<AntDesign.SelectOption<string, string>>(optionSequence);
                optionBuilder.AddAttribute(optionSequence + 1, "Value", options[i]);
                optionBuilder.AddAttribute(optionSequence + 2, "Label", options[i]);
                optionBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Binds a bool through Checked and CheckedChanged, with the enabled and disabled labels on the
    /// switch. It has no ValueExpression and uses sequence through sequence+4.
    /// </summary>
    private void AddStatusSwitch(RenderTreeBuilder builder, int sequence, bool value, Action<bool> setValue)
    {
        builder.OpenComponent<AntDesign.Switch>(sequence);
        builder.AddAttribute(sequence + 1, "CheckedChildren", "启用");
        builder.AddAttribute(sequence + 2, "UnCheckedChildren", "停用");
        builder.AddAttribute(sequence + 3, "Checked", value);
        builder.AddAttribute(sequence + 4, "CheckedChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.CloseComponent();
    }

    /// <summary>
    /// Two-row text area bound like AddTextInput. The u suffix passes Rows as a uint. The helper
    /// uses sequence through sequence+5.
    /// </summary>
    private void AddRemarkTextArea(RenderTreeBuilder builder, int sequence, string value,
        Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenComponent<AntDesign.TextArea>(sequence);
        builder.AddAttribute(sequence + 1, "Rows", (object)2u);
        builder.AddAttribute(sequence + 2, "Placeholder", "备注信息");
        builder.AddAttribute(sequence + 3, "Value", value);
        builder.AddAttribute(sequence + 4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddAttribute(sequence + 5, "ValueExpression", valueExpression);
        builder.CloseComponent();
    }

    #endregion

    #region [ - Override Methods - ]

    /// <summary>
    /// Only the warehouse level is fetched here; zones and shelves wait until a node is first
    /// expanded.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadWarehouses();
    }

    #endregion

    #region [ - 数据加载 - ]

    /// <summary>
    /// Requests page 1 with page size 999 and replaces Warehouses with result.Values. Expansion
    /// state and caches are not touched, so a reloaded warehouse with an unchanged id keeps its
    /// open state and cached zones.
    /// </summary>
    private async Task LoadWarehouses()
    {
        var param = ModelCreator.Create<GetWarehouseListParam>();
        param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 999 };
        var result = await Task.Run(() => WarehouseDal.GetWarehouseList(param));
        Warehouses = result.Values;
    }

    /// <summary>
    /// Fetches the zones of this warehouse, active and inactive, so a zone switched off can still be
    /// selected and switched on again. The list overwrites any cached entry, which is how save and
    /// delete refresh the tree.
    /// </summary>
    private async Task LoadZones(string warehouseId)
    {
        // The parameter object comes from ModelCreator before WarehouseId and paging are set. The
        // DAL call and the .Values read both run inside Task.Run.
        var param = ModelCreator.Create<GetWarehouseZoneListParam>();
        param.WarehouseId = warehouseId;
        param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 999 };
        var zones = await Task.Run(() => WarehouseZoneDal.GetZoneList(param).Values);
        // Indexer assignment adds or replaces the entry, so the same call serves a first expansion
        // and a refresh after save or delete.
        ZonesCache[warehouseId] = zones;
    }

    /// <summary>
    /// Same as `LoadZones`, one level down: the shelves of a zone, active and inactive, cached by
    /// zone id.
    /// </summary>
    private async Task LoadShelves(string zoneId)
    {
        var param = ModelCreator.Create<GetWarehouseShelfListParam>();
        param.ZoneId = zoneId;
        param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 999 };
        // Same overwrite as the zone cache, keyed by the zone id passed in, which BuildZoneNode
        // reads back.
        var shelves = await Task.Run(() => WarehouseShelfDal.GetShelfList(param).Values);
        ShelvesCache[zoneId] = shelves;
    }

    #endregion

    #region [ - 树展开折叠 - ]

    /// <summary>
    /// Collapsing only removes the id. Expanding adds it first, then fetches zones only when no
    /// cache entry exists. For example, expand, collapse and expand again calls LoadZones once.
    /// </summary>
    private async Task ToggleWarehouse(string id)
    {
        if (ExpandedWarehouses.Contains(id))
            ExpandedWarehouses.Remove(id);
        else
        {
            ExpandedWarehouses.Add(id);
            if (!ZonesCache.ContainsKey(id))
                await LoadZones(id);
        }
    }

    /// <summary>
    /// Same rule for zones: shelves are fetched on the first expansion only, and later refreshes
    /// come from the save and delete handlers.
    /// </summary>
    private async Task ToggleZone(string id)
    {
        if (ExpandedZones.Contains(id))
            ExpandedZones.Remove(id);
        else
        {
            ExpandedZones.Add(id);
            if (!ShelvesCache.ContainsKey(id))
                await LoadShelves(id);
        }
    }

    #endregion

    #region [ - 树节点选择 - ]

    /// <summary>
    /// Copies each listed DTO field into a new WarehouseEntity, so typing in the form changes only
    /// this copy. The tree label keeps the old value until a save reloads Warehouses. Selecting
    /// another node replaces the copy, and any unsaved edits with it.
    /// </summary>
    private void SelectWarehouse(WarehouseDto wh)
    {
        SelectedLevel = "warehouse";
        SelectedWarehouseId = wh.Id.ToString();
        EditingWarehouse = new WarehouseEntity
        {
            Id = wh.Id,
            WarehouseCode = wh.WarehouseCode,
            WarehouseName = wh.WarehouseName,
            WarehouseType = wh.WarehouseType,
            StoreId = wh.StoreId,
            StoreName = wh.StoreName,
            Address = wh.Address,
            Manager = wh.Manager,
            ContactPhone = wh.ContactPhone,
            IsActive = wh.IsActive,
            SortOrder = wh.SortOrder,
            Remark = wh.Remark,
            TenantId = wh.TenantId
        };
        IsAdding = false;
    }

    /// <summary>
    /// Same copy as SelectWarehouse for a zone. The parent warehouse id and name come from the zone
    /// DTO; the header shows that name, and save and delete reload zones by that id.
    /// </summary>
    private void SelectZone(WarehouseZoneDto zone, WarehouseDto wh)
    {
        SelectedLevel = "zone";
        SelectedZoneId = zone.Id.ToString();
        EditingZone = new WarehouseZoneEntity
        {
            Id = zone.Id,
            WarehouseId = zone.WarehouseId,
            WarehouseName = zone.WarehouseName,
            ZoneCode = zone.ZoneCode,
            ZoneName = zone.ZoneName,
            StorageType = zone.StorageType,
            TemperatureRange = zone.TemperatureRange,
            HumidityRange = zone.HumidityRange,
            IsActive = zone.IsActive,
            SortOrder = zone.SortOrder,
            Remark = zone.Remark,
            TenantId = zone.TenantId
        };
        IsAdding = false;
    }

    /// <summary>
    /// Copies the shelf DTO, including the zone and warehouse ids and names that the header shows
    /// and that the reload after save or delete uses.
    /// </summary>
    private void SelectShelf(WarehouseShelfDto shelf, WarehouseZoneDto zone, WarehouseDto wh)
    {
        SelectedLevel = "shelf";
        SelectedShelfId = shelf.Id.ToString();
        EditingShelf = new WarehouseShelfEntity
        {
            Id = shelf.Id,
            ZoneId = shelf.ZoneId,
            ZoneName = shelf.ZoneName,
            WarehouseId = shelf.WarehouseId,
            WarehouseName = shelf.WarehouseName,
            ShelfCode = shelf.ShelfCode,
            ShelfName = shelf.ShelfName,
            Capacity = shelf.Capacity,
            IsActive = shelf.IsActive,
            SortOrder = shelf.SortOrder,
            Remark = shelf.Remark,
            TenantId = shelf.TenantId
        };
        IsAdding = false;
    }

    #endregion

    #region [ - 新增 - ]

    /// <summary>
    /// Sets SelectedLevel to "warehouse" and loads a blank entity from ModelCreator with IsActive
    /// true; the selected ids are not changed.
    /// </summary>
    private void OnAddWarehouseClick()
    {
        SelectedLevel = "warehouse";
        EditingWarehouse = ModelCreator.Create<WarehouseEntity>();
        EditingWarehouse.IsActive = true;
        IsAdding = true;
    }

    /// <summary>
    /// Pre-fills the parent warehouse id, as a string, and its name from the clicked node. The new
    /// zone is saved under that warehouse, and the reload after save targets that warehouse's cache
    /// entry.
    /// </summary>
    private void OnAddZoneClick(WarehouseDto wh)
    {
        SelectedLevel = "zone";
        EditingZone = ModelCreator.Create<WarehouseZoneEntity>();
        EditingZone.WarehouseId = wh.Id.ToString();
        EditingZone.WarehouseName = wh.WarehouseName;
        EditingZone.IsActive = true;
        IsAdding = true;
    }

    /// <summary>
    /// Fills both parent levels from the clicked nodes; ZoneId also selects which cache entry
    /// LoadShelves refreshes after saving.
    /// </summary>
    private void OnAddShelfClick(WarehouseZoneDto zone, WarehouseDto wh)
    {
        SelectedLevel = "shelf";
        EditingShelf = ModelCreator.Create<WarehouseShelfEntity>();
        EditingShelf.ZoneId = zone.Id.ToString();
        EditingShelf.ZoneName = zone.ZoneName;
        EditingShelf.WarehouseId = wh.Id.ToString();
        EditingShelf.WarehouseName = wh.WarehouseName;
        EditingShelf.IsActive = true;
        IsAdding = true;
    }

    #endregion

    #region [ - 保存 - ]

    /// <summary>
    /// Validates code and name, checks that the code is not taken, then inserts or updates and
    /// reloads the warehouse list. The form stays on the saved record in edit mode. Validation runs
    /// before Saving is set, so a blank field shows its error without the button entering its
    /// loading state.
    /// </summary>
    private async Task OnSaveWarehouseClick()
    {
        if (string.IsNullOrWhiteSpace(EditingWarehouse.WarehouseCode))
        {
            await MessageSvc.Error("请输入仓库编码");
            return;
        }
        if (string.IsNullOrWhiteSpace(EditingWarehouse.WarehouseName))
        {
            await MessageSvc.Error("请输入仓库名称");
            return;
        }

        Saving = true;
        try
        {
            var param = ModelCreator.Create<BaseGetParam>();
            // When editing, the record's own Id is passed, so its current code does not count as a
            // duplicate. When adding, null is passed, so any existing match counts.
            if (WarehouseDal.ExistsCode(param, EditingWarehouse.WarehouseCode, IsAdding ? null : EditingWarehouse.Id))
            {
                await MessageSvc.Error("仓库编码已存在");
                return;
            }

            // IsAdding picks Insert or Update. It is cleared only after success, so a failed
            // insert can be retried as an insert.
            if (IsAdding)
                await Task.Run(() => WarehouseDal.Insert(EditingWarehouse));
            else
                await Task.Run(() => WarehouseDal.Update(EditingWarehouse));

            await MessageSvc.Success("保存成功");
            await LoadWarehouses();
            IsAdding = false;
        }
        catch (Exception ex)
        {
            // Any exception from the code check, the DAL call or the reload becomes an error
            // message with its text; the form keeps the user's input.
            await MessageSvc.Error("保存失败: " + ex.Message);
        }
        finally { Saving = false; }
    }

    /// <summary>
    /// Same flow as the warehouse save for a zone. Afterwards only the parent warehouse's zone
    /// cache is reloaded, and the tree shows it if that warehouse is expanded.
    /// </summary>
    private async Task OnSaveZoneClick()
    {
        if (string.IsNullOrWhiteSpace(EditingZone.ZoneCode))
        {
            await MessageSvc.Error("请输入区域编码");
            return;
        }
        if (string.IsNullOrWhiteSpace(EditingZone.ZoneName))
        {
            await MessageSvc.Error("请输入区域名称");
            return;
        }

        Saving = true;
        try
        {
            if (IsAdding)
                await Task.Run(() => WarehouseZoneDal.Insert(EditingZone));
            else
                await Task.Run(() => WarehouseZoneDal.Update(EditingZone));

            await MessageSvc.Success("保存成功");
            // EditingZone.WarehouseId is the cache key set by SelectZone or OnAddZoneClick, so the
            // refreshed list lands where BuildWarehouseNode reads it.
            await LoadZones(EditingZone.WarehouseId);
            IsAdding = false;
        }
        catch (Exception ex)
        {
            await MessageSvc.Error("保存失败: " + ex.Message);
        }
        finally { Saving = false; }
    }

    /// <summary>
    /// Same flow for a shelf. The reload uses ZoneId, so only that zone's shelves are refreshed.
    /// </summary>
    private async Task OnSaveShelfClick()
    {
        if (string.IsNullOrWhiteSpace(EditingShelf.ShelfCode))
        {
            await MessageSvc.Error("请输入货位编码");
            return;
        }
        if (string.IsNullOrWhiteSpace(EditingShelf.ShelfName))
        {
            await MessageSvc.Error("请输入货位名称");
            return;
        }

        Saving = true;
        try
        {
            if (IsAdding)
                await Task.Run(() => WarehouseShelfDal.Insert(EditingShelf));
            else
                await Task.Run(() => WarehouseShelfDal.Update(EditingShelf));

            await MessageSvc.Success("保存成功");
            await LoadShelves(EditingShelf.ZoneId);
            IsAdding = false;
        }
        catch (Exception ex)
        {
            await MessageSvc.Error("保存失败: " + ex.Message);
        }
        finally { Saving = false; }
    }

    #endregion

    #region [ - 删除 - ]

    /// <summary>
    /// Asks for confirmation, deletes by Id, clears the selection and reloads the list. A false
    /// answer from the dialog ends the method with nothing changed; an error leaves the form open
    /// and shows a message.
    /// </summary>
    private async Task OnDeleteWarehouseClick()
    {
        if (EditingWarehouse == null) return;
        var confirm = await MessageSvc.ConfirmDeleteAsync(
            "确定删除仓库「" + EditingWarehouse.WarehouseName + "」？删除后区域和货位将一并删除。", "确认删除");
        if (!confirm) return;
        try
        {
            var param = ModelCreator.Create<BaseGetParam>();
            await Task.Run(() => WarehouseDal.Delete(param, EditingWarehouse.Id));
            await MessageSvc.Success("删除成功");
            // Both the level and the editing field are reset before the awaited reload, so the
            // render during the reload already shows the placeholder rather than a form for the
            // deleted record.
            SelectedLevel = "none";
            EditingWarehouse = null;
            await LoadWarehouses();
        }
        catch (Exception ex)
        {
            await MessageSvc.Error("删除失败: " + ex.Message);
        }
    }

    private async Task OnDeleteZoneClick()
    {
        if (EditingZone == null) return;
        var confirm = await MessageSvc.ConfirmDeleteAsync(
            "确定删除区域「" + EditingZone.ZoneName + "」？", "确认删除");
        if (!confirm) return;
        try
        {
            var param = ModelCreator.Create<BaseGetParam>();
            await Task.Run(() => WarehouseZoneDal.Delete(param, EditingZone.Id));
            await MessageSvc.Success("删除成功");
            SelectedLevel = "none";
            // The parent id is read before EditingZone is cleared, because the reload needs it
            // after the field is null.
            var warehouseId = EditingZone.WarehouseId;
            EditingZone = null;
            await LoadZones(warehouseId!);
        }
        catch (Exception ex)
        {
            await MessageSvc.Error("删除失败: " + ex.Message);
        }
    }

    private async Task OnDeleteShelfClick()
    {
        if (EditingShelf == null) return;
        var confirm = await MessageSvc.ConfirmDeleteAsync(
            "确定删除货位「" + EditingShelf.ShelfName + "」？", "确认删除");
        if (!confirm) return;
        try
        {
            var param = ModelCreator.Create<BaseGetParam>();
            await Task.Run(() => WarehouseShelfDal.Delete(param, EditingShelf.Id));
            await MessageSvc.Success("删除成功");
            SelectedLevel = "none";
            // Same ordering as for zones: ZoneId is kept in a local before EditingShelf becomes
            // null, then passed to LoadShelves.
            var zoneId = EditingShelf.ZoneId;
            EditingShelf = null;
            await LoadShelves(zoneId!);
        }
        catch (Exception ex)
        {
            await MessageSvc.Error("删除失败: " + ex.Message);
        }
    }

    #endregion

    #region [ - 搜索 - ]

    /// <summary>
    /// Forces a re-render on key up. The typed text is already stored in vTreeSearch by the input's
    /// ValueChanged callback.
    /// </summary>
    private void OnTreeSearchChanged()
    {
        StateHasChanged();
    }

    #endregion
}
