namespace Jalvanor.Erp.Models.Common.Interfaces
{
    /// <summary>
    /// 开发者模式：开启时医保数据上报与追溯码上传等外发操作跳过。
    /// </summary>
    public interface IDeveloperModeService
    {
        /// <summary>开发者模式是否已启用</summary>
        bool IsEnabled { get; }
    }
}
