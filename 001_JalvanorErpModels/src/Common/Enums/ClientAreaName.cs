/*
 * Lists client region names as string constants. None is the empty string, and each other value
 * equals the Chinese text of its identifier.
 */
namespace Jalvanor.Erp.Models.Common.Enums
{
    public class ClientAreaName
    {
        public const string None = "";
        public const string 黑龙江 = "黑龙江";
        public const string 山东烟台 = "山东烟台";
        public const string 重庆 = "重庆";
        public const string 四川 = "四川";
        public const string 甘肃 = "甘肃";
        public const string 新疆兵团 = "新疆兵团";
    }
}
