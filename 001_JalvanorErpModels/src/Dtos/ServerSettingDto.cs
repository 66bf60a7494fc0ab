/*
 * Server settings that default to service port 5289, automatic MySQL install switched on, and
 * MySQL port 5288.
 */
namespace Jalvanor.Erp.Models.Dtos
{
    public class ServerSettingDto
    {
        public int ServicePort { get; set; } = 5289;
        public bool MySqlAutoInstall { get; set; } = true;
        public int MySqlPort { get; set; } = 5288;
    }
}
