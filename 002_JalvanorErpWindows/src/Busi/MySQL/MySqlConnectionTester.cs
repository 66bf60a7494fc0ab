using Jalvanor.Erp.Models.Dtos;
using MySqlConnector;

namespace Jalvanor.Erp.Windows.Busi.MySQL
{
    /// <summary>
    /// 按数据库连接配置连上 MySQL 服务端并执行 SELECT 1；失败时抛出驱动的异常（其 Message 作为提示）。
    /// 不指定库名：首次启动时业务库还没建（由 Web 服务自建），这里只验证服务端与账号可用。
    /// </summary>
    public static class MySqlConnectionTester
    {
        public static void TestConnection(DbConnectionSettingDto setting)
        {
            var builder = new MySqlConnectionStringBuilder
            {
                Server = setting.Host,
                Port = uint.TryParse(setting.Port, out var port) ? port : 5288,
                UserID = setting.User,
                Password = setting.Password,
                ConnectionTimeout = 5,
                SslMode = MySqlSslMode.None
            };
            using (var connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                using (var command = new MySqlCommand("SELECT 1", connection))
                {
                    command.ExecuteScalar();
                }
            }
        }
    }
}
