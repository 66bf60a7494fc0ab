namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 抹零精度；数值与系统设置 MalingType（0-3）一致。
/// </summary>
public enum MolingPrecision
{
    /// <summary>不抹零</summary>
    None = 0,
    /// <summary>抹分</summary>
    Fen = 1,
    /// <summary>抹角</summary>
    Jiao = 2,
    /// <summary>抹元</summary>
    Yuan = 3
}
