/*
 * Holds string constants for maintenance methods and time units, each with an empty None. MtNormal
 * and MtSpecial hold the same text as ConstDefinition's CommonMaintainCN and MajorMaintainCN.
 */
namespace Jalvanor.Erp.Models.Common.Enums
{
    public class MaintenanceMethod
    {
        public const string None = "";
        public const string MtNormal = "普通养护";
        public const string MtSpecial = "重点养护";
    }

    public class TimeUnit
    {
        public const string None = "";
        public const string Year = "年";
        public const string Month = "月";
        public const string Day = "日";
        /// <summary>
        /// Day and Tian are two separate day units, so "日" and "天" do not compare equal.
        /// </summary>
        public const string Tian = "天";
    }
}
