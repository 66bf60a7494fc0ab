namespace Jalvanor.Erp.Windows.Service.Services.DataCollection;

/// <summary>
/// 医保进销存数据采集上报结果
/// </summary>
public class DataCollectionUploadResult
{
    /// <summary>
    /// 是否跳过（开发者模式 / 培训测试账套 / 总开关未开启）
    /// </summary>
    public bool Skipped { get; set; }

    /// <summary>
    /// 本次成功上报的行数
    /// </summary>
    public int Uploaded { get; set; }

    /// <summary>
    /// 本次失败的行数
    /// </summary>
    public int Failed { get; set; }

    /// <summary>
    /// 本次跳过的行数
    /// </summary>
    public int SkipCount { get; set; }

    /// <summary>
    /// 人类可读的结果提示
    /// </summary>
    public string Message { get; set; } = string.Empty;
}
