using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Shared;

/// <summary>
/// 带工具栏的列表页布局容器
/// 结构：搜索区 + 面板（按钮区 + 分割线 + 表格 + 分割线 + 分页）
/// </summary>
public partial class ListPageLayout : ComponentBase
{
    /// <summary>
    /// 搜索区域内容
    /// </summary>
    [Parameter] public RenderFragment? SearchContent { get; set; }

    /// <summary>
    /// 按钮区域内容（操作按钮，如刷新、导出等）
    /// </summary>
    [Parameter] public RenderFragment? ButtonContent { get; set; }

    /// <summary>
    /// 额外内容（如显示可用字段、统计信息等）
    /// </summary>
    [Parameter] public RenderFragment? ExtraContent { get; set; }

    /// <summary>
    /// 表格区域内容
    /// </summary>
    [Parameter] public RenderFragment? TableContent { get; set; }

    /// <summary>
    /// 分页区域内容
    /// </summary>
    [Parameter] public RenderFragment? PaginationContent { get; set; }

    /// <summary>
    /// 工具栏操作回调：启用/禁用框选
    /// </summary>
    [Parameter] public EventCallback<bool> OnSelectionModeChanged { get; set; }

    /// <summary>
    /// 工具栏操作回调：打印设置（通常在页面中打开打印选项）
    /// </summary>
    [Parameter] public EventCallback OnPrintSettings { get; set; }

    /// <summary>
    /// 工具栏操作回调：打印预览
    /// </summary>
    [Parameter] public EventCallback OnPrint { get; set; }

    /// <summary>
    /// 是否显示工具栏（选择/复选/打印功能），默认为 true
    /// </summary>
    [Parameter] public bool ShowToolbar { get; set; } = true;
}
