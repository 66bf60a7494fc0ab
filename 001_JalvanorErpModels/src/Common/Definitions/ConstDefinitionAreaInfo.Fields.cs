/*
 * Holds the shared static state for the area definitions: a slot for one cached instance, a lock
 * object and a list of area records.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Common.Definitions
{
    /// <summary>
    /// 地区常量定义
    /// </summary>
    public partial class ConstDefinitionAreaInfo
    {
        #region  属性"
        //线程安全执行
        static ConstDefinitionAreaInfo instance=null;
        static readonly object obj = new object();
        /// <summary>
        /// 地址数据
        /// </summary>
        private static List<AreaInfo> _AreaList = new List<AreaInfo>();

        #endregion
    }
}
