using System;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 药品商品编码同步结果。
    /// </summary>
    public class DrugCodeSyncResultDto
    {
        /// <summary>
        /// 处理总数。
        /// </summary>
        public int TotalProcessed { get; set; }

        /// <summary>
        /// 新增数。
        /// </summary>
        public int InsertedCount { get; set; }

        /// <summary>
        /// 更新数。
        /// </summary>
        public int UpdatedCount { get; set; }

        /// <summary>
        /// 失败数。
        /// </summary>
        public int FailedCount { get; set; }

        /// <summary>
        /// 处理提示信息。
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 同步时间。
        /// </summary>
        public DateTime SyncTime { get; set; } = DateTime.Now;
    }
}
