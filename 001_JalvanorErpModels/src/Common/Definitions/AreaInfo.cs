/*
 * Holds one province, city or district record as four strings. The constructor stores its
 * arguments in order (id, level, code, name) with no checks, and the public setters let callers
 * change any of them later.
 */
namespace Jalvanor.Erp.Models.Common.Definitions
{
    //省市区
    public class AreaInfo
    {
        public AreaInfo(string id, string level, string code, string name)
        {
            this.Id = id;
            this.AreaLevel = level;
            this.AreaCode = code;
            this.AreaName = name;
        }

        public string Id { get; set; }

        /// <summary>区域层级(province,city,district)</summary>
        public string AreaLevel { get; set; }

        /// <summary>区域编号</summary>
        public string AreaCode { get; set; }

        /// <summary>区域名称</summary>
        public string AreaName { get; set; }
    }
}
