using System.Collections.Generic;
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 盘点明细保存结果（含并发覆盖检测返回服务端最新行）
    /// </summary>
    public class SaveDetailResult
    {
        /// <summary>是否成功</summary>
        public bool Success { get; set; }

        /// <summary>成功后的新 RowVersion</summary>
        public int NewRowVersion { get; set; }

        /// <summary>服务端最新行（并发覆盖时返回）</summary>
        public List<InventoryDetailDto> ServerRows { get; set; } = new();

        /// <summary>错误消息</summary>
        public string? Message { get; set; }
    }
}
