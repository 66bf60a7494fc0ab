namespace Jalvanor.Erp.Windows.Service.Configuration;

/// <summary>
/// 盘点v2 配置项。
/// </summary>
public class InventoryV2Options
{
    /// <summary>特性总开关。</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>是否启用盲盘模式。</summary>
    public bool BlindModeEnabled { get; set; } = true;

    /// <summary>差异冻结开关。</summary>
    public bool FreezeEnabled { get; set; } = true;

    /// <summary>复盘是否自动执行。</summary>
    public bool RecountAuto { get; set; } = true;

    /// <summary>容差阈值 T_CM；默认 0.005。</summary>
    public decimal ToleranceTcm { get; set; } = 0.005m;

    /// <summary>展开分批大小。</summary>
    public int ExpandBatchSize { get; set; } = 500;

    /// <summary>是否强制签名。</summary>
    public bool SignatureRequired { get; set; } = false;
}
