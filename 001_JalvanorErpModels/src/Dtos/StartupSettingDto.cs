/*
 * Startup settings: a startup mode, a backend base URL (empty by default), and a web service port
 * and MySQL port defaulting to 5289 and 5288.
 */
namespace Jalvanor.Erp.Models.Dtos
{
    public class StartupSettingDto
    {
        /// <summary>
        /// 启动模式（独立模式、带后台）
        /// </summary>
        public StartupMode Mode { get; set; }
        public string BackendBaseUrl { get; set; } = string.Empty;
        public int WebServicePort { get; set; } = 5289;
        public int MySqlPort { get; set; } = 5288;
    }
}
