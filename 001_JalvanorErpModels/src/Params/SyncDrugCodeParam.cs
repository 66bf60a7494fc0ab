using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 药品数据本位码同步参数
    /// </summary>
    public class SyncDrugCodeParam
    {
        /// <summary>
        /// 来源 Id 集合；为空或 null 表示全量迁移
        /// </summary>
        public List<Guid> SourceIds { get; set; } = new();
    }
}
