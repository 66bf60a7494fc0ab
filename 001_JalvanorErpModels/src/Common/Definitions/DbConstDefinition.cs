/*
 * Constant table-creation settings for a MySQL database: storage engine, character set and
 * collation names.
 */
namespace Jalvanor.Erp.Models.Common.Definitions
{
    public class DbConstDefinition
    {
        public const string DbEngine= "InnoDB";
        public const string DbChartSet = "utf8";
        public const string DbCollate = "utf8_general_ci";

        public const string MySqlRootPassword = "<MYSQL_ROOT_PASSWORD>";
    }
}
