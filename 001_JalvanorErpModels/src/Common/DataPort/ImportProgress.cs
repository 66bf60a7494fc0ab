namespace Jalvanor.Erp.Models.Common.DataPort
{
    /// <summary>导入进度（按 batchId 维度缓存，3s/次轮询）。</summary>
    public class ImportProgress
    {
        /// <summary>已处理行数。</summary>
        public int Done { get; set; }

        /// <summary>总行数。</summary>
        public int Total { get; set; }

        /// <summary>
        /// 当前阶段，前端直接展示给用户看。建议值：
        /// "解析 Excel..." / "数据校验..." / "写入数据库..." / "写回结果..."
        /// </summary>
        public string Phase { get; set; } = string.Empty;

        /// <summary>完成百分比（Total 为 0 时为 0）。</summary>
        public int Percent
        {
            // The multiply is widened to long so that Done * 100 cannot overflow int. The result
            // truncates: Done 2 of Total 3 gives 66.
            get => Total <= 0 ? 0 : (int)((long)Done * 100 / Total);
        }
    }
}
