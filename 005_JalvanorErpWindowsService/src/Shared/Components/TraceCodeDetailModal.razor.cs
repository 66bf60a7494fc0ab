/*
 * Holds the row data for a trace-code check detail view. There is one row per code from the
 * issued-code table, carrying its verification result. There is also one entry per scanned code
 * missing from that table, with how often it was seen.
 */
using AntDesign;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 追溯码核查明细数据项
    /// </summary>
    public class TraceCodeDetailItem
    {
        /// <summary>溯源码</summary>
        public string Code { get; set; } = "";

        /// <summary>药品名称</summary>
        public string GoodName { get; set; } = "";

        /// <summary>批号</summary>
        public string BatchNo { get; set; } = "";

        /// <summary>级别描述（小盒/中箱/大箱）</summary>
        public string CodeLevelText { get; set; } = "";

        /// <summary>是否通过核查</summary>
        public bool IsVerified { get; set; }

        /// <summary>原始行号</summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// 获取级别显示文本
        /// </summary>
        public static string GetCodeLevelText(string codeLevel)
        {
            // Maps level "1", "2" and "3" to the small box, middle case and large case labels. Any
            // other value passes through unchanged, and null falls to the default arm and becomes
            // an empty string.
            return codeLevel switch
            {
                "1" => "小盒",
                "2" => "中箱",
                "3" => "大箱",
                _ => codeLevel ?? ""
            };
        }
    }

    /// <summary>
    /// 出码表中不存在的码（仅可追踪的扫码）
    /// </summary>
    public class TraceCodeUnknownCode
    {
        /// <summary>溯源码</summary>
        public string Code { get; set; } = "";

        /// <summary>扫码时间</summary>
        public DateTime ScannedAt { get; set; } = DateTime.Now;

        /// <summary>出现次数</summary>
        public int Count { get; set; } = 1;
    }
}
