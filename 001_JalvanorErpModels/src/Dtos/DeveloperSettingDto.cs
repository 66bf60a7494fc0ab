namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 开发者设置
    /// </summary>
    public class DeveloperSettingDto
    {
        /// <summary>
        /// 是否启用开发者模式
        /// </summary>
        public bool Enabled { get; set; }
    }
}
