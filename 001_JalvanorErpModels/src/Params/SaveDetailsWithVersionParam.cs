/*
 * Sends the changed count-detail rows of one sheet together with the row version the client
 * expects. DirtyRows starts as an empty list, not null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 盘点核心版 · 带版本保存明细参数
    /// </summary>
    public class SaveDetailsWithVersionParam : BaseParam
    {
        [Description("盘点主单Id")]
        public Guid MainId { get; set; }

        [Description("期望RowVersion")]
        public int ExpectedVersion { get; set; }

        [Description("脏行列表")]
        public List<InventoryDetailDto> DirtyRows { get; set; } = new();
    }
}
