using AntDesign;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Shared.Components;

public class WarehouseShelfCascader : ComponentBase
{
    /*
     * ========================================================================
     * 用法: 通用"仓库→区域→货位"三级联动下拉选择组件
     *
     * 1) 基本绑定 (复用于大多数业务表单):
     *    <WarehouseShelfCascader @bind-Value="param.ShelfId" />
     *    OnInitializedAsync 中先加载仓库; 参数中已有货位 Id 时反查并回填
     *    仓库/区域及二级/三级下拉数据, 后续选择改变实时刷新.
     *
     * 2) 同时绑定 SelectedShelfId:
     *    <WarehouseShelfCascader @bind-Value="param.ShelfId"
     *                            @bind-SelectedShelfId="param.ShelfId" />
     *    两个绑定同步, 货位变化即通知外部.
     *
     * 3) 紧凑模式:
     *    <WarehouseShelfCascader @bind-Value="param.ShelfId" Compact="true"
     *                            Style="max-width:560px;" />
     *
     * 参数:
     *   Value               - [Parameter] 绑定的货位主键 Id (ShelfId)
     *   ValueChanged        - EventCallback<string> @bind-Value 的事件
     *   SelectedShelfId     - [Parameter] 外部明确的货位 Id
     *   SelectedShelfIdChanged - EventCallback<string> 双向绑定
     *   Disabled            - 禁用全部下拉框
     *   Compact             - 紧凑模式, 无标签文字 + 更小间距
     *   Style               - 外层 div 的 inline style
     *   Placeholder/WarehousePlaceholder/ZonePlaceholder/ShelfPlaceholder
     *   InitWarehouseId    - 外部预设仓库 Id
     *   InitZoneId         - 外部预设区域 Id
     *   OnSelected         - EventCallback<WarehouseShelfDto> 选中货位时触发
     *
     * 数据源:
     *   仓库列表 → WarehouseDal.GetActiveWarehouses(param)
     *   区域列表 → WarehouseZoneDal.GetActiveZonesByWarehouse(param, warehouseId)
     *   货位列表 → WarehouseShelfDal.GetActiveShelvesByZone(param, zoneId)
     * ========================================================================
     */

    // ======================== 核心参数 ========================

    /// <summary>
    /// 绑定的货位主键 Id (ShelfId).
    /// 典型用法: @bind-Value="param.ShelfId"
    /// </summary>
    [Parameter]
    public string Value { get; set; }

    [Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    /// <summary>
    /// 外部明确的货位 Id (Value 为空时使用).
    /// </summary>
    [Parameter]
    public string SelectedShelfId { get; set; }

    [Parameter]
    public EventCallback<string> SelectedShelfIdChanged { get; set; }

    // ======================== 展示与外观 ========================

    /// <summary>
    /// 禁用全部下拉框.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// 紧凑模式: 不显示标签文字, 间距更小.
    /// </summary>
    [Parameter]
    public bool Compact { get; set; } = false;

    /// <summary>
    /// 外层 div 的 inline style.
    /// </summary>
    [Parameter]
    public string Style { get; set; }

    /// <summary>
    /// 货位下拉框的备用 placeholder (ShelfPlaceholder 优先).
    /// </summary>
    [Parameter]
    public string Placeholder { get; set; }

    [Parameter]
    public string WarehousePlaceholder { get; set; }

    [Parameter]
    public string ZonePlaceholder { get; set; }

    [Parameter]
    public string ShelfPlaceholder { get; set; }

    // ======================== 预设 ========================

    /// <summary>
    /// 外部预设仓库 Id — 初始化时显式指定并回显的场景.
    /// </summary>
    [Parameter]
    public string InitWarehouseId { get; set; }

    /// <summary>
    /// 外部预设区域 Id — 初始化时显式指定并回显的场景.
    /// </summary>
    [Parameter]
    public string InitZoneId { get; set; }

    // ======================== 事件 ========================

    /// <summary>
    /// 选中货位后的通知回调 — 传出 WarehouseShelfDto.
    /// </summary>
    [Parameter]
    public EventCallback<WarehouseShelfDto> OnSelected { get; set; }

    // ======================== 内部选中状态 ========================

    private string ChosenWarehouseId;
    private string ChosenZoneId;
    private string ChosenShelfId;

    // ======================== Inject ========================

    [Inject] private ModelCreatorService ModelCreator { get; set; }
    [Inject] private WarehouseShelfDal WarehouseShelfDal { get; set; }
    [Inject] private WarehouseZoneDal WarehouseZoneDal { get; set; }
    [Inject] private WarehouseDal WarehouseDal { get; set; }

    // ======================== 数据源 ========================

    private List<WarehouseDto> WarehouseList = new();
    private List<WarehouseZoneDto> ZoneList = new();
    private List<WarehouseShelfDto> ShelfList = new();

    // ======================== 渲染 ========================

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wh-cascader " + (Compact ? "wh-cascader-compact" : ""));
        builder.AddAttribute(2, "style", Style);

        // 仓库
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "wh-cascader-item");
        if (!Compact)
        {
            builder.AddMarkupContent(5, "<label>仓库</label>");
        }
        builder.OpenComponent<Select<string, WarehouseDto>>(6);
        builder.AddAttribute(7, "Value", ChosenWarehouseId);
        builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, OnWarehouseChanged));
        builder.AddAttribute(9, "DataSource", (IEnumerable<WarehouseDto>)WarehouseList);
        builder.AddAttribute(10, "ValueName", "StringId");
        builder.AddAttribute(11, "LabelName", "WarehouseName");
        builder.AddAttribute(12, "Placeholder", GetPlaceholder("warehouse"));
        builder.AddAttribute(13, "AllowClear", true);
        builder.AddAttribute(14, "Disabled", Disabled);
        builder.AddAttribute(15, "Style", "width:100%;");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n    ");

        // 区域
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "wh-cascader-item");
        if (!Compact)
        {
            builder.AddMarkupContent(19, "<label>区域</label>");
        }
        builder.OpenComponent<Select<string, WarehouseZoneDto>>(20);
        builder.AddAttribute(21, "Value", ChosenZoneId);
        builder.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<string>(this, OnZoneChanged));
        builder.AddAttribute(23, "DataSource", (IEnumerable<WarehouseZoneDto>)ZoneList);
        builder.AddAttribute(24, "ValueName", "StringId");
        builder.AddAttribute(25, "LabelName", "ZoneName");
        builder.AddAttribute(26, "Placeholder", GetPlaceholder("zone"));
        builder.AddAttribute(27, "AllowClear", true);
        builder.AddAttribute(28, "Disabled", Disabled || string.IsNullOrEmpty(ChosenWarehouseId));
        builder.AddAttribute(29, "Style", "width:100%;");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n    ");

        // 货位
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "wh-cascader-item");
        if (!Compact)
        {
            builder.AddMarkupContent(33, "<label>货位</label>");
        }
        builder.OpenComponent<Select<string, WarehouseShelfDto>>(34);
        builder.AddAttribute(35, "Value", ChosenShelfId);
        builder.AddAttribute(36, "ValueChanged", EventCallback.Factory.Create<string>(this, OnShelfChanged));
        builder.AddAttribute(37, "DataSource", (IEnumerable<WarehouseShelfDto>)ShelfList);
        builder.AddAttribute(38, "ValueName", "StringId");
        builder.AddAttribute(39, "LabelName", "ShelfName");
        builder.AddAttribute(40, "Placeholder", GetPlaceholder("shelf"));
        builder.AddAttribute(41, "AllowClear", true);
        builder.AddAttribute(42, "Disabled", Disabled || string.IsNullOrEmpty(ChosenZoneId));
        builder.AddAttribute(43, "Style", "width:100%;");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(44, "\r\n\r\n");
        builder.AddMarkupContent(45,
            "<style>\r\n" +
            "    .wh-cascader {\r\n" +
            "        display: flex;\r\n" +
            "        gap: 12px;\r\n" +
            "    }\r\n" +
            "    .wh-cascader-compact {\r\n" +
            "        gap: 8px;\r\n" +
            "    }\r\n" +
            "    .wh-cascader-item {\r\n" +
            "        flex: 1;\r\n" +
            "        display: flex;\r\n" +
            "        flex-direction: column;\r\n" +
            "        gap: 4px;\r\n" +
            "    }\r\n" +
            "    .wh-cascader-item label {\r\n" +
            "        font-size: 13px;\r\n" +
            "        font-weight: 500;\r\n" +
            "        color: #666;\r\n" +
            "    }\r\n" +
            "    .wh-cascader-compact .wh-cascader-item {\r\n" +
            "        min-width: 120px;\r\n" +
            "    }\r\n" +
            "</style>");
    }

    // ======================== 生命周期 ========================

    /// <summary>
    /// 解析外部传入的"实际最终货位 Id".
    /// 优先级:
    /// 1) Value (@bind-Value 主键绑定)
    /// 2) SelectedShelfId — Value 为空时兜底
    /// </summary>
    private string ResolveExternalShelfId()
    {
        return string.IsNullOrEmpty(Value) ? SelectedShelfId : Value;
    }

    private string GetPlaceholder(string level)
    {
        return level switch
        {
            "warehouse" => WarehousePlaceholder ?? (Compact ? "仓库" : "请选择仓库"),
            "zone" => ZonePlaceholder ?? (Compact ? "区域" : "请选择区域"),
            "shelf" => ShelfPlaceholder ?? Placeholder ?? (Compact ? "货位" : "请选择货位"),
            _ => string.Empty
        };
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadWarehouses();
    }

    /// <summary>
    /// 参数变化时重新同步源值.
    /// 支持通过 ResolveExternalShelfId() 解析 Value 或 SelectedShelfId.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var resolved = ResolveExternalShelfId();
        if (!string.IsNullOrEmpty(resolved) && resolved != ChosenShelfId)
        {
            await ResolveFromShelfId(resolved);
        }
        else if (string.IsNullOrEmpty(resolved) && !string.IsNullOrEmpty(ChosenShelfId))
        {
            ChosenWarehouseId = null;
            ChosenZoneId = null;
            ChosenShelfId = null;
            ZoneList.Clear();
            ShelfList.Clear();
        }
    }

    // ======================== 数据加载 ========================

    private async Task LoadWarehouses()
    {
        var param = ModelCreator.Create<BaseGetParam>();
        var list = await Task.Run(() => WarehouseDal.GetActiveWarehouses(param));
        WarehouseList = list;

        if (!string.IsNullOrEmpty(InitWarehouseId))
        {
            ChosenWarehouseId = InitWarehouseId;
            await LoadZones(InitWarehouseId);
            if (!string.IsNullOrEmpty(InitZoneId))
            {
                ChosenZoneId = InitZoneId;
                await LoadShelves(InitZoneId);
                var resolved = ResolveExternalShelfId();
                if (!string.IsNullOrEmpty(resolved))
                {
                    ChosenShelfId = resolved;
                }
            }
        }
    }

    private async Task LoadZones(string warehouseId)
    {
        var param = ModelCreator.Create<BaseGetParam>();
        var list = await Task.Run(() => WarehouseZoneDal.GetActiveZonesByWarehouse(param, warehouseId));
        ZoneList = list;
    }

    private async Task LoadShelves(string zoneId)
    {
        var param = ModelCreator.Create<BaseGetParam>();
        var list = await Task.Run(() => WarehouseShelfDal.GetActiveShelvesByZone(param, zoneId));
        ShelfList = list;
    }

    // ======================== 级联交互 ========================

    private async Task OnWarehouseChanged(string warehouseId)
    {
        ChosenWarehouseId = warehouseId;
        ChosenZoneId = null;
        ChosenShelfId = null;
        ZoneList.Clear();
        ShelfList.Clear();
        if (!string.IsNullOrEmpty(warehouseId))
        {
            await LoadZones(warehouseId);
        }
        await NotifyChanged();
    }

    private async Task OnZoneChanged(string zoneId)
    {
        ChosenZoneId = zoneId;
        ChosenShelfId = null;
        ShelfList.Clear();
        if (!string.IsNullOrEmpty(zoneId))
        {
            await LoadShelves(zoneId);
        }
        await NotifyChanged();
    }

    private async Task OnShelfChanged(string shelfId)
    {
        ChosenShelfId = shelfId;
        var selected = ShelfList.FirstOrDefault(s => s.Id.ToString() == shelfId);
        await NotifyChanged(selected);
    }

    /// <summary>
    /// 通知外部值已变化.
    /// 先更新 Value (主要绑定) 再更新 SelectedShelfId.
    /// </summary>
    private async Task NotifyChanged(WarehouseShelfDto shelf = null)
    {
        await ValueChanged.InvokeAsync(ChosenShelfId);
        await SelectedShelfIdChanged.InvokeAsync(ChosenShelfId);
        if (shelf != null)
        {
            await OnSelected.InvokeAsync(shelf);
        }
    }

    /// <summary>
    /// 从已知 ShelfId 反向解析出仓库/区域 Id, 加载下拉数据并预填选中状态.
    /// </summary>
    private async Task ResolveFromShelfId(string shelfId)
    {
        if (!Guid.TryParse(shelfId, out var sid)) return;

        var param = ModelCreator.Create<BaseGetParam>();
        var shelf = await Task.Run(() => WarehouseShelfDal.GetDtoById(param, sid));
        if (shelf == null) return;

        ChosenWarehouseId = shelf.WarehouseId;
        await LoadZones(shelf.WarehouseId);
        ChosenZoneId = shelf.ZoneId;
        await LoadShelves(shelf.ZoneId);
        ChosenShelfId = shelfId;
    }
}
